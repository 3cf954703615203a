/*
 * Hosts the administration service. Start opens a WCF ServiceHost around one
 * AdministrationApiAccess instance, and Stop closes it. Stop must follow Start because m_Host is
 * null before that.
 */
using System.ServiceModel;
using RALROVO.Db.Server.Engine.Administration;

namespace RALROVO.Db.Server.Engine.Administration
{
    public class AdministrationServer
    {
        private AdministrationApiAccess m_Access;
        private ServiceHost             m_Host;

        public AdministrationServer(ServerImplementation serverImplementation)
        {
            m_Access = new AdministrationApiAccess(serverImplementation);
            m_Host   = null;
        }

        public void Start()
        {
            // Building the host from an instance works with the InstanceContextMode.Single
            // declared on AdministrationApiAccess.
            m_Host = new ServiceHost(m_Access);
            m_Host.Open();
        }

        public void Stop()
        {
            m_Host.Close();
            m_Host = null;
        }
    }
}
