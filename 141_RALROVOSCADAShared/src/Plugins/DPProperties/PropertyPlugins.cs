/*
 * Plugin set typed to property descriptions; it passes the environment and plugins path to the
 * PluginSet base.
 */
namespace RALROVO.SCADA.Shared.Plugins.DPProperties
{
    public class PropertyPlugins : PluginSet<DPPropertyDescription>
    {
        public PropertyPlugins(IServerEnvironment serverEnvironment, string pluginsPath)
            : base(serverEnvironment, pluginsPath)
        {
        }
    }
}
