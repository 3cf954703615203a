/*
 * Provides EventRecord, a thin wrapper that forwards every property to an inner AuditRecord, along
 * with factory methods that fill in that record. The file also defines a descriptor for an event
 * system and a filter for history queries. Every typed-parameter factory ends in NewFull, which
 * builds the record through Create_FromTypedParameters. The serialized-parameter factory uses
 * Create_FromSerializedEventSystemParameters instead. GetFormattedMessage combines the formatting
 * string with the typed parameters to produce display text.
 */
using RALROVO.Audit.Shared;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.Serialization;


namespace RALROVO.SCADA.Shared.Events
{
    [DataContract]
    public struct EventSystemDescriptor
    {
        [DataMember]
        public Guid Id;
        [DataMember]
        public String Name;

        public EventSystemDescriptor(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Prints the name followed by the Guid in brackets; string.Format renders a null Name as
        /// empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} [Id: {1}]", Name, Id);
        }
    }

    public class EventRecord
    {
        public const string User_SYSTEM = "SYSTEM";
        public const string Category_SYSTEM = "SYSTEM";
        public const string Category_SYSTEM_ERROR = "SYSTEM_ERR";
        public const string Category_ACTION_EXEC = "ACTION_EXEC";
        public const string Category_ALARM_OPERATION = "ALR_OP";
        public const string Category_ALARM_STATE = "ALR_STATE";
        public const string Category_GET_DATA = "GET_DATA";
        public const string Category_GET_CHART = "GET_CHART";

        // this class is just a wrapper for generic type (used also in tabulator)
        private AuditRecord m_AuditRecord;

        /// <summary>
        /// Each property reads and writes the wrapped AuditRecord directly, so setting properties
        /// on a record from NewFromAuditRecord changes the caller's AuditRecord too.
        /// </summary>
        public string SourceType { get { return m_AuditRecord.SourceType; } set { m_AuditRecord.SourceType = value; } }

        public string SourceId { get { return m_AuditRecord.SourceId; } set { m_AuditRecord.SourceId = value; } }
        public Guid? ProjectId { get { return m_AuditRecord.ProjectId; } set { m_AuditRecord.ProjectId = value; } }
        public string Domain { get { return m_AuditRecord.Domain; } set { m_AuditRecord.Domain = value; } }
        public string User { get { return m_AuditRecord.User; } set { m_AuditRecord.User = value; } }
        public string Category { get { return m_AuditRecord.Category; } set { m_AuditRecord.Category = value; } }
        public string FormattingStr { get { return m_AuditRecord.FormattingStr; } set { m_AuditRecord.FormattingStr = value; } }
        /// <summary>
        /// Each of these setters replaces the whole AuditParameters object, Parameters from typed
        /// values and SerializedParameters from a string, so whichever is set last wins.
        /// </summary>
        public object[] Parameters { get { return m_AuditRecord.Parameters.TypedParameters; } set { m_AuditRecord.Parameters = AuditParameters.Create_FromTypedParameters(value); } }
        public string SerializedParameters { get { return m_AuditRecord.Parameters.SerializedEventSystemParameters; } set { m_AuditRecord.Parameters = AuditParameters.Create_FromSerializedEventSystemParameters(value); } }
        public DateTime Timestamp { get { return m_AuditRecord.Timestamp; } set { m_AuditRecord.Timestamp = value; } }

        public EventRecord()
        {
            // Starts from an empty AuditRecord so the forwarding properties always have a target.
            this.m_AuditRecord = new AuditRecord();
        }

        private EventRecord(AuditRecord auditRecord)
        {
            this.m_AuditRecord = auditRecord;
        }

        /// <summary>
        /// Stores the given reference without copying, so the wrapper and the caller share one
        /// AuditRecord.
        /// </summary>
        public static EventRecord NewFromAuditRecord(AuditRecord auditRecord)
        {
            return new EventRecord(auditRecord);
        }

        public static EventRecord NewFull(
            string sourceType,
            string sourceId,
            DateTime timestamp,
            string domain,
            string user,
            string category,
            string formattingStr,
            params object[] parameters)
        {
            return new EventRecord(AuditRecord.Create_FromTypedParameters(
                sourceType, sourceId, null, timestamp, domain, user, category, formattingStr, parameters));
        }

        /// <summary>
        /// Overloads without a timestamp use DateTime.UtcNow. None of the New overloads or
        /// NewSystem sets a source type or source id; only NewFull does.
        /// </summary>
        public static EventRecord New(
            DateTime timestamp,
            string domain,
            string user,
            string category,
            string formattingStr,
            params object[] parameters)
        {
            return NewFull(null, null, timestamp, domain, user, category, formattingStr, parameters);
        }

        /// <summary>
        /// A null identity is tolerated: the ?. operators give a null domain and user instead of
        /// throwing.
        /// </summary>
        public static EventRecord New(IRalrovoIdentity identity, string category, string formattingStr, params object[] parameters)
        {
            return NewFull(null, null, DateTime.UtcNow, identity?.Domain, identity?.Name, category, formattingStr, parameters);
        }


        public static EventRecord New(
            string domain,
            string user,
            string category,
            string formattingStr,
            params object[] parameters)
        {
            return NewFull(null, null, DateTime.UtcNow, domain, user, category, formattingStr, parameters);
        }

        public static EventRecord NewSystem(
            string category,
            string formattingStr,
            params object[] parameters)
        {
            // System events always get user SYSTEM and no domain.
            return NewFull(null, null, DateTime.UtcNow, null, User_SYSTEM, category, formattingStr, parameters);
        }

        public static EventRecord NewWithSerializedEventSystemParameters(
            DateTime timestamp,
            string domain,
            string user,
            string category,
            string formattingStr,
            string serializedPrameters)
        {
            // Keeps the parameters in serialized form, and leaves the source type and source id
            // null.
            return new EventRecord(AuditRecord.Create_FromSerializedEventSystemParameters(
                null, null, null, timestamp, domain, user, category, formattingStr, serializedPrameters));
        }

        public string GetFormattedMessage()
        {
            // A null wrapped record, or a null or empty formatting string, gives an empty string.
            if (string.IsNullOrEmpty(m_AuditRecord?.FormattingStr))
                return string.Empty;

            // Formatting runs only when there is at least one typed parameter. "Tag {0} = {1}"
            // with ["T1", 5] gives "Tag T1 = 5", while with no parameters the string is returned
            // as is, braces included. A placeholder index beyond the parameter count makes
            // string.Format throw FormatException.
            if ( m_AuditRecord.Parameters?.TypedParameters?.Length > 0 ) 
                return string.Format( m_AuditRecord.FormattingStr, m_AuditRecord.Parameters.TypedParameters );
            else
                return m_AuditRecord.FormattingStr;
        }
    }
    /// <summary>
    /// Plain filter fields with no validation. UtcFrom and UtcTo are nullable, so either end of the
    /// time range can be left unset.
    /// </summary>
    public class GetEventHistoryFilter
    {
        public string SourceType;
        public string SourceId;
        public string Category;
        public string[] Domains;
        public string User;
        public Guid[] ProjectIds;
        public Nullable<DateTime> UtcFrom;
        public Nullable<DateTime> UtcTo;

    }
}
