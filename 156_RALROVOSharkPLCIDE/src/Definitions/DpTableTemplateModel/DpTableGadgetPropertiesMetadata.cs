/*
 * Registers property-grid metadata for the data point table gadget's properties. Each static field
 * builds one MetadataDefinition from a property key followed by alternating metadata keys and
 * values. Every entry gets a display name run through GT._, the same ScadaPropertinorvaTiaPath
 * group and a PropertyGridOrder number, and a few also set EditableInPropertyGrid or
 * HideInPropertyGrid. No member of the class reads these fields; each carries the same pair of
 * attributes, ItemDefinition and Definition(typeof(PropertyDefinitionBase)).
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.ViewModel.PropertyEditor.Editors;
using RALROVO.ApplicationModel.Definitions.ViewModel.PropertyEditor.Editors.ComboBox;
using RALROVO.ApplicationModel.Definitions.ViewModel.PropertyEditor.Editors.DrillBarStates;
using RALROVO.ApplicationModel.Definitions.ViewModel.PropertyEditor.Editors.DropDown;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

/// <summary>
/// Orders run from 0 to 999 with gaps between groups, so a new entry can take an unused number to
/// land between existing rows without renumbering them. Some entries share a number, such as 30, 35
/// and 36, and nothing in this class decides how those ties are ordered.
/// </summary>
public static class DpTableGadgetPropertiesMetadata
{
	/// <summary>
	/// Order 0 makes the Id the lowest-numbered entry. Unlike most entries, it passes a fourth
	/// key/value pair that sets EditableInPropertyGrid to false.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_IdMetadata = MetadataDefinition.Create(DpTableGadgetProperties.IdProperty, MetadataProperties.DisplayName, GT._("Data Point Id"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 0, MetadataProperties.EditableInPropertyGrid, false);
	/// <summary>
	/// This is the only entry whose key comes from DpTableItemProperties rather than
	/// DpTableGadgetProperties, yet it uses the same group path, so it sits in the same section at
	/// order 10.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_DataPointTypeMetadata = MetadataDefinition.Create(DpTableItemProperties.DataPointTypeProperty, MetadataProperties.DisplayName, GT._("Data Point Type"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 10);
	/// <summary>
	/// Order 15 places this entry after the type (10) and before the variable link (20).
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_AnalogOutputTypeMetadata = MetadataDefinition.Create(DpTableGadgetProperties.AnalogOutputType, MetadataProperties.DisplayName, GT._("Analog Output Type"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 15);
	/// <summary>
	/// Sets HideInPropertyGrid to false explicitly rather than leaving that key out. The three link
	/// entries below repeat this pattern with orders 26, 27 and 28.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_VariableLinkMetadata = MetadataDefinition.Create(DpTableGadgetProperties.VariableLinkProperty, MetadataProperties.DisplayName, GT._("Variable"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 20, MetadataProperties.HideInPropertyGrid, false);
	/// <summary>
	/// Uses order 26, which leaves 21 to 25 free between the main variable link and this one.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_AcknowledgeVariableLinkMetadata = MetadataDefinition.Create(DpTableGadgetProperties.AcknowledgeVariableLinkProperty, MetadataProperties.DisplayName, GT._("Acknowledge Variable"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 26, MetadataProperties.HideInPropertyGrid, false);
	/// <summary>
	/// Sits at order 27, between the acknowledge link (26) and the alarm status link (28).
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_ResetVariableLinkMetadata = MetadataDefinition.Create(DpTableGadgetProperties.ResetVariableLinkProperty, MetadataProperties.DisplayName, GT._("Reset Variable"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 27, MetadataProperties.HideInPropertyGrid, false);
	/// <summary>
	/// The display text "AlarmStatus Variable" has no space, and it is also the key passed to GT._,
	/// so any translation must match it exactly.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_AlarmStatusVariableLinkMetadata = MetadataDefinition.Create(DpTableGadgetProperties.AlarmStatusVariableLinkProperty, MetadataProperties.DisplayName, GT._("AlarmStatus Variable"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 28, MetadataProperties.HideInPropertyGrid, false);
	/// <summary>
	/// Shares both the display name "State Mappings" and order 30 with the TpgStateMappings entry
	/// below, but the two are registered under separate property keys.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_StateMappingsMetadata = MetadataDefinition.Create(DpTableGadgetProperties.StateMappings, MetadataProperties.DisplayName, GT._("State Mappings"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 30);
	/// <summary>
	/// Attached to DpTableGadgetProperties.TpgStateMappings with the same label and order as the
	/// entry above.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_TpgStateMappingsMetadata = MetadataDefinition.Create(DpTableGadgetProperties.TpgStateMappings, MetadataProperties.DisplayName, GT._("State Mappings"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 30);
	/// <summary>
	/// Order 35 is also used by CheckLowLimit.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_CheckAlarmMinMetadata = MetadataDefinition.Create(DpTableGadgetProperties.CheckAlarmMin, MetadataProperties.DisplayName, GT._("Check Alarm Min"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 35);
	/// <summary>
	/// Order 36 is also used by CheckHighLimit.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_CheckAlarmMaxMetadata = MetadataDefinition.Create(DpTableGadgetProperties.CheckAlarmMax, MetadataProperties.DisplayName, GT._("Check Alarm Max"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 36);
	/// <summary>
	/// Shares order 35 with CheckAlarmMin.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_CheckLowLimitMetadata = MetadataDefinition.Create(DpTableGadgetProperties.CheckLowLimit, MetadataProperties.DisplayName, GT._("Check Low Limit"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 35);
	/// <summary>
	/// Attached to the CheckHighLimit key and shares order 36 with CheckAlarmMax.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_CheckHiLimitMetadata = MetadataDefinition.Create(DpTableGadgetProperties.CheckHighLimit, MetadataProperties.DisplayName, GT._("Check High Limit"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 36);
	/// <summary>
	/// Order 37 follows the 35 and 36 pairs.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_AlarmDelayMetadata = MetadataDefinition.Create(DpTableGadgetProperties.AlarmDelay, MetadataProperties.DisplayName, GT._("Alarm Delay"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 37);
	/// <summary>
	/// Order 38 closes the run of entries from 35 to 38.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_AlarmMemoryEnabledMetadata = MetadataDefinition.Create(DpTableGadgetProperties.AlarmMemoryEnabled, MetadataProperties.DisplayName, GT._("Alarm Memory Enabled"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 38);
	/// <summary>
	/// Orders 40 and 41 place Decrement directly before Increment.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_DecrementMetadata = MetadataDefinition.Create(DpTableGadgetProperties.Decrement, MetadataProperties.DisplayName, GT._("Decrement"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 40);
	/// <summary>
	/// Order 41, immediately after Decrement.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_IncrementMetadata = MetadataDefinition.Create(DpTableGadgetProperties.Increment, MetadataProperties.DisplayName, GT._("Increment"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 41);
	/// <summary>
	/// Order 45 sits between the increment/decrement pair and Unit at 50.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_AnalogButtonsMetadata = MetadataDefinition.Create(DpTableGadgetProperties.AnalogButtons, MetadataProperties.DisplayName, GT._("Analog Buttons"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 45);
	/// <summary>
	/// Unit and DecimalPlaces use orders 50 and 60, leaving wide gaps around them.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_UnitMetadata = MetadataDefinition.Create(DpTableGadgetProperties.Unit, MetadataProperties.DisplayName, GT._("Unit"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 50);
	/// <summary>
	/// Order 60, ahead of the Minimum, Maximum and Step run.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_DecimalPlacesMetadata = MetadataDefinition.Create(DpTableGadgetProperties.DecimalPlaces, MetadataProperties.DisplayName, GT._("Decimal Places"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 60);
	/// <summary>
	/// Minimum, Maximum and Step take the consecutive orders 65, 66 and 67.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_MinMetadata = MetadataDefinition.Create(DpTableGadgetProperties.Min, MetadataProperties.DisplayName, GT._("Minimum"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 65);
	/// <summary>
	/// Order 66, between Minimum and Step.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_MaxMetadata = MetadataDefinition.Create(DpTableGadgetProperties.Max, MetadataProperties.DisplayName, GT._("Maximum"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 66);
	/// <summary>
	/// Order 67 is the last of the consecutive run before the history profiles at 70.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_StepMetadata = MetadataDefinition.Create(DpTableGadgetProperties.Step, MetadataProperties.DisplayName, GT._("Step"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 67);
	/// <summary>
	/// The grid label "Assigned History Profiles" differs from the property key HistoryProfileIds.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_HistoryProfileIds = MetadataDefinition.Create(DpTableGadgetProperties.HistoryProfileIds, MetadataProperties.DisplayName, GT._("Assigned History Profiles"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 70);
	/// <summary>
	/// Registers DpTableGadgetProperties.GenerateUnsetMaskActionProperties at order 999, the
	/// highest number here, so it sorts after every other entry. Like the Id entry, it sets
	/// EditableInPropertyGrid to false.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof (PropertyDefinitionBase))]
	private static readonly MetadataDefinition m_GenerateSetMaskActionProperties = MetadataDefinition.Create(DpTableGadgetProperties.GenerateUnsetMaskActionProperties, MetadataProperties.DisplayName, GT._("Generate Unset Mask Action Properties"), MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath, MetadataProperties.PropertyGridOrder, 999, MetadataProperties.EditableInPropertyGrid, false);
}
