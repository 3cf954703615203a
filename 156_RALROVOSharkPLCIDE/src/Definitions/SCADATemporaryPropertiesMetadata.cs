/*
 * Attaches display metadata to the SCADA temporary properties. Each static field pairs one
 * property definition with a translated display name, the shared SCADA property-grid group path,
 * and an order number that positions it inside that group. Arguments to MetadataDefinition.Create
 * alternate between a metadata key and its value. All fields carry ItemDefinition and Definition
 * attributes keyed by PropertyDefinitionBase, and no field refers to another.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class SCADATemporaryPropertiesMetadata
    {
        /// <summary>
        /// Order 10 is the lowest in the group, so the import flag comes before the other SCADA
        /// properties.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SCADAImportMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.SCADAImport,
                MetadataProperties.DisplayName, GT._("For SCADA Import"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 10
            );

        /// <summary>
        /// The internal data point type (order 11) sits just before the editable data point type
        /// (order 12).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DataPointType_InternalMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.DataPointType_Internal,
                MetadataProperties.DisplayName, GT._("Data Point Type (Internal)"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 11
            );



        /// <summary>
        /// Order 12 is also used by AnalogOutputType, so the order value alone does not decide
        /// which of these two comes first.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DataPointTypeMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.DataPointType_Temporary,
                MetadataProperties.DisplayName, GT._("Data Point Type"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 12
            );

        /// <summary>
        /// State mappings take order 20, after the data-point type entries and before the limit and
        /// alarm checks.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DigitalStateMappingsMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.StateMappings,
                MetadataProperties.DisplayName, GT._("State Mappings"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 20
            );

        /// <summary>
        /// Order 25 is shared with CheckLowLimit and AnalogButtons. The order value alone therefore
        /// does not fix where the alarm-minimum check falls among them.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CheckAlarmMinMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.CheckAlarmMin,
                 MetadataProperties.DisplayName, GT._("Check Alarm Min"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 25
            );

        /// <summary>
        /// Order 26 is shared with CheckHighLimit, so each max check sits directly after its
        /// 25-order partner only by value, not by a unique position.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CheckAlarmMaxMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.CheckAlarmMax,
                 MetadataProperties.DisplayName, GT._("Check Alarm Max"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 26
            );

        /// <summary>
        /// This entry shares order 12 with the data point type entry above, so both fall in the
        /// same slot of the group.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_AnalogOutputTypeMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.AnalogOutputType,
                 MetadataProperties.DisplayName, GT._("Analog Output Type"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 12
            );

        /// <summary>
        /// The low-limit check has the same order (25) as the alarm-minimum check and the analog
        /// buttons.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CheckLowLimitMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.CheckLowLimit,
                 MetadataProperties.DisplayName, GT._("Check Low Limit"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 25
            );

        /// <summary>
        /// The high-limit check pairs with the low-limit one at order 26, the same slot as the
        /// alarm-maximum check.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CheckHighLimitMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.CheckHighLimit,
                 MetadataProperties.DisplayName, GT._("Check High Limit"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 26
            );

        /// <summary>
        /// Decrement (30) and Increment (31) form their own block after the limit and alarm
        /// entries.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DecrementMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.Decrement,
                 MetadataProperties.DisplayName, GT._("Decrement"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 30
            );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IncrementMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.Increment,
                 MetadataProperties.DisplayName, GT._("Increment"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 31
            );

        /// <summary>
        /// Order 25 again: analog buttons land in the same slot as the low-limit and alarm-minimum
        /// checks.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_AnalogButtonsMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.AnalogButtons,
                 MetadataProperties.DisplayName, GT._("Analog Buttons"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 25
            );

        /// <summary>
        /// Order 50 is the highest here, so the friendly name comes after every other SCADA
        /// property in the group.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_UserFriendlyNameMetadata = MetadataDefinition.Create(
                SCADATemporaryProperties.UserFriendlyName,
                 MetadataProperties.DisplayName, GT._("User Friendly Name"),
                 MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                 MetadataProperties.PropertyGridOrder, 50
            );
    }
}
