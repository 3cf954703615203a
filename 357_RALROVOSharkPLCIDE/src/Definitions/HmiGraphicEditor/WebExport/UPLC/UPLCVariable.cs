/*
 * Compact data contract for one variable in a variables response. It carries a name, a type id, an
 * offset and length, a communication id and an access string, all under short keys.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport.UPLC
{
	[DataContract]
	public class UPLCVariable
	{

		[DataMember(Name = "n", Order = 0)]
		public string Name { get; set; }

		[DataMember(Name = "t", Order = 10)]
		public int Type { get; set; }

		/// <summary>
		/// Offset
		/// </summary>
		[DataMember(Name = "o", Order = 20)]
		public uint Offset { get; set; }

		/// <summary>
		/// Length
		/// </summary>
		[DataMember(Name = "l", Order = 30)]
		public uint Length { get; set; }

		/// <summary>
		/// Serialized under the key "uId" even though the property is named CommId.
		/// </summary>
		[DataMember(Name = "uId", Order = 40)]
		public uint CommId { get; set; }

		/// <summary>
		/// read/write
		/// </summary>
		[DataMember(Name = "r", Order = 50)]
		public string Access { get; set; }
	}
}
