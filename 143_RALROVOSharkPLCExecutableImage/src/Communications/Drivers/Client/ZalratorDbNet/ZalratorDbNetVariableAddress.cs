/*
 * Extends the base variable address record with binary parsing parameters and a 16-bit maximum
 * offset when the image is written.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet
{
	public class ZalratorDbNetVariableAddress : VariableAddress
	{
		#region Private fields

		IOBinaryParsingBaseParameters m_BaseParameters;
		UInt16 m_MaxOffset;
		#endregion

		public ZalratorDbNetVariableAddress(VariableGroup group, 
									FqNameAndOffset variableAndOffset, 
									IEnumerable<string> userMappedVariables, 
									IOBinaryParsingBaseParameters baseParameters, 
									UInt16 maxOffset)
			: base(group, variableAndOffset, userMappedVariables)
		{
			this.m_BaseParameters = baseParameters;
			this.m_MaxOffset = maxOffset;
		}

		/// <summary>
		/// The base record goes first, then the parsing parameters, then the maximum offset, all in
		/// the image's endianness; anything reading this record must keep that order.
		/// </summary>
		public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
		{
			base.Write(bw, uidMapper, partInfo);
			this.m_BaseParameters.Write(this.Image.Endianness, bw);
			GenericBitConverter.WriteUInt16(this.Image.Endianness, this.m_MaxOffset, bw);
		}

		public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Shows only the parsing parameters, not the maximum offset or the base fields.
		/// </summary>
		public override string ToString()
		{
			return (this.m_BaseParameters.ToString());
		}
	}
}
