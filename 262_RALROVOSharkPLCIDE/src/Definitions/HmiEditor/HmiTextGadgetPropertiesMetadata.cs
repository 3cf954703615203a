/*
 * Registers property-grid metadata for the properties of an HMI text gadget. Each private static
 * field pairs one HmiTextGadgetProperties member with settings built by MetadataDefinition.Create
 * from alternating key and value arguments. Most entries share the group path HmiPropertiesPath
 * and set a PropertyGridOrder value, several are hidden, and the four Tpg link entries carry only
 * a display name. Nothing in the class reads these fields, so they take effect only if something
 * discovers them through their ItemDefinition and Definition attributes. Static field initializers
 * run in textual order, so HmiPropertiesPath must stay above every entry that uses it, or those
 * entries would see null.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Order values here are not unique: 4, 5, 12 and 13 are each used by more than one entry, and
	/// 1, 3 and 14 are unused. Check the whole list before picking a slot for a new entry.
	/// </summary>
	public static class HmiTextGadgetPropertiesMetadata
	{
		/// <summary>
		/// Taken from HmiTextTemporaryPropertiesMetadata so both classes use the same group path.
		/// Reading it runs that class's static initialization first, so the value is set before any
		/// entry below is built.
		/// </summary>
		public static readonly PropertyPath HmiPropertiesPath = HmiTextTemporaryPropertiesMetadata.HmiPropertiesPath;

		#region HmiTextGadgetProperties

		#region Property LcdDisplayName

		/// <summary>
		/// Order 2 is the lowest value used in this class.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_LcdDisplayNameMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.DisplayNameLcd,
				MetadataProperties.DisplayName, GT._("Display name for LCD"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 2
			);

		#endregion

		#region Property Variable

		/// <summary>
		/// The Variable entry describes the Link property. It uses order 4, the same value as
		/// SystemDateTimeConnection.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_VariableMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.Link,
				MetadataProperties.DisplayName, GT._("Variable"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 4
			);

		#endregion


		#region Property SystemDateTimeConnection

		/// <summary>
		/// Shares order 4 with Variable, so this metadata does not fix which of the two comes
		/// first.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_SystemDateTimeConnectionMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.SystemDateTimeConnection,
				MetadataProperties.DisplayName, GT._("Connection"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 4
			);

		#endregion

		#region Property FormattingString

		/// <summary>
		/// Order 5 is also given to Template further down.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_FormattingStringMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.FormattingString,
				MetadataProperties.DisplayName, GT._("Formatting string"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 5
			);

		#endregion

		#region Property Unit

		/// <summary>
		/// Unit, Min, Max and Step take the consecutive orders 6 to 9.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_UnitMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.Unit,
				MetadataProperties.DisplayName, GT._("Unit"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 6
			);

		#endregion

		#region Property Min

		/// <summary>
		/// Min and Max only get a label and a position here; nothing in this metadata checks that
		/// Min is below Max.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_MinMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.Min,
				MetadataProperties.DisplayName, GT._("Min"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 7
			);

		#endregion

		#region Property Max

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_MaxMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.Max,
				MetadataProperties.DisplayName, GT._("Max"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 8
			);

		#endregion

		#region Property Step

		/// <summary>
		/// Order 9 puts Step just before the hidden ApplyMin and ApplyMax slots.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_StepMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.Step,
				MetadataProperties.DisplayName, GT._("Step"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 9
			);

		#endregion

		#region Property ApplyMin

		/// <summary>
		/// Keeps a display name, group and order 10 even though HideInPropertyGrid is true. Showing
		/// it in its slot after Step needs only that flag to change.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ApplyMinMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.ApplyMin,
				MetadataProperties.DisplayName, GT._("Apply Min"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 10,
				MetadataProperties.HideInPropertyGrid, true
			);

		#endregion

		#region Property ApplyMax

		/// <summary>
		/// Same pattern as ApplyMin, holding order 11 while hidden.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ApplyMaxMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.ApplyMax,
				MetadataProperties.DisplayName, GT._("Apply Max"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 11,
				MetadataProperties.HideInPropertyGrid, true
			);

		#endregion

		#region Property TrueText

		/// <summary>
		/// TrueText, StatesMapping and Pin all use order 12.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TrueTextMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.TrueText,
				MetadataProperties.DisplayName, GT._("True Text"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 12
			);

		#endregion

		#region Property FalseText

		/// <summary>
		/// FalseText shares order 13 with Timeout.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_FalseTextMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.FalseText,
				MetadataProperties.DisplayName, GT._("False Text"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 13
			);

		#endregion

		#region Property StatesMapping

		/// <summary>
		/// Order 12 is the same as TrueText and Pin, not the unused 14.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_StatesMappingMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.StatesMapping,
				MetadataProperties.DisplayName, GT._("States mapping"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 12
			);

		#endregion

		#region Property ActionAlarmAcknowledge

		/// <summary>
		/// The two action entries and the three variable entries that follow run from 15 to 19 in
		/// declaration order.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ActionAlarmAcknowledgeMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.ActionAlarmAcknowledge,
				MetadataProperties.DisplayName, GT._("Alarm Acknowledge Text"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 15
			);

		#endregion

		#region Property ActionAlarmMemoryReset

		/// <summary>
		/// The label reads Alarm Reset Text while the key is ActionAlarmMemoryReset.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ActionAlarmMemoryResetMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.ActionAlarmMemoryReset,
				MetadataProperties.DisplayName, GT._("Alarm Reset Text"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 16
			);

		#endregion

		#region Property AcknowledgeVariable

		/// <summary>
		/// Order 17 follows the two action texts.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AcknowledgeVariableMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.AcknowledgeVariable,
				MetadataProperties.DisplayName, GT._("Acknowledge Variable"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 17
			);

		#endregion

		#region Property ResetVariable

		/// <summary>
		/// Order 18 sits between AcknowledgeVariable and AlarmStatusVariable.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ResetVariableMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.ResetVariable,
				MetadataProperties.DisplayName, GT._("Reset Variable"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 18
			);

		#endregion
		#region Property AlarmPointStateVariable

		/// <summary>
		/// Only HideInPropertyGrid is set. No display name, group path or order is supplied.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AlarmPointStateVariableMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.AlarmPointStateVariable,
				MetadataProperties.HideInPropertyGrid, true
			);

		#endregion
		#region Property AlarmStatusVariable

		/// <summary>
		/// Order 19 is the last of the consecutive run that starts at 15.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AlarmStatusVariableMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.AlarmStatusVariable,
				MetadataProperties.DisplayName, GT._("AlarmStatus Variable"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 19
			);

		#endregion

		#region Property Pin

		/// <summary>
		/// Shares order 12 with TrueText and StatesMapping.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_PinMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.Pin,
				MetadataProperties.DisplayName, GT._("PIN"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 12
			);

		#endregion

		#region Property Timeout

		/// <summary>
		/// Shares order 13 with FalseText.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TimeoutMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.Timeout,
				MetadataProperties.DisplayName, GT._("Timeout"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 13
			);

		#endregion

		#region Property Template

		/// <summary>
		/// Keyed by HmiTextGadgetProperties.Template but labelled HMI Template. It shares order 5
		/// with FormattingString.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TemplateMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.Template,
				MetadataProperties.DisplayName, GT._("HMI Template"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 5
			);

		#endregion

		#region Property PropertyInheritanceInfo

		/// <summary>
		/// Hidden, with no label, group or order, like AlarmPointStateVariable.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_PropertyInheritanceInfoMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.PropertyInheritanceInfo,
				MetadataProperties.HideInPropertyGrid, true
			);

		#endregion

		#region Property Locked

		/// <summary>
		/// The field is named m_LockedMetadata but describes IsLocked. As with the other
		/// hidden-only entries, it sets nothing besides the hide flag.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_LockedMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.IsLocked,
				MetadataProperties.HideInPropertyGrid, true
			);

		#endregion

		#region Property AutomatedSpaces

		/// <summary>
		/// This is the only entry with a Hint, which supplies the explanatory text. Order 96 is far
		/// above every other value, leaving 20 to 95 unused.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AutomatedSpacesMetadata =
			MetadataDefinition.Create
			(
				HmiTextGadgetProperties.AutomatedSpaces,
				MetadataProperties.DisplayName, GT._("Automated Spaces"),
				MetadataProperties.Hint, GT._("Adds spaces between DisplayName and other text properties (FormattingString, Unit, States,..)"),
				MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
				MetadataProperties.PropertyGridOrder, 96
			);

		#endregion

		#region Property TpgExceptionsLinkProperty

		/// <summary>
		/// The four Tpg entries set only a display name, with no group path or order, so they are
		/// not placed under HmiPropertiesPath like the entries above.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TpgExceptionsLinkMetadata =
			MetadataDefinition.Create(
				HmiTextGadgetProperties.TpgExceptionsLinkProperty,
				MetadataProperties.DisplayName, GT._("Exceptions Variable")
				)
			;

		#endregion

		#region Property TpgValueLinkProperty

		/// <summary>
		/// Same display-name-only form as the exceptions entry.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TpgValueLinkMetadata =
			MetadataDefinition.Create(
				HmiTextGadgetProperties.TpgValueLinkProperty,
				MetadataProperties.DisplayName, GT._("Schedule Variable")
				)
			;

		#endregion

		#region Property TpgOutputLinkProperty

		/// <summary>
		/// Same display-name-only form as the other Tpg entries.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TpgOutputLinkMetadata =
			MetadataDefinition.Create(
				HmiTextGadgetProperties.TpgOutputLinkProperty,
				MetadataProperties.DisplayName, GT._("Output Variable")
				)
			;

		#endregion

		#region Property TpgDefaultValueLinkProperty

		/// <summary>
		/// The last Tpg entry, also without group or order.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TpgDefaultValueLinkMetadata =
			MetadataDefinition.Create(
				HmiTextGadgetProperties.TpgDefaultValueLinkProperty,
				MetadataProperties.DisplayName, GT._("DefaultValue Variable")
				)
			;

		#endregion

		#endregion
	}
}
