/*
 * Holds a batch of change records sent back to a client, along with a server timestamp, a
 * next-offset marker and an optional server state string. Callers fill it with AddChange or
 * AddRangeChange and read it back through GetChanges, which returns the internal list itself
 * rather than a copy. ReadFrom and WriteTo map the same fields to and from a reader and writer:
 * the changes are written as a "changes" list with "ch" items, and the scalar values as
 * attributes, all in one namespace.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("1B822C26-48CC-43C3-AA3B-CBE95B1DCEA2")]
    public class GetChangesResult : IRalrovoSerializable, INextOffsetResponse
    {
        public const string GetProjectChangesResultDefinitionsXmlNamespace = "http://dev.vendor.example/scada/projects/changes";

        private int m_NextOffset;
        public int NextOffset { get { return m_NextOffset; } set { m_NextOffset = value; } }

        private string m_ServerState;
        public string ServerState { get { return m_ServerState; } set { m_ServerState = value; } }

        DateTime m_ServerTimeStamp;
        List<ResultAbstractChange> m_Changes;

        /// <summary>
        /// The parameterless constructor stamps the result with the current UTC time.
        /// </summary>
        public GetChangesResult()
            : this(DateTime.UtcNow)
        {
        }

        public GetChangesResult(DateTime serverTimeStamp)
        {
            m_ServerTimeStamp = serverTimeStamp;
            // A freshly built result has a next offset of -1, whereas ReadFrom falls back to 0
            // when the attribute is absent.
            m_NextOffset = -1;
            m_Changes = new List<ResultAbstractChange>();
        }

        public void AddChange(ResultAbstractChange item)
        {
            m_Changes.Add(item);
        }

        public void AddRangeChange(IEnumerable<ResultAbstractChange> items)
        {
            m_Changes.AddRange(items);
        }

        public int GetChangesCount()
        {
            return m_Changes.Count;
        }

        public IEnumerable<ResultAbstractChange> GetChanges()
        {
            return m_Changes;
        }

        public string DefaultName
        {
            get { return "getProjectChangesResult"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Items that are not ResultAbstractChange instances are cast to null and dropped, so
            // the count after reading can be lower than the number of stored entries.
            m_Changes = reader.ReadListOfAbstractObjects(GetProjectChangesResultDefinitionsXmlNamespace, "changes", "ch")
                .Select(x => x as ResultAbstractChange)
                .Where(x => x != null).ToList();

            // A missing timestamp becomes the time of reading, not the time the result was
            // produced.
            m_ServerTimeStamp = reader.ReadValueAsAttribute<DateTime>(GetProjectChangesResultDefinitionsXmlNamespace, "serverTimeStamp", DateTime.UtcNow);
            m_NextOffset = reader.ReadValueAsAttribute<int>(GetProjectChangesResultDefinitionsXmlNamespace, "nextOffset", 0);
            m_ServerState = reader.ReadValueAsAttribute<string>(GetProjectChangesResultDefinitionsXmlNamespace, "serverState", null);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfAbstractObjects(GetProjectChangesResultDefinitionsXmlNamespace, "changes", "ch", m_Changes);
            writer.WriteValueAsAttribute(GetProjectChangesResultDefinitionsXmlNamespace, "serverTimeStamp", m_ServerTimeStamp);
            writer.WriteValueAsAttribute(GetProjectChangesResultDefinitionsXmlNamespace, "nextOffset", m_NextOffset);

            // An empty state is not written, so an empty string comes back from ReadFrom as null.
            if (!string.IsNullOrEmpty(m_ServerState))
                writer.WriteValueAsAttribute(GetProjectChangesResultDefinitionsXmlNamespace, "serverState", m_ServerState);
        }
    }
}
