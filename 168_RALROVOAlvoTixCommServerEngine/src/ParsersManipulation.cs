/*
 * Keeps a table of communication-parser plugins keyed by each plugin's TypeGuid. At construction
 * it loads every type implementing ICommunicationParser from the "*.dll" files in the given folder
 * and keeps one instance of each as a prototype. CreateNewInstance later returns a fresh object of
 * a prototype's type for each configured server.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using RALROVO.AlvoTix.CommServer.Shared.Parser;

namespace RALROVO.AlvoTix.CommServer.Engine
{
    public class ParsersManipulation
    {
        private Hashtable mPlugins;
        
        public ParsersManipulation(string pluginsPath)
        {
            mPlugins = new Hashtable();

            if (pluginsPath == null)
            {
                // A null path throws before any plugin is loaded.
                throw new ArgumentException();
            }

            PluginAssemblyInfo[] pluginInfos = Plugins.LoadTypesImplementingTypes(typeof(ICommunicationParser), pluginsPath, "*.dll");
            for (int i = 0; i < pluginInfos.Length; i++)
            {
                // A type whose construction throws is skipped without any log entry.
                try
                {
                    ICommunicationParser plugin = Activator.CreateInstance(pluginInfos[i].ImplementingType) as ICommunicationParser;
                    if (plugin != null)
                    {
                        // Two plugins reporting the same TypeGuid leave only the one loaded later.
                        mPlugins[plugin.TypeGuid] = plugin;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public ICommunicationParser GetPlugin(Guid guid)
        {
            return mPlugins[guid] as ICommunicationParser;
        }

        internal ICommunicationParser CreateNewInstance(Guid parserGuid)
        {
            ICommunicationParser parser = GetPlugin(parserGuid);
            if (parser != null)
            {
                // Built through the parameterless constructor, so each server gets its own object
                // rather than the stored prototype.
                parser = Activator.CreateInstance(parser.GetType()) as ICommunicationParser;
            }

            return parser;
        }
    }
}
