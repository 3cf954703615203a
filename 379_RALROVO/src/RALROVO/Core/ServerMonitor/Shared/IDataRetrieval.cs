using System.ServiceModel;

namespace RALROVO.Core.ServerMonitor.Shared
{
    /// <summary>
    /// Služba pro získání dat ze služby monitorování serveru.
    /// </summary>
    [ServiceContract(Namespace = "http://dev.jalmedor.eu/server-monitor/soap", SessionMode = SessionMode.NotAllowed)]
    public interface IDataRetrieval
    {
        /// <summary>
        /// Složí k ziskání kompletních dat o monitorovaném serveru
        /// </summary>
        /// <param name="user">Uživatel k přihlášení k monitorovacímu serveru</param>
        /// <param name="password">Heslo k přihlášení k monitorovacímu serveru</param>
        /// <returns>Informace o monitorovaném serveru</returns>
        [OperationContract]
        ServerInfo GetAllData(string user, string password);
    }
}
