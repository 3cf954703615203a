using System.ServiceModel;
using RALROVO.SCADA.Server.Kernel;

namespace RALROVO.SCADA.Server
{
    /// <summary>
    /// ScadaAccess is hosted by the kernel as one instance (SOAP and REST endpoints from the
    /// app config, service "RALROVO.SCADA.Server.ScadaAccess") and serves its operations through it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class ScadaAccess
    {
        private readonly KernelImplementation m_Kernel;

        public ScadaAccess(KernelImplementation kernel)
        {
            m_Kernel = kernel;
        }

        private RALROVO.DomainWrapper.Client.DomainWrapperClient.Credentials ConvertCredentials(RALROVO.Core.Access.Client.ServerCredentials credentials)
        {
            return m_Kernel.ConvertCredentials(credentials);
        }

        /// <summary>
        /// A login request's credentials: the RFID chip of a special authentication, else its
        /// server credentials.
        /// </summary>
        private RALROVO.DomainWrapper.Client.DomainWrapperClient.Credentials ConvertCredentials(RALROVO.SCADA.Shared.RemoteAccess.CheckCredentialsRequest request)
        {
            if (request.IsSpecialAuthentication)
                return new RALROVO.DomainWrapper.Client.DomainWrapperClient.CredentialsRfid { RfidChipNumber = request.RfidSimple };
            return ConvertCredentials(request.Credentials);
        }
    }
}
