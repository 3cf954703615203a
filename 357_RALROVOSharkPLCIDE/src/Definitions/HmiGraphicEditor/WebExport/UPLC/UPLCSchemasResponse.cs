/*
 * Response carrying a version string, a code and an array of schemas. Code has no EmitDefaultValue
 * setting, so it is written even when null, while a null Schemas array is omitted.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport.UPLC
{
	[DataContract]
	public class UPLCSchemasResponse
	{
		[DataMember(Name = "ver", Order = 0)]
		public string Version { get; set; }

		/// <summary>
		/// Usually not serialized, use HTTP status code instead.
		/// </summary>
		[DataMember(Name = "code", Order = 10)]
		public string Code { get; set; }

		[DataMember(Name = "s", Order = 20, EmitDefaultValue = false)]
		public UPLCSchema[] Schemas { get; set; }
	}
}
