/*
 * Defines the data shapes for alarm history and current alarms. Each type has paired ReadFrom and
 * WriteTo methods that move its fields through the serialization reader and writer as attributes,
 * nested objects or lists. AlarmHistory holds AlarmHistoryItem entries together with a project id,
 * a path and a value offset, and it is what IAlarmHistoryProvider.GetAlarmHistoryAsync returns.
 * CurrentAlarms holds CurrentAlarmItem entries together with a server time, a server state and a
 * next offset. Each ReadFrom reads the same names its WriteTo writes, and missing attributes fall
 * back to fixed defaults, so renaming a name constant stops already stored data from being read
 * back.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.Alarms
{
	/// <summary>
	/// One history entry that pairs a data point id with its AlarmHistoryStatus; the id is written
	/// as attribute "i" and the status as nested object "s".
	/// </summary>
	[SerializationGuid("858591E9-187C-4A54-B0AF-59C7DDF7DAE1")]
	public struct AlarmHistoryItem : IRalrovoSerializable
	{
		public Guid DpId;
		public AlarmHistoryStatus Status;

		#region IRalrovoSerializable implementation

		const string AlarmHistoryItemXmlNamespace = "http://dev.vendor.example/scada/alarms";
		const string ElementAttribute_DpId = "i";
		const string ElementAttribute_Status = "s";

		public string DefaultName { get { return "ahi"; } }
		/// <summary>
		/// Computed on every call by SerializationGuidAttribute.GetTypeGuid for the runtime type,
		/// so it follows the GUID in the attribute above.
		/// </summary>
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		public void ReadFrom(IReader reader)
		{
			// A missing id attribute reads as Guid.Empty instead of failing; the status is read as
			// a nested object after the attribute, in the same order WriteTo uses.
			DpId = reader.ReadValueAsAttribute<Guid>(AlarmHistoryItemXmlNamespace, ElementAttribute_DpId, Guid.Empty);
			Status = reader.ReadObject<AlarmHistoryStatus>(AlarmHistoryItemXmlNamespace, ElementAttribute_Status);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(AlarmHistoryItemXmlNamespace, ElementAttribute_DpId, DpId);
			writer.WriteObject(AlarmHistoryItemXmlNamespace, ElementAttribute_Status, Status);
		}

		#endregion
	}

	/// <summary>
	/// A page of alarm history. Because this is a struct holding a List reference, copies of it
	/// share one History list.
	/// </summary>
	[SerializationGuid("B4BFAEB0-CA65-433A-8645-46B8038D8097")]
	public struct AlarmHistory : IRalrovoSerializable
	{

		#region IRalrovoSerializable implementation

		public const string AlarmHistoryFileXmlNamespace = "http://dev.vendor.example/scada/alarms";
		const string ElementAttribute_ProjectId = "projId";
		const string ElementName_AlarmHistory_Path = "path";
		const string ElementName_AlarmHistory_NextValueOffset = "nextValOfs";

		const string ElementName_ListOfAlarmHistoryItems = "vals";
		const string SerializeName = "alrHist";

		/// <summary>
		/// The default value: empty ProjectId, null Path, zero NextValueOffset and null History.
		/// </summary>
		public static readonly AlarmHistory Empty = new AlarmHistory();

		public Guid ProjectId;
		public string Path;
		public int NextValueOffset;
		public List<AlarmHistoryItem> History;


		public string DefaultName { get { return SerializeName; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		public void ReadFrom(IReader reader)
		{
			ProjectId = reader.ReadValueAsAttribute<Guid>(AlarmHistoryFileXmlNamespace, ElementAttribute_ProjectId, Guid.Empty);
			// A missing path reads as string.Empty, and the result goes through
			// StringHelper.InternSafe before it is stored.
			Path = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(AlarmHistoryFileXmlNamespace, ElementName_AlarmHistory_Path, string.Empty));
			NextValueOffset = reader.ReadValueAsAttribute<int>(AlarmHistoryFileXmlNamespace, ElementName_AlarmHistory_NextValueOffset, 0);
			var dpListTmp = reader.ReadListOfObjects<AlarmHistoryItem>(AlarmHistoryFileXmlNamespace, ElementName_ListOfAlarmHistoryItems);
			// A missing list leaves History null, not empty. A list that is present is copied into
			// a new List whose capacity is at least 1, so a 0-item list gets capacity 1 and a
			// 5-item list gets capacity 5.
			if (dpListTmp != null)
			{
				History = new List<AlarmHistoryItem>(Math.Max(1, dpListTmp.Count));
				History.AddRange(dpListTmp);
			}
			else
				History = null;
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(AlarmHistoryFileXmlNamespace, ElementAttribute_ProjectId, ProjectId);
			writer.WriteValueAsAttribute(AlarmHistoryFileXmlNamespace, ElementName_AlarmHistory_Path, Path);
			writer.WriteValueAsAttribute(AlarmHistoryFileXmlNamespace, ElementName_AlarmHistory_NextValueOffset, NextValueOffset);

			// A null or empty History writes no list element, so after a round trip History holds
			// whatever ReadListOfObjects returns for a missing element.
			if (History != null && History.Count > 0)
				writer.WriteListOfObjects(AlarmHistoryFileXmlNamespace, ElementName_ListOfAlarmHistoryItems, History);
		}

		#endregion

	}

	/// <summary>
	/// Data-contract pair of Id and Name that IAlarmHistoryRegister.Add takes along with a
	/// provider.
	/// </summary>
	[DataContract]
	public struct AlarmHistoryDescriptor
	{
		[DataMember]
		public Guid Id;
		[DataMember]
		public string Name;

		public AlarmHistoryDescriptor(Guid id, string name)
		{
			Id = id;
			Name = name;
		}

		public override string ToString()
		{
			// A Name of "Pumps" gives "Pumps [Id: " followed by the GUID and "]"; a null Name
			// formats as empty text.
			return string.Format("{0} [Id: {1}]", Name, Id);
		}
	}


	[SerializationGuid("56CA9320-A6A1-43FC-8E47-F56C717169D2")]
	public partial struct CurrentAlarmItem : IRalrovoSerializable
	{
		#region fields & properties

		public Guid ProjectId;

		public Guid DpId;

		public AlarmStatus AlarmStatus;

		#endregion

		#region constructors

		public CurrentAlarmItem(Guid projectId, Guid dpId, AlarmStatus alarmStatus)
		{
			ProjectId = projectId;
			DpId = dpId;
			AlarmStatus = alarmStatus;
		}

		#endregion

		#region IRalrovoSerializable implementation

		/// <summary>
		/// Holds the same namespace value as CurrentAlarms, not the one used by the history types,
		/// so current alarm items are written under a different namespace.
		/// </summary>
		const string CurrentAlarmItemXmlNamespace = "http://dev.vendor.example/scada/datapoints";
		const string ElementAttribute_ProjectId = "projId";
		const string ElementAttribute_DpId = "dpId";
		const string ElementAttribute_AlarmStatus = "s";

		const string SerializeName = "currAlrItem";

		public string DefaultName { get { return SerializeName; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		public void ReadFrom(IReader reader)
		{
			ProjectId = reader.ReadValueAsAttribute<Guid>(CurrentAlarmItemXmlNamespace, ElementAttribute_ProjectId, Guid.Empty);
			DpId = reader.ReadValueAsAttribute<Guid>(CurrentAlarmItemXmlNamespace, ElementAttribute_DpId, Guid.Empty);
			AlarmStatus = reader.ReadObject<AlarmStatus>(CurrentAlarmItemXmlNamespace, ElementAttribute_AlarmStatus);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(CurrentAlarmItemXmlNamespace, ElementAttribute_ProjectId, ProjectId);
			writer.WriteValueAsAttribute(CurrentAlarmItemXmlNamespace, ElementAttribute_DpId, DpId);
			writer.WriteObject(CurrentAlarmItemXmlNamespace, ElementAttribute_AlarmStatus, AlarmStatus);
		}

		#endregion
	}

	/// <summary>
	/// Response carrying the current alarms plus paging and server information; NextOffset is its
	/// INextOffsetResponse member.
	/// </summary>
	[SerializationGuid("0CF8DE18-5C2E-430F-AA83-89EC051CBCF1")]
	public class CurrentAlarms : IRalrovoSerializable, RALROVO.SCADA.Shared.RemoteAccess.INextOffsetResponse
	{
		#region fields & properties

		private List<CurrentAlarmItem> m_Alarms;

		/// <summary>
		/// Getter only, but callers add to and remove from the returned list in place, and those
		/// changes are what WriteTo writes.
		/// </summary>
		public List<CurrentAlarmItem> Alarms
		{
			get { return m_Alarms; }
		}


		/// <summary>
		/// -1 is the default here, in the constructor and in ReadFrom when the attribute is
		/// missing.
		/// </summary>
		private int m_NextOffset = -1;

		public int NextOffset
		{
			get { return m_NextOffset; }
			set { m_NextOffset = value; }
		}


		private DateTime m_ServerTime;

		public DateTime ServerTime
		{
			get { return m_ServerTime; }
			set { m_ServerTime = value; }
		}

		private string m_ServerState;

		public string ServerState
		{
			get { return m_ServerState; }
			set { m_ServerState = value; }
		}
		#endregion

		#region constructors

		public CurrentAlarms()
		{
			// Starts as an empty list with capacity 20, so Alarms is never null after
			// construction.
			m_Alarms = new List<CurrentAlarmItem>(20);
			m_NextOffset = -1;
		}

		#endregion

		#region IRalrovoSerializable implementation

		const string CurrentAlarmItemXmlNamespace = "http://dev.vendor.example/scada/datapoints";
		const string ElementAttribute_NextOffset = "nextOffset";

		const string ElementAttribute_ServerTime = "serverTime";
		const string ElementAttribute_ServerState = "serverState";
		const string ElementName_CurrentAlarmItems = "alrs";
		const string ElementName_CurrentAlarmItem = "alr";
		const string SerializeName = "currAlrs";

		public string DefaultName { get { return SerializeName; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		public void ReadFrom(IReader reader)
		{
			m_NextOffset = reader.ReadValueAsAttribute<int>(CurrentAlarmItemXmlNamespace, ElementAttribute_NextOffset, -1);
			m_ServerTime = reader.ReadValueAsAttribute<DateTime>(CurrentAlarmItemXmlNamespace, ElementAttribute_ServerTime, DateTime.MinValue);
			m_ServerState = reader.ReadValueAsAttribute<string>(CurrentAlarmItemXmlNamespace, ElementAttribute_ServerState, null);

			var dpListTmp = reader.ReadListOfObjects<CurrentAlarmItem>(CurrentAlarmItemXmlNamespace, ElementName_CurrentAlarmItems, ElementName_CurrentAlarmItem);
			// When the list element is missing, m_Alarms keeps its earlier contents; it is not
			// cleared.
			if (dpListTmp != null)
				m_Alarms = new List<CurrentAlarmItem>(dpListTmp);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(CurrentAlarmItemXmlNamespace, ElementAttribute_NextOffset, m_NextOffset);
			// Passes DateTime.MinValue, the same value ReadFrom falls back to when the attribute
			// is missing.
			writer.WriteValueAsAttribute(CurrentAlarmItemXmlNamespace, ElementAttribute_ServerTime, m_ServerTime, DateTime.MinValue);
			// A null state writes no attribute, and ReadFrom's null default gives null back, so
			// null survives a round trip.
			if (m_ServerState != null)
				writer.WriteValueAsAttribute(CurrentAlarmItemXmlNamespace, ElementAttribute_ServerState, m_ServerState);
			// Always written, even when empty, using "alrs" for the list and "alr" for each item.
			writer.WriteListOfObjects(CurrentAlarmItemXmlNamespace, ElementName_CurrentAlarmItems, ElementName_CurrentAlarmItem, m_Alarms);
		}

		#endregion
	}
}
