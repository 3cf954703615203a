/*
 * Contract for sources that return a ServerInfo snapshot on request.
 */
namespace RALROVO.Core.ServerMonitor.Shared
{
	public interface IMonitoredDataProvider
	{
		ServerInfo GetInfo();
	}
}
