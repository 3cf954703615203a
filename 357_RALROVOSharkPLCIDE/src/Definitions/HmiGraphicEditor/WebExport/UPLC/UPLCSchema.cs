/*
 * Compact data contract naming one schema by its Guid and title, under the single-letter keys i
 * and t.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport.UPLC
{
	[DataContract]
	public class UPLCSchema
	{
		[DataMember(Name = "i", Order = 0)]
		public Guid Id { get; set; }
		[DataMember(Name = "t", Order = 10)]
		public string Title { get; set; }
	}
}
