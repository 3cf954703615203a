using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace RALROVO.Core.ServerMonitor.Shared
{
    /// <summary>
    /// Služba pro získání dat ze služby monitorování serveru.
    /// </summary>
    [ServiceContract(Namespace = "http://dev.jalmedor.eu/server-monitor/web", SessionMode = SessionMode.NotAllowed)]
    public interface IWebDataRetrieval
    {
        /// <summary>
        /// Složí k ziskání kompletních dat o monitorovaném serveru
        /// </summary>
        /// <param name="user">Uživatel k přihlášení k monitorovacímu serveru</param>
        /// <param name="password">Heslo k přihlášení k monitorovacímu serveru</param>
        /// <returns>Informace o monitorovaném serveru</returns>
        [OperationContract]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/server-monitor/get-all-data?User={user}&Password={password}&callback={callback}")]
        System.IO.Stream GetAllData(string user, string password, string callback);
    }
}
