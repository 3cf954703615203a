/*
 * Defines a solution-wide table mapping item keys to build inclusion, and a computed
 * IncludeInBuild flag backed by it. The table lives on the "projectbuildconfiguration" item under
 * the solution's "deploy" child. IncludeInBuild finds that item for any item and reads or writes
 * the entry keyed by item name and id. Metadata hides the table from the property grid and gives
 * the flag a display name.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Linq;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using System.ComponentModel.Design;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class ProjectBuildConfigurationProperties
    {
		/// <summary>
		/// The third argument supplies a new empty table.
		/// </summary>
		[ItemDefinition, Definition("projectbuildconfiguration")]
		public readonly static PropertyDefinitionBase<PersistentHashtable<string, bool>> ProjectBuildConfiguration =
			PropertyDefinitions.DefineAggregable<PersistentHashtable<string, bool>>(nameof(ProjectBuildConfiguration) + "." + nameof(ProjectBuildConfiguration),
					default(PersistentHashtable<string, bool>),
					x => new PersistentHashtable<string, bool>());

		public readonly static PropertyDefinitionBase<bool> IncludeInBuild = new TemporaryPropertyDefinition<bool, Item>(
			"Project.IncludeInBuild",
			x =>
			{
				var pbc = GetProjectBuildConfiguration(x);
				if(pbc != null)
				{
					// Example: an item named "Main" with id 7 gets the key "Main_7".
					var itemName = x.GetName() + "_" + ItemProperties.IdProperty.Get(x);
					var value = ProjectBuildConfiguration.Get(pbc);
					if(value != null && value.ContainsKey(itemName))
						return value[itemName];
				}
				// Items default to being built when the configuration item, its table or the key
				// is missing.
				return true;
			},
			(x, value) =>
			{
				// The setter does nothing if the configuration item or its table is missing.
				var pbc = GetProjectBuildConfiguration(x);
				if(pbc != null)
				{
					var items = ProjectBuildConfiguration.Get(pbc);
					if(items != null)
					{
						var itemName = x.GetName() + "_" + ItemProperties.IdProperty.Get(x);
						// Setting true on a key that is present removes it; any other assignment
						// stores the value, so true on an absent key adds a true entry.
						if(value == true && items.ContainsKey(itemName))
							items.Remove(itemName);
						else
							items[itemName] = value;
					}
				}
			},
			null);

		/// <summary>
		/// Goes to the first "solution" ancestor, then its first "deploy" child, then that item's
		/// first "projectbuildconfiguration" child; it returns null if any step finds nothing.
		/// </summary>
		private static Item GetProjectBuildConfiguration(Item x)
		{
			var solution = x.Parents("solution").FirstOrDefault();
			if(solution != null)
			{
				var deployItem = solution.Children.WhereIsItem("deploy").FirstOrDefault() as Item;
				if(deployItem != null)
					return deployItem.Children.WhereIsItem("projectbuildconfiguration").FirstOrDefault() as Item;
			}
			return null;
		}
	}
	internal static class ProjectBuildConfigurationPropertiesMetadata
	{
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		private readonly static MetadataDefinition m_ProjectBuildConfigurationMetadata =
			MetadataDefinition.Create(ProjectBuildConfigurationProperties.ProjectBuildConfiguration,
				MetadataProperties.HideInPropertyGrid, true);
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		private readonly static MetadataDefinition m_IncludeInBuildMetadata =
			MetadataDefinition.Create(ProjectBuildConfigurationProperties.IncludeInBuild,
				MetadataProperties.DisplayName, GT._("Include in Build"),
				MetadataProperties.Hint, "");
	}
}
