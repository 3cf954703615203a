/*
 * Indexes all alarm points from the server configuration by Id, with a second index for those
 * whose Id starts with the client's private prefix. It then stamps an alarm point's current record
 * as a messaging state change submitted by this client.
 */
using System;
using System.Collections.Generic;

using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    public class AlarmPointManager
    {
        readonly Dictionary<string, AlarmPoint> m_Map = new Dictionary<string, AlarmPoint>();
        readonly Dictionary<string, AlarmPoint> m_PrivateMap = new Dictionary<string, AlarmPoint>();
        readonly ClientDefinition m_ClientDefinition;
        public AlarmPointManager(ClientDefinition definition, ServerConfiguration config)
        {
            m_ClientDefinition = definition;
            foreach (AlarmPoint i in config.AlarmPoints.GetAllAlarmPoints())
            {
                // A duplicate Id overwrites the earlier entry, and private points are also kept in
                // the full map.
                m_Map[i.Id] = i;
                if (i.Id.StartsWith(definition.ClientPrivateAPPrefix))
                    m_PrivateMap[i.Id] = i;
            }
        }

        /// <summary>
        /// Both properties return the internal dictionaries themselves, so changes made through
        /// them change this manager's maps.
        /// </summary>
        public IDictionary<string, AlarmPoint> AllPoints { get { return m_Map; } }
        public IDictionary<string, AlarmPoint> PrivatePoints { get { return m_PrivateMap; } }

        public AlarmRecord CreateChangeStateRecord(AlarmPoint ap)
        {
            // The object returned by CurrentRecord is filled in place. Submitter id and name both
            // become the client's full id, and the change time is taken in UTC.
            var rec = ap.CurrentRecord;
            //// complete record with required properties
            rec.ChangeMethod = "Messaging";
            rec.RecordFlags = RecordFlags.Updated;
            rec.Command = AlarmCommand.NoCommand;
            rec.Kind = RecordKind.StateChange;
            rec.SubmitterInstanceId = m_ClientDefinition.ClientFullId;
            rec.ClientChangeTime = DateTime.UtcNow;
            rec.SubmitterInstanceName = m_ClientDefinition.ClientFullId;
            rec.SubmitterTypeId = Guid.Empty;
            rec.ApplicationState = string.Empty;
            rec.ApplicationTag = string.Empty;
            return rec;
        }
    }

}
