/*
 * Declares two persisted properties on both controller and terminal items: a web definition
 * directory string and an HMI graphic device template.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{

	public static class ControllerPropertiesWebEditor
	{
		/// <summary>
		/// Both Definition attributes attach this property to controller items and to terminal
		/// items, and its default is null.
		/// </summary>
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition("controller")]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public static readonly PropertyDefinitionBase<string> DefinitionDirectory = PropertyDefinitions.DefineSimple<string>("Hmi.WebDefinitionDirectory", defaultValue: null, initializer: null, flags: PropertyFlags.PersistencyMask | PropertyFlags.OwnerScope);
		/// <summary>
		/// Uses DefineAggregable rather than DefineSimple because the value is a
		/// HmiGraphicTemplateExportInfo object, and it has the same PersistencyMask and OwnerScope
		/// flags.
		/// </summary>
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition("controller")]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition("terminal")]
		public static readonly PropertyDefinitionBase<HmiGraphicTemplateExportInfo> DeviceTemplate = PropertyDefinitions.DefineAggregable<HmiGraphicTemplateExportInfo>("Hmi.WebDeviceTemplate", defaultValue: null, initializer: null, flags: PropertyFlags.PersistencyMask | PropertyFlags.OwnerScope);
	}
}
