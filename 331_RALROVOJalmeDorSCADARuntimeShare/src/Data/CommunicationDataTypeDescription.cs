/*
 * Describes a wire data type by kind, signedness, floating-point flag and bit width, for example a
 * signed 16-bit integer.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	public struct CommunicationDataTypeDescription
	{
		public CommunicationDataTypeType Type;
		public bool Signed;
		public bool FloatingPoint;
		public int SizeInBits;

		public CommunicationDataTypeDescription(CommunicationDataTypeType type, bool signed,
												bool floatingPoint, int sizeInBits)
		{
			Type = type;
			Signed = signed;
			FloatingPoint = floatingPoint;
			SizeInBits = sizeInBits;
		}
	}
}
