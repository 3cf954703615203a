/*
 * Extends the base variable address record with binary parsing parameters, written after the base
 * fields in the image's endianness.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Zalrator.Communications.Drivers.Client.Arion
{
	public class ZalratorArionVariableAddress : VariableAddress
	{
		#region Private fields

		IOBinaryParsingBaseParameters m_BaseParameters;
		#endregion

		public ZalratorArionVariableAddress(VariableGroup group,
									FqNameAndOffset variableAndOffset,
									IEnumerable<string> userMappedVariables,
									IOBinaryParsingBaseParameters baseParameters)
			: base(group, variableAndOffset, userMappedVariables)
		{
			this.m_BaseParameters = baseParameters;
		}

		/// <summary>
		/// Same layout as the DB.Net variable address but without its trailing 16-bit maximum
		/// offset.
		/// </summary>
		public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
		{
			base.Write(bw, uidMapper, partInfo);
			this.m_BaseParameters.Write(this.Image.Endianness, bw);
		}

		public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Shows only the parsing parameters, not the base fields.
		/// </summary>
		public override string ToString()
		{
			return (this.m_BaseParameters.ToString());
		}
	}
}
