/*
 * Holds one page of alarm history for a project path and reads and writes it through the
 * IReader/IWriter serialization contract. NextValueOffset is stored next to the entries, and each
 * entry is an AlarmHistoryItem serialized under the same namespace constant. Empty is the default
 * struct, with Guid.Empty, a null Path and a null History.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Alarms
{
	[SerializationGuid("B4BFAEB0-CA65-433A-8645-46B8038D8097")]
	public struct AlarmHistory : IRalrovoSerializable
	{
		public const string AlarmHistoryFileXmlNamespace = "http://dev.vendor.example/scada/alarms";

		public static readonly AlarmHistory Empty = new AlarmHistory();

		public Guid ProjectId;
		public string Path;
		public int NextValueOffset;
		public List<AlarmHistoryItem> History;

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "alrHist"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			this.ProjectId = reader.ReadValueAsAttribute<Guid>(AlarmHistory.AlarmHistoryFileXmlNamespace, "projId", Guid.Empty);
			this.Path = reader.ReadValueAsAttribute<string>(AlarmHistory.AlarmHistoryFileXmlNamespace, "path", String.Empty).InternSafe();
			this.NextValueOffset = reader.ReadValueAsAttribute<int>(AlarmHistory.AlarmHistoryFileXmlNamespace, "nextValOfs", 0);

			var history = reader.ReadListOfObjects<AlarmHistoryItem>(AlarmHistory.AlarmHistoryFileXmlNamespace, "vals");

			// A missing list leaves History null rather than empty. A list that is present is
			// copied into a new List whose capacity is at least 1, so a read of zero items gives
			// capacity 1.
			if(history != null)
			{
				this.History = new List<AlarmHistoryItem>(Math.Max(1, history.Count));
				this.History.AddRange(history);
			}
			else
				this.History = null;
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>(AlarmHistory.AlarmHistoryFileXmlNamespace, "projId", this.ProjectId);
			writer.WriteValueAsAttribute<string>(AlarmHistory.AlarmHistoryFileXmlNamespace, "path", this.Path);
			writer.WriteValueAsAttribute<int>(AlarmHistory.AlarmHistoryFileXmlNamespace, "nextValOfs", this.NextValueOffset);

			// Null and empty History are treated alike: neither writes a vals element.
			if(this.History != null && this.History.Count > 0)
				writer.WriteListOfObjects<AlarmHistoryItem>(AlarmHistory.AlarmHistoryFileXmlNamespace, "vals", this.History);
		}

		#endregion
	}
}
