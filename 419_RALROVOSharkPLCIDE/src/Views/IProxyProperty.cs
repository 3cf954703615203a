/*
 * A proxy property exposing its source property definition, plus a key for variable-instance
 * property grid rules.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views
{
	public interface IProxyProperty
	{
		PropertyDefinitionBase SourceProperty { get; }
	}

	public static class PropertyGridRulesProxyKeys
	{
		public const string VariableInstanceProperties = "VariableInstanceProperties";
	}
}
