/*
 * Registers metadata for HmiProjectsView: the icon resource path that the view's InitIcon reads
 * back through Icon0, and a weight of 11, against 10 for the libraries view.
 */
#region Usings

using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;

#endregion


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	internal static class HmiProjectsViewMetadata
	{
		#region Static

		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_ExecutableProjectsViewMetadata =
			MetadataDefinition.Create(typeof(HmiProjectsView),
				MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/hmiprojects_16_enabled.png",
				MetadataProperties.WeightProperty, 11
			);

		#endregion
	}
}
