/*
 * Supplies property-grid presentation for the storage settings. It gives a group caption for the
 * SdCardParameters type, translated labels for the three StorageForHistory values, and names and
 * order for the two SD card fields. The fields are private and not read inside the class. Each
 * Definition attribute states whether its target is a Type or a property definition.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	static class StoragePropertiesMetadata
	{
		[ItemDefinition]
		[Definition(typeof(Type))]
		readonly static MetadataDefinition sdcardMeta = MetadataDefinition.Create(typeof(SdCardParameters),
			MetadataProperties.PropertyGridGroupName, GT._("SD Card"));

		/// <summary>
		/// The keys are boxed StorageForHistory values, one translated label for each of the three
		/// listed members.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		readonly static MetadataDefinition m_SotrageForHistoryMeta = MetadataDefinition.Create(typeof(StorageForHistory),
			MetadataBaseProperties.LocalizationDictionary,
			new Dictionary<object, String>
			{
											{ StorageForHistory.Internal, GT._("Internal") },
											{ StorageForHistory.SdWithIntFallback, GT._("SD With Fallback To Internal") },
											{ StorageForHistory.SdOnly, GT._("SD Only") },
			});

		/// <summary>
		/// The nested SD card property is hidden from the grid, and its group is set to start
		/// collapsed. Its two inner fields are described by the entries below.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition sdCard2Meta = MetadataDefinition
			.Create(StorageParameters.SdCardProperty, MetadataProperties.HideInPropertyGrid, true,
			MetadataProperties.PropertyGridGroupInitiallyCollapsed, true);

		/// <summary>
		/// Use for History gets order 10 and History size gets 20, so the storage choice ranks
		/// before the size. With this MB label, the default of 16 from HistorySizeProperty reads as
		/// 16 MB.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition sdCardUseForHistoryMeta = MetadataDefinition
			.Create(SdCardParameters.UseForHistoryProperty, MetadataProperties.DisplayName, GT._("Use for History"), MetadataProperties.PropertyGridOrder, 10);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition sdCardHistorySizeMeta = MetadataDefinition
			.Create(SdCardParameters.HistorySizeProperty, MetadataProperties.DisplayName, GT._("History size [MB]"),
			MetadataProperties.PropertyGridOrder, 20);
	}
}
