/*
 * Gives a property definition's metadata DisplayName, falling back to its ShortName when that
 * value is null.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.Core.Extensions
{
	public static class PropertyExtensions
	{
		public static string GetMetadataDisplayName(this PropertyDefinitionBase prop)
		{
            var displayName = MetadataDefinition.GetValue<string>(prop, MetadataProperties.DisplayName);
            if (displayName != null)
				return displayName;
			return prop.ShortName;
		}
	}
}
