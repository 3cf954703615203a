/*
 * Plugin set typed to data point core descriptions; it adds no members and hands the server
 * environment and plugins path to the PluginSet base constructor.
 */
using System.Collections.Concurrent;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.ReadWriteLocks;
using System.Security;
using RALROVO.SCADA.Shared.Utils;

namespace RALROVO.SCADA.Shared.Plugins.DataPoints
{
    public class DataPointCorePlugins : PluginSet<DPCoreDescription>
    {
        public DataPointCorePlugins(IServerEnvironment serverEnvironment, string pluginsPath)
            : base(serverEnvironment, pluginsPath)
        {
        }
    }
}
