/*
 * Defines the containers that carry event history between the XML serializer and callers, and a
 * record type that wraps an AuditRecord. EventHistory holds one EventProjectHistory per project
 * plus the offset, server state, error text and remaining-count fields read with the history; each
 * project history holds EventHistoryItem entries, and each item reads and writes one EventRecord.
 * Every name is written under the EventHistoryFileXmlNamespace constant, so reader and writer must
 * use the same keys. On write an item stores the already formatted message, and on read that text
 * comes back as the format string, so formatting is done once. EventRecord keeps no data of its
 * own: every property reads or writes the wrapped AuditRecord.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Audit.Shared;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Events
{
	
	/// <summary>
	/// One event in a history list; the serializer's type id is taken from the SerializationGuid
	/// attribute through GetTypeGuid, not from the type name.
	/// </summary>
	[SerializationGuid("436A811B-34EF-413B-AC6A-DBE00483C48D")]
	public struct EventHistoryItem : IRalrovoSerializable
	{
		#region Public properties

		public string DefaultName { get { return "ehi"; } }

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		#endregion

		#region Public fields

		public EventRecord EventRecord;

		#endregion

		#region Public methods

		public void ReadFrom(IReader reader)
		{
			// A new EventRecord is created on each read, replacing any earlier reference; absent
			// attributes fall back to DateTime.MinValue for the timestamp and null for the
			// strings.
			EventRecord = new EventRecord();
			EventRecord.Timestamp = reader.ReadValueAsAttribute<DateTime>(EventHistory.EventHistoryFileXmlNamespace, "ts", DateTime.MinValue);
			EventRecord.Domain = reader.ReadValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "do", null);
			EventRecord.User = reader.ReadValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "u", null);
			EventRecord.Category = reader.ReadValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "c", null);
			// The "f" element holds the text that WriteTo produced with GetFormattedMessage, so
			// after a read FormattingStr already is the final message and no typed parameters come
			// with it.
			EventRecord.FormattingStr = reader.ReadValueAsElement<string>(EventHistory.EventHistoryFileXmlNamespace, "f", null);

			var details = reader.ReadListOfObjects<AuditDetailItem>(EventHistory.EventHistoryFileXmlNamespace, "de");
			// When the "de" list is absent Details stays null; a present list is copied into a
			// fresh AuditDetails.
			if (details != null)
			{
				EventRecord.Details = new AuditDetails();
				EventRecord.Details.AddRange(details);
			}

			// Setting this replaces the wrapped record's whole parameter object with one built
			// from a null serialized string, so no parameters from earlier remain.
			EventRecord.SerializedParameters = null;
		}

		public void WriteTo(IWriter writer)
		{
			// These attribute names must match the ones ReadFrom asks for, or the values read back
			// as their defaults.
			writer.WriteValueAsAttribute<DateTime>(EventHistory.EventHistoryFileXmlNamespace, "ts", EventRecord.Timestamp);
			writer.WriteValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "do", EventRecord.Domain);
			writer.WriteValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "u", EventRecord.User);
			writer.WriteValueAsAttribute<string>(EventHistory.EventHistoryFileXmlNamespace, "c", EventRecord.Category);
			// For example a FormattingStr of "Valve {0} opened" with parameter 3 is written as
			// "Valve 3 opened", and reading it back gives that text as FormattingStr.
			writer.WriteValueAsElement<string>(EventHistory.EventHistoryFileXmlNamespace, "f", EventRecord.GetFormattedMessage());

			// With null Details nothing is written under "de", which ReadFrom reads back as null
			// Details.
			if (EventRecord.Details != null)
			{
				writer.WriteListOfObjects<AuditDetailItem>(EventHistory.EventHistoryFileXmlNamespace, "de", EventRecord.Details);
			}
		}

		#endregion
	}

	/// <summary>
	/// Groups the history items of one project under its project id.
	/// </summary>
	[SerializationGuid("98C7FBDD-6D94-47D1-81E5-53264F867D73")]
	public struct EventProjectHistory : IRalrovoSerializable
	{
		#region Public properties

		public string DefaultName { get { return "evntProjHist"; } }

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		#endregion

		#region Public fields

		public Guid ProjectId;
		public List<EventHistoryItem> History;

		#endregion

		#region Public methods

		public void ReadFrom(IReader reader)
		{
			// A missing "projId" attribute yields Guid.Empty.
			ProjectId = reader.ReadValueAsAttribute<Guid>(EventHistory.EventHistoryFileXmlNamespace, "projId", Guid.Empty);
			var histList = reader.ReadListOfObjects<EventHistoryItem>(EventHistory.EventHistoryFileXmlNamespace, "events");

			// After a read History is never null: a missing "events" list gives an empty list with
			// capacity 1.
			if (histList != null)
			{
				History = new List<EventHistoryItem>(histList);
			}
			else
			{
				History = new List<EventHistoryItem>(1);
			}
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>(EventHistory.EventHistoryFileXmlNamespace, "projId", ProjectId);

			// A null or empty History writes no "events" list, which ReadFrom turns back into an
			// empty list.
			if (History != null && History.Count > 0)
			{
				writer.WriteListOfObjects<EventHistoryItem>(EventHistory.EventHistoryFileXmlNamespace, "events", History);
			}
		}

		#endregion
	}

	/// <summary>
	/// One result set of event history, grouped per project; NextOffset and ServerState satisfy
	/// INextOffsetResponse and are backed by private fields.
	/// </summary>
	[SerializationGuid("580ABD59-0063-4F72-9CB5-3AC69F297AEF")]
	public struct EventHistory : IRalrovoSerializable, RemoteAccess.INextOffsetResponse
	{
		#region Constants

		public const string EventHistoryFileXmlNamespace = "http://dev.vendor.example/scada/events";

		#endregion

		#region Public properties

		public string DefaultName { get { return "evntHist"; } }

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		public int NextOffset
		{
			get { return m_NextValueOffset; }
			set { m_NextValueOffset = value; }
		}

		public string ServerState
		{
			get { return m_ServerState; }
			set { m_ServerState = value; }
		}

		#endregion

		#region Private fields

		private int m_NextValueOffset;
		private string m_ServerState;

		#endregion

		#region Public fields

		public string ErrorMessage;
		public int? EstimatedRemainingCount;
		public List<EventProjectHistory> ProjectHistories;

		#endregion

		#region Public methods

		public void ReadFrom(IReader reader)
		{
			// Absent attributes give 0 for the offset and null for the server state.
			NextOffset = reader.ReadValueAsAttribute<int>(EventHistoryFileXmlNamespace, "nextValOfs", 0);
			// The fallback is null rather than 0, so a missing count stays distinguishable from a
			// count of zero.
			EstimatedRemainingCount = reader.ReadValueAsAttribute<int>(EventHistoryFileXmlNamespace, "estimatedRemainingCount", default(int?));
			ServerState = reader.ReadValueAsAttribute<string>(EventHistoryFileXmlNamespace, "serverState", null);

			ErrorMessage = reader.ReadValueAsElement<string>(EventHistoryFileXmlNamespace, "errMsg", null);

			var projectHists = reader.ReadListOfObjects<EventProjectHistory>(EventHistoryFileXmlNamespace, "ph");

			// As with History, ProjectHistories is never null after a read; a missing "ph" list
			// gives an empty list.
			if (projectHists != null)
			{
				ProjectHistories = new List<EventProjectHistory>(projectHists);
			}
			else
			{
				ProjectHistories = new List<EventProjectHistory>(1);
			}
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>(EventHistoryFileXmlNamespace, "nextValOfs", NextOffset);
			// The nullable count is passed as it is, so a null count is written through the same
			// overload that can read it back as null.
			writer.WriteValueAsAttribute<int>(EventHistoryFileXmlNamespace, "estimatedRemainingCount", EstimatedRemainingCount);
			writer.WriteValueAsAttribute<string>(EventHistoryFileXmlNamespace, "serverState", ServerState);

			writer.WriteValueAsElement<string>(EventHistoryFileXmlNamespace, "errMsg", ErrorMessage);

			// An empty or null list writes no "ph" element, which reads back as an empty list.
			if (ProjectHistories != null && ProjectHistories.Count > 0)
			{
				writer.WriteListOfObjects<EventProjectHistory>(EventHistoryFileXmlNamespace, "ph", ProjectHistories);
			}
		}

		#endregion

		/// <summary>
		/// A default struct: offset 0 and every reference null, including ProjectHistories, unlike
		/// an instance filled by ReadFrom.
		/// </summary>
		public static readonly EventHistory Empty = new EventHistory();
	}

    /// <summary>
    /// Wraps an AuditRecord and exposes its fields under event names; two records built on one
    /// AuditRecord see each other's changes.
    /// </summary>
    public class EventRecord
	{
		#region Public properties

        public string SourceType
        {
            get { return m_AuditRecord.SourceType; }
            set { m_AuditRecord.SourceType = value; }
        }

        public string SourceId
        {
            get { return m_AuditRecord.SourceId; }
            set { m_AuditRecord.SourceId = value; }
        }

        public Guid? ProjectId
        {
            get { return m_AuditRecord.ProjectId; }
            set { m_AuditRecord.ProjectId = value; }
        }

        public Guid? DatapointId
        {
            get { return m_AuditRecord.DatapointId; }
            set { m_AuditRecord.DatapointId = value; }
        }

		/// <summary>
		/// Domain, may be null
		/// </summary>
		public string Domain
		{
            get { return m_AuditRecord.Domain; }
            set { m_AuditRecord.Domain = value; }
		}

		/// <summary>
		/// User name, may not be null
		/// </summary>
		public string User
		{
            get { return m_AuditRecord.User; }
            set { m_AuditRecord.User = value; }
		}

		/// <summary>
		/// Category of the event, may not be null
		/// </summary>
		public string Category
		{
            get { return m_AuditRecord.Category; }
            set { m_AuditRecord.Category = value; }
		}

		/// <summary>
		/// Formatting format compatible with running string.Format(this.FormattingStr, Parameters)
		/// </summary>
		public string FormattingStr
		{
            get { return m_AuditRecord.FormattingStr; }
            set { m_AuditRecord.FormattingStr = value; }
		}

		/// <summary>
		/// Set of parameters for formatting message or null
        /// (has to be always null after fetching from server because of serialization issues - use Details instead)
		/// </summary>
		public object[] Parameters
		{
            // Parameters and SerializedParameters both replace the one parameter object of the
            // wrapped record, so whichever is set last wins and the other value is lost.
            get { return m_AuditRecord.Parameters.TypedParameters; }
            set { m_AuditRecord.Parameters = AuditParameters.Create_FromTypedParameters(value); }
		}

		/// <summary>
        /// Serialized parameters, has to be deserialized by serialization agent in use (for example RALROVO.Core.Persistence.Json.Newtonsoft.JsonAgent with typeGuidResolutionMap from RALROVO.SCADA.Shared)
		///  Property used to avoid deserialization issues of server.
		///  May not be null at the same time as "Parameters" property.
		/// </summary>
		public string SerializedParameters
		{
            // Reads the serialized form from the current parameter object; setting it discards any
            // typed parameters set before.
            get { return m_AuditRecord.Parameters.SerializedEventSystemParameters; }
            set { m_AuditRecord.Parameters = AuditParameters.Create_FromSerializedEventSystemParameters(value); }
		}

		/// <summary>
		/// Timestamp in UTC
		/// </summary>
		public DateTime Timestamp
		{
            get { return m_AuditRecord.Timestamp; }
            set { m_AuditRecord.Timestamp = value; }
		}

		public AuditDetails Details
		{
            get { return m_AuditRecord.Details; }
            set { m_AuditRecord.Details = value; }
        }

        #endregion

        #region Constants

        /// <summary>
        /// NewSystem passes the same literal "SYSTEM" as the user name.
        /// </summary>
        public const string User_SYSTEM = "SYSTEM";

		public const string Category_SYSTEM = "SYSTEM";
		public const string Category_SYSTEM_ERROR = "SYSTEM_ERR";
		public const string Category_ACTION_EXEC = "ACTION_EXEC";
		public const string Category_ALARM_OPERATION = "ALR_OP";
		public const string Category_ALARM_STATE = "ALR_STATE";
		public const string Category_GET_DATA = "GET_DATA";
		public const string Category_GET_CHART = "GET_CHART";
		public const string Category_PROJECT_CONTROL = "PROJECT_CONTROL";
		public const string Category_PROJECT_CONTROL_ERROR = "PROJECT_CONTROL_ERROR";
		public const string Category_DP_ERROR = "DP_ERR";

		#endregion

        #region Private fields

        AuditRecord m_AuditRecord;

        #endregion

		#region Constructors / Factory methods

		public EventRecord()
		{
            // An empty AuditRecord is created here so the property setters always have a record to
            // write to.
            m_AuditRecord = new AuditRecord();
		}

        EventRecord(AuditRecord auditRecord)
        {
            // The given record is kept by reference, not copied, so later edits through this
            // wrapper change it.
            m_AuditRecord = auditRecord;
        }

        /// <summary>
        /// The application an event comes from, written as the record's source type.
        /// </summary>
        public enum DevApplication
        {
            /// <summary>
            /// Its ToString text, "ExternalSystem", becomes the record's source type.
            /// </summary>
            ExternalSystem
        }

        /// <summary>
        /// An event of an application rather than a user: the user is SYSTEM, the text stands as it
        /// is (no parameters), and Guid.Empty means no project.
        /// </summary>
        public EventRecord(Guid projectId, DevApplication application, string text, AuditDetails details)
            : this(AuditRecord.Create_FromTypedParameters(application.ToString(), null, projectId == Guid.Empty ? (Guid?)null : projectId, DateTime.UtcNow,
                                                          null, User_SYSTEM, Category_SYSTEM, text, null))
        {
            // Details are set after the record is built because the AuditRecord factory call above
            // is not given them.
            Details = details;
        }

        /// <summary>
        /// Returns the live wrapped record; changes to it show through this EventRecord.
        /// </summary>
        public AuditRecord GetInternalRecord()
        {
            return m_AuditRecord;
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Shares the passed record rather than copying it.
        /// </summary>
        public static EventRecord NewFromAuditRecord(AuditRecord auditRecord)
        {
            return new EventRecord(auditRecord);
        }

        public static EventRecord NewFull(string sourceType, string sourceId, DateTime timestamp, string domain, string user, string category, string formattingStr, params object[] parameters)
		{
            // The project id is always null on this path; only the DevApplication constructor sets
            // one.
            return new EventRecord(AuditRecord.Create_FromTypedParameters(sourceType, sourceId, null, timestamp, domain, user, category, formattingStr, parameters));
		}

		public static EventRecord New(DateTime timestamp, string domain, string user, string category, string formattingStr, params object[] parameters)
		{
            return EventRecord.NewFull(null, null, timestamp, domain, user, category, formattingStr, parameters);
		}

        public static EventRecord New(Core.Access.Authentication.IRalrovoIdentity identity, string category, string formattingStr, params object[] parameters)
        {
            // A null identity yields a null domain and a null user; the timestamp is the current
            // UTC time.
            return EventRecord.NewFull(null, null, DateTime.UtcNow, identity?.Domain, identity?.Name, category, formattingStr, parameters);
        }

        public static EventRecord New(string domain, string user, string category, string formattingStr, params object[] parameters)
        {
            return EventRecord.NewFull(null, null, DateTime.UtcNow, domain, user, category, formattingStr, parameters);
        }

        public static EventRecord NewSystem(string category, string formattingStr, params object[] parameters)
        {
            // No domain is set and the timestamp is the current UTC time.
            return EventRecord.NewFull(null, null, DateTime.UtcNow, null, "SYSTEM", category, formattingStr, parameters);
        }

		/// <summary>
        /// Factory method for creation of EventRecord with serialized parameters.
        /// Used for example when construct new event inside of DCO.
        /// Event became serialized by serialization agent in use (for example RALROVO.Core.Persistence.Json.Newtonsoft.JsonAgent with typeGuidResolutionMap from RALROVO.SCADA.Shared) with setting of DCO
        /// when packing.
		/// </summary>
		/// <param name="domain"></param>
		/// <param name="user"></param>
		/// <param name="category"></param>
		/// <param name="formattingStr"></param>
		/// <param name="serializedPrameters"></param>
		/// <param name="timestamp"></param>
		/// <returns></returns>
		public static EventRecord NewWithSerializedEventSystemParameters(DateTime timestamp, string domain, string user, string category, string formattingStr, string serializedPrameters)
		{
            // Source type, source id and project id are all null; the parameters are kept only in
            // serialized form.
            return new EventRecord(AuditRecord.Create_FromSerializedEventSystemParameters((string)null, (string)null, default(Guid?), timestamp, domain, user, category, formattingStr, serializedPrameters));
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Three cases: a null or empty format gives an empty string; a format with no typed
		/// parameters is returned unchanged, braces included; otherwise string.Format fills it, so
		/// "Tank {0} at {1}%" with 2 and 85 gives "Tank 2 at 85%". A placeholder index beyond the
		/// parameter count makes string.Format throw a FormatException.
		/// </summary>
		public string GetFormattedMessage()
		{
            if (string.IsNullOrEmpty(m_AuditRecord?.FormattingStr))
                return string.Empty;

            if ((m_AuditRecord.Parameters?.TypedParameters?.Length ?? 0) <= 0)
                return m_AuditRecord.FormattingStr;

            return string.Format(m_AuditRecord.FormattingStr, m_AuditRecord.Parameters.TypedParameters);
        }

        #endregion
    }

	/// <summary>
	/// Only Id and Name carry DataMember, so a data contract serializer writes both fields.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public struct EventSystemDescriptor
	{
		#region Public fields
		/// <summary>
		/// ID of the event system
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Guid Id;

		/// <summary>
		/// Name of the event system
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string Name;
		#endregion

		#region Constructors
		public EventSystemDescriptor(Guid id, string name)
		{
			this.Id = id;
			this.Name = name;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// For example a descriptor named "Main" gives "Main [Id: " followed by its Guid and "]".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} [Id: {1}]", Name, Id);
		}
		#endregion
	}

	/// <summary>
	/// Query criteria for event history; nothing is set here, so every array, date and details
	/// filter starts as null.
	/// </summary>
	public class GetEventHistoryFilter
	{
		public string[] SourceTypes;
		public string[] SourceIds;
		public string[] Categories;
		public string[] Domains;
		public string[] Users;
		public Guid[] ProjectIds;
		public DateTime? UtcFrom;
		public DateTime? UtcTo;

		public AuditDetailItemFilterDetails DetailsAll;
		public AuditDetailItemFilterDetails DetailsAny;
	}
}
