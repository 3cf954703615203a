/*
 * Declares three simple property definitions for the HMI editor and, in a second class, metadata
 * that hides each of them from the property grid. TextGadget is attached to HmiTextMenuEntry,
 * while DefaultTextGadget and DefaultHmiTextTemplate are attached to FbdNode and to four library
 * metadata categories. The metadata class reads the property fields, so touching it first runs the
 * static initialization of HmiTextProperties.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	public static class HmiTextProperties 
	{
		/// <summary>
		/// DefineSimple receives an identifier string, the type's default value as the starting
		/// value, and null as the third argument. The other two definitions follow the same
		/// pattern.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(HmiTextMenuEntry))]
		public static readonly PropertyDefinitionBase<IHmiTextGadget> TextGadget = PropertyDefinitions.DefineSimple<IHmiTextGadget>(
			"HmiEditor.TextGadget", default(IHmiTextGadget), null);

		/// <summary>
		/// Holds a string, unlike TextGadget, which holds an IHmiTextGadget. The same five
		/// Definition attributes also apply to DefaultHmiTextTemplate.
		/// </summary>
		[ItemDefinition]
		[Definition(new[] { "library.metadata.vmodel" })]
		[Definition(new[] { "library.metadata.call" })]
		[Definition(new[] { "library.metadata.parameter" })]
		[Definition(new[] { "library.metadata.common" })]
		[Definition(typeof(FbdNode))]
		public static readonly PropertyDefinitionBase<string> DefaultTextGadget =
			PropertyDefinitions.DefineSimple<string>(
				"HmiEditor.DefaultTextGadget", default(string), null);

		[ItemDefinition]
		[Definition(new[] { "library.metadata.vmodel" })]
		[Definition(new[] { "library.metadata.call" })]
		[Definition(new[] { "library.metadata.parameter" })]
		[Definition(new[] { "library.metadata.common" })]
		[Definition(typeof(FbdNode))]
		public static readonly PropertyDefinitionBase<TemplateLink> DefaultHmiTextTemplate = PropertyDefinitions.DefineSimple<TemplateLink>(
			"HmiEditor.DefaultHmiTextTemplate", default(TemplateLink), null);
	}

	public static class HmiTextPropertiesMetadata
	{
		/// <summary>
		/// All three entries here use MetadataBaseProperties.HideInPropertyGrid rather than
		/// MetadataProperties, and set nothing else.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		public static readonly MetadataDefinition m_DefaultTextGadgetMetadata =
			MetadataDefinition.Create
			(
				HmiTextProperties.DefaultTextGadget,
				MetadataBaseProperties.HideInPropertyGrid, true
			);

		/// <summary>
		/// The field is named m_AssignedGadgetMetadata but describes TextGadget.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		public static readonly MetadataDefinition m_AssignedGadgetMetadata =
			MetadataDefinition.Create
			(
				HmiTextProperties.TextGadget,
				MetadataBaseProperties.HideInPropertyGrid, true
			);

		/// <summary>
		/// Hides the template link default from the property grid in the same way.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		public static readonly MetadataDefinition m_DefaultHmiTextTemplateMetadata =
			MetadataDefinition.Create
			(
				HmiTextProperties.DefaultHmiTextTemplate,
				MetadataBaseProperties.HideInPropertyGrid, true
			);
	}
}
