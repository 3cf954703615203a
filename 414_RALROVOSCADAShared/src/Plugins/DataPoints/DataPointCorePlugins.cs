/*
 * Plugin set that loads DPCoreDescription plugins from the given path through PluginSet.
 */
using Microsoft.AspNetCore.Http.Features;

namespace RALROVO.SCADA.Shared.Plugins.DataPoints
{
	public class DataPointCorePlugins : PluginSet<DPCoreDescription>
	{
		public DataPointCorePlugins(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, IServerEnvironment serverEnvironment, string pluginsPath)
			: base(loggerFactory, serverEnvironment, pluginsPath)
		{
		}
	}
}
