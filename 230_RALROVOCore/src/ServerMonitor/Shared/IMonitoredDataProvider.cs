/*
 * Implemented by sources that return a ServerInfo from GetInfo.
 */
namespace RALROVO.Core.ServerMonitor.Shared
{
    public interface IMonitoredDataProvider
    {
        ServerInfo GetInfo();
    }
}
