/*
 * Declares metadata for temporary properties shown in one shared property-grid group, giving each
 * a display name, a sort position and the group path. Two entries build their label for each
 * property from the name of the element behind that property's item reference. The rest use fixed
 * translated labels, with keys taken from constants on PropertyGridRulesFenteVoProperties.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Metadata;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	/// <summary>
	/// Metadata for the "FenteVo Server" property-grid section; each field is picked up through its
	/// attributes, so nothing here is referenced directly.
	/// </summary>
	public static class PropertyGridRulesBacnetPropertiesMetadata
	{
		/// <summary>
		/// One path instance is shared by every entry, so all seven fields land in the same group,
		/// and changing this string moves them all together.
		/// </summary>
		private static readonly PropertyPath FenteVoPropertyPath = new PropertyPath { "FenteVo Server" };
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_IncludePlcInFenteVoServerTempMetadata = MetadataDefinition.Create("IncludePlcInFenteVoServer.Temporary",
			MetadataProperties.DisplayNameGenerator, new Func<object, string>(prop =>
			{
				// The lambda casts its argument to PropertyDefinitionBase and that object's
				// Metadata to ItemReference, so any other argument throws InvalidCastException.
				// For an element named Server1, the label becomes "Include in Server1". Order 0
				// places this entry ahead of the keyed entries, which start at 10.
				var itemReference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
				string serverName = itemReference.Element.GetName();
				// Only the prefix goes through GT._, so the server name is appended untranslated.
				return GT._("Include in ") + serverName;
			}),
			MetadataProperties.PropertyGridOrder, 0,
			MetadataProperties.PropertyGridGroupPath, FenteVoPropertyPath);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_FenteVoAssignedDeviceTempMetadata = MetadataDefinition.Create("FenteVoAssignedDevice.Temporary",
			MetadataProperties.DisplayNameGenerator, new Func<object, string>(prop =>
			{
				// This uses the same cast chain as the entry above, but unlike every other entry
				// it sets no PropertyGridOrder.
				var itemReference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
				string serverName = itemReference.Element.GetName();
				return GT._("Device for ") + serverName;
			}),
			MetadataProperties.PropertyGridGroupPath, FenteVoPropertyPath);


		/// <summary>
		/// The orders step by ten (10, 20, 30, 40, 50), which leaves room to insert entries between
		/// them.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_DataPointTypeTempMetadata = MetadataDefinition.Create(PropertyGridRulesFenteVoProperties.ComObjTypeTemp,
			MetadataProperties.DisplayName, GT._("Comm Obj Type"),
			MetadataProperties.PropertyGridOrder, 10,
			MetadataProperties.PropertyGridGroupPath, FenteVoPropertyPath);
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ComObjNumberTempMetadata = MetadataDefinition.Create(PropertyGridRulesFenteVoProperties.ComObjNumberTemp,
			MetadataProperties.DisplayName, GT._("Comm Obj Number"),
			MetadataProperties.PropertyGridOrder, 20,
			MetadataProperties.PropertyGridGroupPath, FenteVoPropertyPath);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_VarAccessTempMetadata = MetadataDefinition.Create(PropertyGridRulesFenteVoProperties.VarAccessTemp,
			MetadataProperties.DisplayName, GT._("Comm Obj Access"),
			MetadataProperties.PropertyGridOrder, 30,
			MetadataProperties.PropertyGridGroupPath, FenteVoPropertyPath);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_DecimalPlacesTempMetadata = MetadataDefinition.Create(PropertyGridRulesFenteVoProperties.DecimalPlacesTemp,
			MetadataProperties.DisplayName, GT._("Number of decimal places"),
			MetadataProperties.PropertyGridOrder, 40,
			MetadataProperties.PropertyGridGroupPath, FenteVoPropertyPath);
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_UserFriendlyNameTempMetadata = MetadataDefinition.Create(PropertyGridRulesFenteVoProperties.UserFriendlyNameTemp,
			MetadataProperties.DisplayName, GT._("User Friendly Name"),
			MetadataProperties.PropertyGridOrder, 50,
			MetadataProperties.PropertyGridGroupPath, FenteVoPropertyPath);
		
		/// <summary>
		/// Order 51 puts this entry directly after the User Friendly Name entry at 50, rather than
		/// at the next step of ten.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_BitsUserFriendlyNameTempMetadata = MetadataDefinition.Create(PropertyGridRulesFenteVoProperties.BitsUserFriendlyNameTemp,
			MetadataProperties.DisplayName, GT._("Bits User Friendly Name"),
			MetadataProperties.PropertyGridOrder, 51,
			MetadataProperties.PropertyGridGroupPath, FenteVoPropertyPath);

	}
}
