/*
 * Defines the serializable result of an event history query. EventHistory carries paging data,
 * server state and an error message, plus a list of per-project histories. Each
 * EventProjectHistory holds a project id and its event items, and each EventHistoryItem wraps one
 * EventRecord. WriteTo at each level writes its own attributes and then hands the child list to
 * the writer, and ReadFrom rebuilds the same nesting, so the names and namespace used on both
 * sides must stay in step.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;

namespace RALROVO.SCADA.Shared.Events
{
    [SerializationGuid("580ABD59-0063-4F72-9CB5-3AC69F297AEF")]
    public struct EventHistory : IRalrovoSerializable, INextOffsetResponse
    {
        /// <summary>
        /// A default struct, so ProjectHistories and every string field are null and NextOffset is
        /// 0.
        /// </summary>
        public static readonly EventHistory Empty = new EventHistory();
        public const string EventHistoryFileXmlNamespace = "http://dev.example/scada/events";

        public string ErrorMessage;

        private int m_NextValueOffset;
        /// <summary>
        /// NextOffset is backed by m_NextValueOffset and is stored as the nextValOfs attribute.
        /// </summary>
        public int NextOffset
        {
            get { return m_NextValueOffset; }
            set { m_NextValueOffset = value; }
        }
        

        private string m_ServerState;
        public string ServerState { get { return m_ServerState; } set { m_ServerState = value; } }

		/// <summary>
		/// Returns estimated count of remaining rows.
		/// </summary>
		public int? EstimatedRemainingCount;

		public System.Collections.Generic.List<EventProjectHistory> ProjectHistories;

        #region IRalrovoSerializable Implementation
        public string DefaultName { get { return "evntHist"; } }
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Missing attributes fall back to the defaults given here: 0 for the offset, and null
            // for the remaining count and the server state.
            m_NextValueOffset = reader.ReadValueAsAttribute<int>(EventHistoryFileXmlNamespace, "nextValOfs", 0);
			this.EstimatedRemainingCount = reader.ReadValueAsAttribute<int>( EventHistoryFileXmlNamespace, "estimatedRemainingCount", null );
            m_ServerState = reader.ReadValueAsAttribute<string>(EventHistoryFileXmlNamespace, "serverState", null);
            // ErrorMessage is read as an element rather than an attribute, unlike the other scalar
            // fields, and WriteTo writes it the same way.
            ErrorMessage = reader.ReadValueAsElement<string>(EventHistoryFileXmlNamespace, "errMsg", null);

            var projHistColl = reader.ReadListOfObjects<EventProjectHistory>(EventHistoryFileXmlNamespace, "ph");
            // An absent ph list gives an empty list with capacity 1, so ProjectHistories is never
            // null after ReadFrom. For example, a history written with an empty or null list omits
            // ph, and reading it back gives an empty list, not null.
            if (projHistColl != null)
                ProjectHistories = new System.Collections.Generic.List<EventProjectHistory>(projHistColl);
            else
                ProjectHistories = new System.Collections.Generic.List<EventProjectHistory>(1);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(EventHistoryFileXmlNamespace, "nextValOfs", m_NextValueOffset);
			writer.WriteValueAsAttribute( EventHistoryFileXmlNamespace, "estimatedRemainingCount", this.EstimatedRemainingCount );
            writer.WriteValueAsAttribute(EventHistoryFileXmlNamespace, "serverState", m_ServerState);
            writer.WriteValueAsElement(EventHistoryFileXmlNamespace, "errMsg", ErrorMessage);

            // Null or empty lists are skipped entirely rather than written as an empty element;
            // ReadFrom turns that absence back into an empty list.
            if ( this.ProjectHistories != null && this.ProjectHistories.Count > 0 )
                writer.WriteListOfObjects( EventHistoryFileXmlNamespace, "ph", this.ProjectHistories );
        }
        #endregion
    }

    /// <summary>
    /// Groups the event items of one project. ProjectId defaults to Guid.Empty when projId is
    /// missing, and History follows the same rule that an absent list reads back as empty.
    /// </summary>
    [SerializationGuid("98C7FBDD-6D94-47D1-81E5-53264F867D73")]
    public struct EventProjectHistory : IRalrovoSerializable
    {
        public Guid ProjectId;

        public System.Collections.Generic.List<EventHistoryItem> History;

        #region IRalrovoSerializable Implementation
        public string DefaultName { get { return "evntProjHist"; } }
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute<Guid>(EventHistory.EventHistoryFileXmlNamespace, "projId", Guid.Empty);
            var evCollection = reader.ReadListOfObjects<EventHistoryItem>(EventHistory.EventHistoryFileXmlNamespace, "events");
            if (evCollection != null)
                History = new System.Collections.Generic.List<EventHistoryItem>(evCollection);
            else
                History = new System.Collections.Generic.List<EventHistoryItem>(1);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(EventHistory.EventHistoryFileXmlNamespace, "projId", ProjectId);
            if (History != null && History.Count > 0)
                writer.WriteListOfObjects(EventHistory.EventHistoryFileXmlNamespace, "events", History);
        }
        #endregion
    }

    [SerializationGuid("436A811B-34EF-413B-AC6A-DBE00483C48D")]
    public struct EventHistoryItem : IRalrovoSerializable
    {
        public EventRecord EventRecord;

        #region IRalrovoSerializable Implementation
        public string DefaultName { get { return "ehi"; } }
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // A fresh EventRecord is created on each read, so this item never shares a record with
            // another item.
            EventRecord = new EventRecord();
            EventRecord.Timestamp = reader.ReadValueAsAttribute<DateTime>(EventHistory.EventHistoryFileXmlNamespace, "ts", DateTime.MinValue);
            EventRecord.Domain = reader.ReadValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "do", null);
            EventRecord.User = reader.ReadValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "u", null);            
            EventRecord.Category = reader.ReadValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "c", null);
            EventRecord.FormattingStr = reader.ReadValueAsElement<string>(EventHistory.EventHistoryFileXmlNamespace, "f", null);

            // Only the already formatted text is stored under f, so the record read back holds
            // that text in FormattingStr, and its parameters are set from a null serialized
            // string.
            this.EventRecord.SerializedParameters = null; // no parameters are exported/imported
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(EventHistory.EventHistoryFileXmlNamespace, "ts", EventRecord.Timestamp);
            writer.WriteValueAsAttribute(EventHistory.EventHistoryFileXmlNamespace, "do", EventRecord.Domain);
            writer.WriteValueAsAttribute(EventHistory.EventHistoryFileXmlNamespace, "u", EventRecord.User);
            writer.WriteValueAsAttribute(EventHistory.EventHistoryFileXmlNamespace, "c", EventRecord.Category);
            // The formatted message is written, not the raw formatting string. FormattingStr
            // "Valve {0} open" with parameter 7 is written as "Valve 7 open", and the parameters
            // themselves are not written.
            writer.WriteValueAsElement(EventHistory.EventHistoryFileXmlNamespace, "f", EventRecord.GetFormattedMessage());
        }
        #endregion
    }
}
