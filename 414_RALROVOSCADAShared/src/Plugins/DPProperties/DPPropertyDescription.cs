/*
 * Declares the plugin description base for DPProperty modules, which must state whether they are
 * action properties, and the plugin set that loads those descriptions from a plugins path.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.Plugins.DPProperties
{
	public abstract class DPPropertyDescription : ModuleDescription<DPProperty>
	{
		public const string BasicPropertiesXmlNamespace= "http://dev.scadavendor.example/scada/basic-props";

		public DPPropertyDescription(string name)
			: base(name)
		{

		}

		/// <summary>
		/// Each concrete description must say whether its property is an action property.
		/// </summary>
		public abstract bool IsActionProperty { get; }
	}

	public class PropertyPlugins : PluginSet<DPPropertyDescription>
	{
		/// <summary>
		/// Passes its arguments to PluginSet and adds no behavior.
		/// </summary>
		public PropertyPlugins(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, IServerEnvironment serverEnvironment, string pluginsPath)
			: base(loggerFactory, serverEnvironment, pluginsPath)
		{
		}
	}
}
