/*
 * Assigns integer ids to sources and alarm points and maps them in both directions.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Shared.Definition;
using System.Collections.Generic;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    public class SourceAccess
    {
        Dictionary<int, CollectionTreePathAp> m_Id2Source = new Dictionary<int, CollectionTreePathAp>();
        Dictionary<CollectionTreePathAp, int> m_Source2Id = new Dictionary<CollectionTreePathAp, int>();
        /// <summary>
        /// Source ids run 0, 1, 2 and so on in registration order; registering the same source
        /// twice makes Dictionary.Add throw.
        /// </summary>
        int m_MaxId = -1;

        public void RegisterSource(CollectionTreePathAp src)
        {
            m_MaxId++;

            m_Id2Source.Add(m_MaxId, src);
            m_Source2Id.Add(src, m_MaxId);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered source, whereas GetSourceFor returns
        /// null for an unknown id.
        /// </summary>
        public int GetIdFor(CollectionTreePathAp src)
        {
            return m_Source2Id[src];
        }

        public CollectionTreePathAp GetSourceFor(int id) 
        {
            return m_Id2Source.ContainsKey(id) ? m_Id2Source[id]: null;
        }

        Dictionary<int, AlarmPoint> m_Id2AP = new Dictionary<int, AlarmPoint>();
        Dictionary<AlarmPoint, int> m_AP2Id = new Dictionary<AlarmPoint, int>();
        int m_APId = -1;
       
        public int GetIdFor(AlarmPoint src)
        {
            int val;
            
            if (!m_AP2Id.TryGetValue(src, out val))
            {
                lock (m_AP2Id)
                {
                    // Ids wrap from 9999 back to 0; when a reused id still names an older point,
                    // that point's reverse entry is dropped, so its next lookup gets a fresh id.
                    val = m_APId = (m_APId + 1) % 10000;
                    m_AP2Id[src] = val;

                    // reap if numbers are reused too soon
                    if (m_Id2AP.ContainsKey(val))
                    {
                        m_AP2Id.Remove(m_Id2AP[val]);
                    }

                    m_Id2AP[val] = src;
                }
            }

            return val;
        }

        /// <summary>
        /// Returns null for an id that was never assigned.
        /// </summary>
        public AlarmPoint GetApFor(int id)
        {
            AlarmPoint val;

            m_Id2AP.TryGetValue(id, out val);

            return val;
        }
    }
}
