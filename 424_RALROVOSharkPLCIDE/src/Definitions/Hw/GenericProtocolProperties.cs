/*
 * Defines three timing settings for the generic communication protocol, and in a second class
 * their property-grid labels and order. Each definition is saved with the hardware description and
 * visible in the grid. The metadata entries refer to these static fields and add a translated
 * name, orders 1 to 3, and, for two of them, IsWritableWhenPrototyped.
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class GenericProtocolProperties
    {
        #region Commissioning Telegram Properties
        /// <summary>
        /// The default is 70 ms. These definitions carry ItemDefinition but no Definition
        /// attribute, unlike the device link properties.
        /// </summary>
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> MaxTelegramDurationProperty =
            PropertyDefinitions.DefineAggregable(
                "CommProtocol.Generic.MaxTelegramDuration", TimeSpan.FromMilliseconds(70),
                // These will be stored in .hw
                PropertyFlags.Permanent | PropertyFlags.Prototyped | PropertyFlags.ReadWrite |
                // Property will show in PropertyGrid
                PropertyFlags.Visible);

        /// <summary>
        /// The default is 350 ms, five times the 70 ms default of the normal limit.
        /// </summary>
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> MaxTelegramDurationCommissioningProperty =
            PropertyDefinitions.DefineAggregable(
                "CommProtocol.Generic.MaxTelegramDurationCommissioning", TimeSpan.FromMilliseconds(350),
                // These will be stored in .hw
                PropertyFlags.Permanent | PropertyFlags.Prototyped | PropertyFlags.ReadWrite |
                // Property will show in PropertyGrid
                PropertyFlags.Visible);

        /// <summary>
        /// TimeSpan.FromMilliseconds(0) is equal to TimeSpan.Zero.
        /// </summary>
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> PauseBetweenTelegramsProperty =
            PropertyDefinitions.DefineAggregable(
                "CommProtocol.Generic.PauseBetweenTelegrams", TimeSpan.FromMilliseconds(0),
                // These will be stored in .hw
                PropertyFlags.Permanent | PropertyFlags.Prototyped | PropertyFlags.ReadWrite |
                // Property will show in PropertyGrid
                PropertyFlags.Visible);
        #endregion
    }

    public class GenericProtocolPropertiesMetadata
    {
        #region Metadata of GenericProtocolProperties
        /// <summary>
        /// IsWritableWhenPrototyped is set to true here and on the pause entry but not on the
        /// commissioning duration, which leaves that one without the flag.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MaxTlgDurationMetadata =
            MetadataDefinition.Create(
            GenericProtocolProperties.MaxTelegramDurationProperty,
                MetadataProperties.DisplayName, GT._("Max. Telegram Duration"),
                MetadataProperties.PropertyGridOrder, 1,
                MetadataProperties.IsWritableWhenPrototyped, true
                );

        /// <summary>
        /// Order 2 places this between the other two entries, which use 1 and 3.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition MaxTelegramDurationCommMetadata =
        MetadataDefinition.Create(
            GenericProtocolProperties.MaxTelegramDurationCommissioningProperty,
            MetadataProperties.DisplayName, GT._("Max. Telegram Duration (Commissioning)"),
            MetadataProperties.PropertyGridOrder, 2
            );

        /// <summary>
        /// Order 3 is the last of the three, and writing is allowed on prototyped items, as for the
        /// first entry.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PauseBetweenTelgsMetadata = MetadataDefinition.Create(
        GenericProtocolProperties.PauseBetweenTelegramsProperty,
            MetadataProperties.DisplayName, GT._("Pause Between Telegrams"),
        MetadataProperties.PropertyGridOrder, 3,
            MetadataProperties.IsWritableWhenPrototyped, true
        );
        #endregion

    }
}
