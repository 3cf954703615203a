using System;
using System.ServiceModel;
using RALROVO.Core.ServerMonitor.Shared;

namespace RALROVO.Core.ServerMonitor.Client
{
    /// <summary>
    /// Služba pro získání dat ze služby monitorování serveru.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://dev.jalmedor.eu/server-monitor/soap", ConfigurationName = "RALROVO.Core.ServerMonitor.Client.IDataRetrieval", SessionMode = SessionMode.NotAllowed)]
    public interface IDataRetrieval
    {
        /// <summary>
        /// Složí k ziskání kompletních dat o monitorovaném serveru
        /// </summary>
        /// <param name="user">Uživatel k přihlášení k monitorovacímu serveru</param>
        /// <param name="password">Heslo k přihlášení k monitorovacímu serveru</param>
        /// <returns>Informace o monitorovaném serveru</returns>
        [OperationContract(Action = "http://dev.jalmedor.eu/server-monitor/soap/IDataRetrieval/GetAllData", ReplyAction = "http://dev.jalmedor.eu/server-monitor/soap/IDataRetrieval/GetAllDataResponse")]
        ServerInfo GetAllData(string user, string password);

        [OperationContract(AsyncPattern = true, Action = "http://dev.jalmedor.eu/server-monitor/soap/IDataRetrieval/GetAllData", ReplyAction = "http://dev.jalmedor.eu/server-monitor/soap/IDataRetrieval/GetAllDataResponse")]
        IAsyncResult BeginGetAllData(string user, string password, AsyncCallback callback, object asyncState);

        ServerInfo EndGetAllData(IAsyncResult result);
    }
}
