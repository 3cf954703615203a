/*
 * One exported variable of a connection, identified within that connection by commId, offset and
 * length. It carries the lists of user names allowed to read and write it. HmiWebConfig merges
 * repeated references into one instance and adds each name only once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Security.Cryptography;
using RALROVO.SharkPLC.IDE.Core.Service;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport
{
	[DataContract]
	public class Variable
	{
		/// <summary>
		/// Both lists start empty, so HmiWebConfig can add to them directly. An empty list is not a
		/// default value, so it is still written.
		/// </summary>
		public Variable()
		{
			ReadAccess = new List<string>();
			WriteAccess = new List<string>();
		}

		[DataMember(Name = "name", Order = 0)]
		public string Name { get; set; }

		[DataMember(Name = "commId", Order = 10)]
		public uint CommId { get; set; }

		[DataMember(Name = "offset", Order = 20)]
		public uint Offset { get; set; }

		[DataMember(Name = "length", Order = 30)]
		public uint Length { get; set; }

		[DataMember(Name = "type", Order = 40)]
		public int Type { get; set; }

		[DataMember(Name = "readAccess", Order = 50, EmitDefaultValue = false)]
		public List<string> ReadAccess { get; set; }

		[DataMember(Name = "writeAccess", Order = 60, EmitDefaultValue = false)]
		public List<string> WriteAccess { get; set; }

		[DataMember(Name = "historyId", IsRequired=false, Order = 70, EmitDefaultValue = false)]
		public uint HistoryId { get; set; }
	}
}
