/*
 * Bit flags describing sections, fields, methods and parameters; bits 24 to 27 hold a MethodKind,
 * and NameHelper tests Unnamed (bit 30) and Internal (bit 31).
 */
using System;

namespace RALROVO.SharkPLC.ImageParser
{
	[Flags]
	public enum Metadata : UInt32
	{
		None = 0,

		/// <summary>
		/// Marks input parameters.
		/// </summary>
		In = 1 << 0,

		/// <summary>
		/// Marks output parameters.
		/// </summary>
		Out = 1 << 1,

		RaisingEdge = 1 << 2,

		FallingEdge = 1 << 3,

		Virtual = 1 << 4,

		Constant = 1 << 5,

		Temp = 1 << 6,

		MethodKindMask = 0b1111 << 24,

		Unnamed = 1 << 30,

		Internal = 1u << 31
	}

	public enum MethodKind
	{
		None = 0,
		Init = 1 << 24,
		Finish = 1 << 25,
		Main = 3 << 24
	}
}
