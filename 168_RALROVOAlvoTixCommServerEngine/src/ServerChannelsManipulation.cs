/*
 * Keeps a table of server-channel plugins keyed by each plugin's TypeGuid. At construction it
 * loads every type implementing IServerChannel from the "*.dll" files in the given folder and
 * keeps one instance per type as a prototype. CreateNewInstance later returns a new object of that
 * type for each configured channel.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using RALROVO.AlvoTix.CommServer.Shared.ServerChannel;

namespace RALROVO.AlvoTix.CommServer.Engine
{
    public class ServerChannelsManipulation
    {
        private Hashtable mPlugins;
        
        public ServerChannelsManipulation(string pluginsPath)
        {
            mPlugins = new Hashtable();

            if (pluginsPath == null)
            {
                // A null path throws before anything is loaded.
                throw new ArgumentException();
            }

            PluginAssemblyInfo[] pluginInfos = Plugins.LoadTypesImplementingTypes(typeof(IServerChannel), pluginsPath, "*.dll");
            for (int i = 0; i < pluginInfos.Length; i++)
            {
                // Types that fail to construct are skipped silently.
                try
                {
                    IServerChannel plugin = Activator.CreateInstance(pluginInfos[i].ImplementingType) as IServerChannel;
                    if (plugin != null)
                    {
                        // A duplicate TypeGuid keeps only the plugin loaded last.
                        mPlugins[plugin.TypeGuid] = plugin;
                    }
                }
                catch
                {
                }
            }
        }

        public IServerChannel GetPlugin(Guid guid)
        {
            return mPlugins[guid] as IServerChannel;
        }

        internal IServerChannel CreateNewInstance(Guid channelGuid)
        {
            IServerChannel plugin = GetPlugin(channelGuid);
            if (plugin != null)
            {
                // A separate object per channel element, so settings applied to one channel do not
                // touch the stored prototype.
                plugin = Activator.CreateInstance(plugin.GetType()) as IServerChannel;
            }

            return plugin;
        }
    }
}
