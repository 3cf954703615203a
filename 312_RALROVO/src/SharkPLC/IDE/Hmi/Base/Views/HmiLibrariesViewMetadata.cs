/*
 * Registers metadata for the HMI libraries view type. It attaches an icon resource path, stored
 * under Icon0, and a weight of 10 to typeof(HmiLibrariesView) as an item definition keyed by Type.
 */
#region Usings

using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;

#endregion


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	internal static class HmiLibrariesViewMetadata
	{
		#region Static

		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_ExecutableProjectsViewMetadata =
			MetadataDefinition.Create(typeof(HmiLibrariesView),
				MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/hmilibraries_16_enabled.png",
				MetadataProperties.WeightProperty, 10
			);

		#endregion
	}
}
