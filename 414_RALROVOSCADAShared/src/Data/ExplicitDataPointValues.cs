/*
 * Response that carries a list of data point value sets, together with the server's state, the
 * server's time and the NextOffset value required by INextOffsetResponse. It serializes to the
 * attributes nextOffset, serverState and serverTime, plus a "vals" list of "v" items.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuidAttribute("59F624AE-274D-409B-AD2D-EBDFA071CBA2")]
    public class ExplicitDataPointValues : IRalrovoSerializable, INextOffsetResponse
    {
        private int m_NextOffset;
        public int NextOffset { get { return m_NextOffset; } set { m_NextOffset = value; } }

        private string m_ServerState;
        public string ServerState { get { return m_ServerState; } set { m_ServerState = value; } }

        private DateTime m_ServerTime;
        public DateTime ServerTime { get { return m_ServerTime; } set { m_ServerTime = value; } }

        private List<DataPointValues> m_Values;
        public List<DataPointValues> Values { get { return m_Values; } }

        /// <summary>
        /// Leaves Values null and NextOffset at 0. The serverTime constructor instead starts with
        /// -1 and an empty list.
        /// </summary>
        public ExplicitDataPointValues()
        {
        }

        public ExplicitDataPointValues(DateTime serverTime)
        {
            m_NextOffset = -1;
            m_ServerTime = serverTime;
            m_Values = new List<DataPointValues>();
        }


        #region IRalrovoSerializable members

        public string DefaultName
        {
            get { return "explicitDataPointValues"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Absent attributes give a NextOffset of 0, a null ServerState and DateTime.MinValue.
            m_NextOffset = reader.ReadValueAsAttribute<int>(Ns.SCADAStructureNs, "nextOffset", 0);
            m_ServerState = reader.ReadValueAsAttribute<string>(Ns.SCADAStructureNs, "serverState", null);
            m_ServerTime = reader.ReadValueAsAttribute<DateTime>(Ns.SCADAStructureNs, "serverTime", DateTime.MinValue);

            IList<DataPointValues> readed = reader.ReadListOfObjects<DataPointValues>(Ns.SCADAStructureNs, "vals", "v");
            // After reading, Values is always a new non-null list, empty when no list was stored.
            m_Values = new List<DataPointValues>();
            if (readed != null) m_Values.AddRange(readed);
        }

        public void WriteTo(IWriter writer)
        {
            // NextOffset is always written. ServerState is written only when non-null and
            // ServerTime only when not DateTime.MinValue, which match the read defaults for those
            // two.
            writer.WriteValueAsAttribute<int>(Ns.SCADAStructureNs, "nextOffset", m_NextOffset);
            if (m_ServerState != null) writer.WriteValueAsAttribute(Ns.SCADAStructureNs, "serverState", m_ServerState);
            if (m_ServerTime != DateTime.MinValue) writer.WriteValueAsAttribute(Ns.SCADAStructureNs, "serverTime", m_ServerTime, DateTime.MinValue);

            writer.WriteListOfObjects(Ns.SCADAStructureNs, "vals", "v", m_Values);
        }
        #endregion
    }
}
