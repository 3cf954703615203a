/*
 * Declares the metadata that a property grid uses for SCADA import properties. Each private static
 * field builds one MetadataDefinition for a ScadaTemporaryProperties member, giving it a
 * translated label, the shared group path PropertyGridGroupPaths.ScadaPropertinorvaTiaPath and an
 * order number. Nothing inside the class reads these fields, so their values reach the rest of the
 * program through whatever inspects their ItemDefinitionAttribute and DefinitionAttribute marks.
 * The entries differ only in the property they key on, their label, their order value and, in one
 * case, a hint.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// The class has no methods. Adding an entry means adding another attributed field of the same
    /// shape: a property key, then key and value pairs.
    /// </summary>
    public static class ScadaTemporaryPropertiesMetadata
    {

        /// <summary>
        /// The arguments after the property come in key, value pairs, with each MetadataProperties
        /// key followed by its value, so dropping or swapping one element shifts every later pair.
        /// Order 10 is the smallest number used in this class.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_SCADAImportMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.SCADAImport,
            MetadataProperties.DisplayName, GT._("For SCADA Import"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// The internal data point type gets order 11, between the import flag at 10 and the data
        /// point type at 12.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DataPointType_InternalMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.DataPointType_Internal,
            MetadataProperties.DisplayName, GT._("Data Point Type (Internal)"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 11);

        /// <summary>
        /// This entry is keyed on DataPointType_Temporary, though its label reads just Data Point
        /// Type. Order 12 is also used by AnalogOutputType further down.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DataPointTypeMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.DataPointType_Temporary,
            MetadataProperties.DisplayName, GT._("Data Point Type"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 12);

        /// <summary>
        /// This entry and the next share the label State Mappings and order 20, but they are keyed
        /// on different properties, StateMappings and TpgStateMappings, so they are separate
        /// definitions.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DigitalStateMappingsMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.StateMappings,
            MetadataProperties.DisplayName, GT._("State Mappings"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 20);

        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_TpgStateMappingsMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.TpgStateMappings,
            MetadataProperties.DisplayName, GT._("State Mappings"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// Order 25 is used three times in this class: here, by CheckLowLimit and by AnalogButtons.
        /// Likewise, 26 is shared by CheckAlarmMax and CheckHighLimit.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CheckAlarmMinMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.CheckAlarmMin,
            MetadataProperties.DisplayName, GT._("Check Alarm Min"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 25);

        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CheckAlarmMaxMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.CheckAlarmMax,
            MetadataProperties.DisplayName, GT._("Check Alarm Max"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 26);

        /// <summary>
        /// Alarm delay and alarm memory follow the min and max checks, at orders 27 and 28.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_AlarmDelayMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.AlarmDelay,
            MetadataProperties.DisplayName, GT._("Alarm Delay"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 27);

        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_AlarmMemoryEnabledMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.AlarmMemoryEnabled,
            MetadataProperties.DisplayName, GT._("Alarm Memory Enabled"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 28);

        /// <summary>
        /// This entry uses the same order, 12, as the data point type entry.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_AnalogOutputTypeMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.AnalogOutputType,
            MetadataProperties.DisplayName, GT._("Analog Output Type"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 12);

        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CheckLowLimitMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.CheckLowLimit,
            MetadataProperties.DisplayName, GT._("Check Low Limit"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 25);

        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CheckHighLimitMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.CheckHighLimit,
            MetadataProperties.DisplayName, GT._("Check High Limit"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 26);

        /// <summary>
        /// Decrement and Increment take the consecutive orders 30 and 31, after the limit checks at
        /// 25 and 26.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DecrementMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.Decrement,
            MetadataProperties.DisplayName, GT._("Decrement"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 30);

        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_IncrementMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.Increment,
            MetadataProperties.DisplayName, GT._("Increment"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 31);

        /// <summary>
        /// Analog buttons also use order 25.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_AnalogButtonsMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.AnalogButtons,
            MetadataProperties.DisplayName, GT._("Analog Buttons"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 25);

        /// <summary>
        /// This is the only entry with a Hint. In the C# literal each \n becomes a line break and
        /// each \\ becomes a single backslash, so the hint shows a description line, then
        /// Examples:, then DataPoint_A, \DataPoint_A and \Group_A\DataPoint_A, which are a bare
        /// name and two backslash-separated paths. Order 50 is the largest number here.
        /// </summary>
        [ItemDefinitionAttribute]
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_UserFriendlyNameMetadata = MetadataDefinition.Create(
            ScadaTemporaryProperties.UserFriendlyName,
            MetadataProperties.DisplayName, GT._("User Friendly Name"),
            MetadataProperties.Hint, GT._("Data Point Name or Group Path and Data Point Name.\nExamples:\nDataPoint_A\n\\DataPoint_A\n\\Group_A\\DataPoint_A"),
            MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.ScadaPropertinorvaTiaPath,
            MetadataProperties.PropertyGridOrder, 50);

    }
}
