/*
 * Declares the property grid metadata for the "BACnet server" group. Three entries (BACnet
 * visible, BACnet device and notification class) are keyed by temporary names. They work out their
 * label and grid order per item from the ItemReference stored in the property's Metadata, through
 * one shared order generator called with indexes 0, 1 and 2. The other five entries take fixed
 * translated labels and constant orders from 9000 to 9200. Every entry sets the same group path.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    using System;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Infrastructure.Document.Metadata;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    /// <summary>
    /// Registers the Bacnet property grid metadata providers.
    /// </summary>
    static class PropertyGridRulesBacnetPropertiesMetadata
    {
        #region Fields

        /// <summary>
        /// Matches the three computed entries below, which pass indexes 0, 1 and 2 to the
        /// generator.
        /// </summary>
        private const int ControllerGeneratedPropertyCount = 3;
        /// <summary>
        /// Start of the order range given to the generator; the constant orders 9000 to 9200 used
        /// further down lie below it, outside that range.
        /// </summary>
        private const int GeneratedIdStart = 10000;
        private const int GeneratedIdEnd = 20000;

        /// <summary>
        /// It is declared before the metadata fields, so it is already set when they are
        /// initialized; the lambdas capture it and call it each time a grid order is asked for.
        /// </summary>
        private static readonly PerControllerPropertyGridOrderGenerator m_OrderGenerator =
            new PerControllerPropertyGridOrderGenerator(ControllerGeneratedPropertyCount, GeneratedIdStart, GeneratedIdEnd);

        #endregion
				
        #region BacnetPropertyPath

        /// <summary>
        /// A one-segment group path shared by every entry in this class, so they all fall under the
        /// same "BACnet server" group.
        /// </summary>
        private static readonly PropertyPath BacnetPropertyPath = new PropertyPath { "BACnet server" };
				
        #endregion

        #region BacnetVisibleTemp

        // Metadata id definitions

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_BacnetVisibleTempMetadata =
            MetadataDefinition.Create("BacnetVisible.Temporary",
                // displayNameGenerator:
                MetadataProperties.DisplayNameGenerator, new Func<object, string>(prop =>
                {
                    // The casts assume the property derives from PropertyDefinitionBase and that
                    // its Metadata holds an ItemReference; any other object throws
                    // InvalidCastException here.
                    ItemReference itemReference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
                    string lName = itemReference.GetName();
                    // The format text is translated through GT._ first, and the item name then
                    // fills {0}; for an item named "Pump1", the untranslated result is "Pump1:
                    // BACnet visible".
                    return SH.Format(GT._("{0}: BACnet visible"), lName);
                }),

                // propertyOrder: 
                MetadataProperties.PropertyGridOrderGenerator, new Func<object, int>(prop =>
                {
                    ItemReference itemReference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
                    // Index 0 is the first of the three slots given by
                    // ControllerGeneratedPropertyCount; the device entry uses 1 and the
                    // notification class entry uses 2.
                    return m_OrderGenerator.GenerateGridOrder(0, itemReference);
                }),

                MetadataProperties.PropertyGridGroupPath, BacnetPropertyPath);

        #endregion
        #region BacnetAssignedDevice

        /// <summary>
        /// Follows the same pattern as the visible entry, with its own temporary key and label and
        /// with order index 1.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_BacnetAssignedDeviceTempMetadata =
            MetadataDefinition.Create("BacnetAssignedDevice.Temporary",
                // displayNameGenerator:
                MetadataProperties.DisplayNameGenerator, new Func<object, string>(prop =>
                {
                    ItemReference itemReference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
                    string lName = itemReference.GetName();
                    return SH.Format(GT._("{0}: BACnet device"), lName);
                }),

                // propertyOrder:
                MetadataProperties.PropertyGridOrderGenerator, new Func<object, int>(prop =>
                {
                    ItemReference itemReference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
                    return m_OrderGenerator.GenerateGridOrder(1, itemReference);
                }),

                MetadataProperties.PropertyGridGroupPath, BacnetPropertyPath);

        #endregion
        #region BacnetNotificationClass

        /// <summary>
        /// The third computed entry; index 2 is the last slot that the count of 3 allows.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_BacnetNotificationClassTempMetadata =
            MetadataDefinition.Create("BacnetNotificationClass.Temporary",
                // displayNameGenerator:
                MetadataProperties.DisplayNameGenerator, new Func<object, string>(prop =>
                {
                    ItemReference itemReference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
                    string lName = itemReference.GetName();
                    return SH.Format(GT._("{0}: Notification Class"), lName);
                }),

                // propertyOrder:
                MetadataProperties.PropertyGridOrderGenerator, new Func<object, int>(prop =>
                {
                    ItemReference itemReference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
                    return m_OrderGenerator.GenerateGridOrder(2, itemReference);
                }),

                MetadataProperties.PropertyGridGroupPath, BacnetPropertyPath);

        #endregion
        #region DataPointName

        /// <summary>
        /// From here on the entries are fixed: their keys come from
        /// PropertyGridRulesBacnetProperties, each label is translated once when the static field
        /// is initialized, and the order is a constant rather than a per-item generator call.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DataPointNameTempMetadata =
            MetadataDefinition.Create(PropertyGridRulesBacnetProperties.DataPointNameTemp,
                MetadataProperties.DisplayName,
                GT._("Data Point Name"),

                // propertyOrder:
                MetadataProperties.PropertyGridOrder,
                9000,

                MetadataProperties.PropertyGridGroupPath, BacnetPropertyPath);
        #endregion

        #region DataPointType

        /// <summary>
        /// Order 9100 lies between the 9000 of Data Point Name and the 9180 of Alarm Point.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DataPointTypeTempMetadata =
            MetadataDefinition.Create(PropertyGridRulesBacnetProperties.DataPointTypeTemp,
                MetadataProperties.DisplayName,
                GT._("Data Point Type"),

                // propertyOrder:
                MetadataProperties.PropertyGridOrder,
                9100,

                MetadataProperties.PropertyGridGroupPath, BacnetPropertyPath);

        #endregion

        #region StateMappings

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_StateMappingsTempMetadata =
            MetadataDefinition.Create(PropertyGridRulesBacnetProperties.StateMappingsTemp,
                MetadataProperties.DisplayName,
                GT._("State Mappings"),

                // propertyOrder:
                MetadataProperties.PropertyGridOrder,
                9200,

                MetadataProperties.PropertyGridGroupPath, BacnetPropertyPath);
        #endregion

        #region Polarity

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PolarityTempMetadata =
            MetadataDefinition.Create(PropertyGridRulesBacnetProperties.PolarityTemp,
                MetadataProperties.DisplayName,
                GT._("Polarity"),

                // propertyOrder:
                MetadataProperties.PropertyGridOrder,
                9200,

                MetadataProperties.PropertyGridGroupPath, BacnetPropertyPath);
        #endregion

        #region AlarmPoint

        /// <summary>
        /// It is declared after the two 9200 entries, but its order 9180 is lower than theirs.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_AlarmPointTempMetadata =
            MetadataDefinition.Create(PropertyGridRulesBacnetProperties.AlarmPointTemp,
                MetadataProperties.DisplayName,
                GT._("Alarm Point"),

                // propertyOrder:
                MetadataProperties.PropertyGridOrder,
                9180,

                MetadataProperties.PropertyGridGroupPath, BacnetPropertyPath);
        #endregion
    }
}
