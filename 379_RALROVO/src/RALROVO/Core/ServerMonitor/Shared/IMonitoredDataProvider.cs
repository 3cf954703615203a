namespace RALROVO.Core.ServerMonitor.Shared
{
    /// <summary>
    /// Interface pro zprostředkování kompletních dat o serveru do monitorovací služby.
    /// </summary>
    public interface IMonitoredDataProvider
    {
        /// <summary>
        /// Vrátí kompletní data o serveru
        /// </summary>
        /// <returns>Kompletní data</returns>
        ServerInfo GetInfo();
    }
}
