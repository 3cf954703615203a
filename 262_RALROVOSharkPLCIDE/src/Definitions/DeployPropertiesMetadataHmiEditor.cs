/*
 * Attaches property-grid metadata to the HMI deploy parameters. The container property and its
 * type are hidden and given order 10. The two LCD length limits get translated names, hints and a
 * grid order. The entries are static fields marked with composition attributes, so registration
 * comes from those attributes rather than from any code that reads the fields.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using GT = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal static class DeployPropertiesMetadataHmiEditor
	{
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_HmiParameters = MetadataDefinition.Create
		(
			DeployPropertiesHmiEditor.HmiParams,
			MetadataProperties.HideInPropertyGrid, true,
			MetadataProperties.PropertyGridOrder, 10
		);

		/// <summary>
		/// Keyed by the CLR type rather than a property, so the group heading "HMI Parameters"
		/// applies to the parameter type itself.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_HmiParametersTypeMetadata = MetadataDefinition.Create
		(
			typeof(HmiDeployParameters),
			MetadataProperties.PropertyGridGroupName, GT._("HMI Parameters"),
			MetadataProperties.HideInPropertyGrid, true,
			MetadataProperties.PropertyGridOrder, 10
		);

		/// <summary>
		/// Hidden like its container, but writable when the item is prototyped; order 10 places it
		/// before the error length.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_LcdWarningLengthMetadata = MetadataDefinition.Create
		(
			HmiDeployParameters.LcdWarningLength,
			MetadataProperties.HideInPropertyGrid, true,
			MetadataProperties.IsWritableWhenPrototyped, true,
			MetadataProperties.DisplayName, GT._("Warning Length (LCD)"),
			MetadataProperties.Hint, GT._("Maximal amount of characters before warning is shown (For LCDs)"),
			MetadataProperties.PropertyGridOrder, 10
		);

		/// <summary>
		/// Order 11 keeps it directly after the warning length.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_LcdErrorLengthMetadata = MetadataDefinition.Create
		(
			HmiDeployParameters.LcdErrorLength,
			MetadataProperties.HideInPropertyGrid, true,
			MetadataProperties.IsWritableWhenPrototyped, true,
			MetadataProperties.DisplayName, GT._("Error Length (LCD)"),
			MetadataProperties.Hint, GT._("Maximal amount of characters before error is shown (For LCDs)"),
			MetadataProperties.PropertyGridOrder, 11
		);
	}

}
