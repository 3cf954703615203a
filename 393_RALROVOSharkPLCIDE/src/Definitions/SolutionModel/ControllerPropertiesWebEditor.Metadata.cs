/*
 * Attaches display metadata to the two web properties of ControllerPropertiesWebEditor, giving
 * each a translated display name and placing both in the "Web Parameters" group of the property
 * grid.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class ControllerPropertiesMetadataWebEditor
	{
		/// <summary>
		/// Each pair of arguments after the property sets one metadata key to its value, here a
		/// display name, a hint and a group path.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_WebMenuPath = MetadataDefinition.Create(ControllerPropertiesWebEditor.DefinitionDirectory, (object)MetadataProperties.DisplayName, (object)GT._("Definition Directory"), (object)MetadataProperties.Hint, (object)GT._(""), (object)MetadataProperties.PropertyGridGroupPath, (object)new RALROVO.ApplicationModel.Infrastructure.Document.PropertyPath { GT._("Web Parameters") });
		/// <summary>
		/// Uses the same Web Parameters group path as above, so both properties appear together in
		/// the grid.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_WebHmiTemplateMetadata = MetadataDefinition.Create(ControllerPropertiesWebEditor.DeviceTemplate, (object)MetadataProperties.DisplayName, (object)GT._("Device Template"), (object)MetadataProperties.Hint, (object)GT._(""), (object)MetadataProperties.PropertyGridGroupPath, (object)new RALROVO.ApplicationModel.Infrastructure.Document.PropertyPath { GT._("Web Parameters") });
	}
}
