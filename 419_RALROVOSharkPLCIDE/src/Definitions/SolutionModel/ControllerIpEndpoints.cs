/*
 * Holds named controller endpoints in a dictionary that is locked on every access, so threads can
 * set, read and remove them concurrently.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class ControllerIpEndpoints : Parameters
    {
        /// <summary>
        /// Removing a name that is absent does nothing.
        /// </summary>
        public void RemoveEndpoint(string name)
        {
            lock (m_Endpoints)
            {
                if (m_Endpoints.ContainsKey(name))
                    m_Endpoints.Remove(name);
            }
        }

        /// <summary>
        /// Returns null when the name is unknown, since TryGetValue leaves res at its default.
        /// </summary>
        public ControllerIpEndpoint GetEndpoint(string name)
        {
            lock (m_Endpoints)
            {
                ControllerIpEndpoint res;

                m_Endpoints.TryGetValue(name, out res);

                return res;
            }
        }

        /// <summary>
        /// Adds the name, or replaces the endpoint already stored under it.
        /// </summary>
        public void SetEndpoint(string name, ControllerIpEndpoint endpoint)
        {
            lock (m_Endpoints)
            {
                m_Endpoints[name] = endpoint;
            }
        }

        private Dictionary<string, ControllerIpEndpoint> m_Endpoints = new Dictionary<string, ControllerIpEndpoint>();

        public ControllerIpEndpoints()
        {
        }
    }
}
