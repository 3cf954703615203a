/*
 * Compact data contract for one connection in a variables response. The constructor leaves
 * Variables null, and a null list is left out of the output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport.UPLC
{
	[DataContract]
	public class UPLCConnection
	{
		public UPLCConnection()
		{
		}

		[DataMember(Name = "n", Order = 0)]
		public string Name { get; set; }


		[DataMember(Name = "variables", Order = 10, EmitDefaultValue = false)]
		public List<UPLCVariable> Variables { get; set; }
	}
}
