/*
 * Declares static metadata definitions, marked with ItemDefinition and Definition attributes, that
 * describe how data point table items and their properties appear in the property grid. One entry
 * is keyed by the DpTableItem type and gives the general group, editability and icon. One is keyed
 * by the "dpt_data_point" item kind and gives it a group name. The rest are keyed by
 * DataPointItemProperties members and give each a translated display name, the shared SCADA group
 * path and a sort order. Display texts pass through GT._ once, when the type's static fields are
 * initialized.
 */
using System;
using System.Linq;
using RALROVO.Core.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.ViewModel.PropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    /// <summary>
    /// Has no methods; its only content is the attributed static fields below, each created once
    /// during type initialization.
    /// </summary>
    public static class DataPointItemPropertiesMetadata
    {
        /// <summary>
        /// Keyed by a Type object, DpTableItem, which matches the typeof(Type) named in its
        /// Definition attribute. It makes the item editable in the property grid, puts it under the
        /// translated "Item Properties" group and sets an image resource from the solution assembly
        /// as its first icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_SimpleItemMetadata = MetadataDefinition.Create(typeof(DpTableItem),
            MetadataProperties.PropertyGridGroupName, GT._("Item Properties"),
            MetadataProperties.EditableInPropertyGrid, true,
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/noIcon_16.png"
            );

        /// <summary>
        /// Keyed by the "dpt_data_point" item kind, the same kind DpTableTemplate.ReadFrom sorts
        /// ahead of all other items. It supplies only the translated group name for these items.
        /// </summary>
        [ItemDefinition, Definition(typeof(DpTableItem))]
        private static readonly MetadataDefinition m_VariableProbeMetadata = MetadataDefinition.Create("dpt_data_point",
            MetadataProperties.PropertyGridGroupName, GT._("Data Point Properties")
            );

        /// <summary>
        /// Order 1 is the lowest order in this class, so the variable link sorts first among these
        /// properties. It is also the only entry that sets HideInPropertyGrid, here explicitly
        /// false.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_VariableLinkMetadata = MetadataDefinition.Create(DataPointItemProperties.VariableLink,
            MetadataProperties.DisplayName, GT._("Variable"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.HideInPropertyGrid, false
            );

        /// <summary>
        /// Order 11 puts the data point type right after the variable and before the analog output
        /// type at 12.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DataPointTypeMetadata = MetadataDefinition.Create(DataPointItemProperties.DataPointType,
            MetadataProperties.DisplayName, GT._("Data Point Type"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 11
            );

        /// <summary>
        /// Order 20 places the state mappings between the type settings (11, 12) and the limit and
        /// alarm checks (25, 26).
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_StateMappingsMetadata = MetadataDefinition.Create(DataPointItemProperties.StateMappings,
            MetadataProperties.DisplayName, GT._("State Mappings"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 20
            );

        /// <summary>
        /// Order 25 is also used by CheckLowLimit and AnalogButtons, so these three carry equal
        /// sort keys and this class fixes no order among them.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CheckAlarmMinMetadata = MetadataDefinition.Create(DataPointItemProperties.CheckAlarmMin,
            MetadataProperties.DisplayName, GT._("Check Alarm Min"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 25
            );

        /// <summary>
        /// Paired with the minimum alarm check; order 26 is shared with the CheckHighLimit entry.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CheckAlarmMaxMetadata = MetadataDefinition.Create(DataPointItemProperties.CheckAlarmMax,
            MetadataProperties.DisplayName, GT._("Check Alarm Max"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 26
            );

        /// <summary>
        /// Order 12 places this directly after the data point type (11), even though the field is
        /// declared later.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_AnalogOutputTypeMetadata = MetadataDefinition.Create(DataPointItemProperties.AnalogOutputType,
            MetadataProperties.DisplayName, GT._("Analog Output Type"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 12
            );

        /// <summary>
        /// Uses the same order value, 25, as the minimum alarm check and the analog buttons entry.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CheckLowLimitMetadata = MetadataDefinition.Create(DataPointItemProperties.CheckLowLimit,
            MetadataProperties.DisplayName, GT._("Check Low Limit"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 25
            );

        /// <summary>
        /// Keyed by CheckHighLimit; it shares order 26 with the maximum alarm check.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CheckHiLimitMetadata = MetadataDefinition.Create(DataPointItemProperties.CheckHighLimit,
            MetadataProperties.DisplayName, GT._("Check Hight Limit"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 26
            );

        /// <summary>
        /// Decrement and increment take consecutive orders 30 and 31, so they stay adjacent after
        /// the limit checks.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DecrementMetadata = MetadataDefinition.Create(DataPointItemProperties.Decrement,
                MetadataProperties.DisplayName, GT._("Decrement"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 30
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IncrementMetadata = MetadataDefinition.Create(DataPointItemProperties.Increment,
                MetadataProperties.DisplayName, GT._("Increment"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 31
            );

        /// <summary>
        /// Analog buttons use order 25, the same sort key as the two minimum-side checks.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_AnalogButtonsMetadata = MetadataDefinition.Create(DataPointItemProperties.AnalogButtons,
            MetadataProperties.DisplayName, GT._("Analog Buttons"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 25
            );

        /// <summary>
        /// Unit and decimal places take orders 51 and 52, so they sort after every check and step
        /// entry.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_UnitMetadata = MetadataDefinition.Create(DataPointItemProperties.Unit,
                MetadataProperties.DisplayName, GT._("Unit"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 51
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DecimalPlacesMetadata = MetadataDefinition.Create(DataPointItemProperties.DecimalPlaces,
                MetadataProperties.DisplayName, GT._("Decimal Places"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 52
            );

        /// <summary>
        /// Minimum and maximum take orders 55 and 56, the highest values here, so they sort at the
        /// end of the group.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MinMetadata = MetadataDefinition.Create(DataPointItemProperties.Min,
                MetadataProperties.DisplayName, GT._("Minimum"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 55
            );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MaxMetadata = MetadataDefinition.Create(DataPointItemProperties.Max,
                MetadataProperties.DisplayName, GT._("Maximum"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 56
            );
    }
}
