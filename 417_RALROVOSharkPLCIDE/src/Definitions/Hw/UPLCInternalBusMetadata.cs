/*
 * Registers display metadata for the internal-bus types. It holds localized labels for the values
 * of both enums, display names and grid order for the two data-point properties, and property-grid
 * group titles for the device, data-point, group and protocol parameter classes. Every entry is a
 * private static field marked ItemDefinition, with Definition stating what kind of item it
 * describes, and no other code here references the fields. The labels come from _ when the class's
 * static fields are initialized, so the dictionaries keep the text translated at that point.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal static class UPLCInternalBusMetadata
    {
        /// <summary>
        /// Every UPLCInternalBusDataType value has an entry, so no data type is left without a
        /// label. Definition(typeof(Type)) marks this as metadata attached to a type.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition InternalBusDataTypeEnum_Meatadata = MetadataDefinition.Create(typeof(UPLCInternalBusDataType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
                {
                    {UPLCInternalBusDataType.AnalogIn, _("Analog Input") },
                    {UPLCInternalBusDataType.AnalogOut, _("Analog Output") },
                    {UPLCInternalBusDataType.Counter, _("Counter") },
                    {UPLCInternalBusDataType.DigitalIn, _("Digital Input") },
                    {UPLCInternalBusDataType.DigitalOut, _("Digital Output") },
                });

        /// <summary>
        /// Each label states the range behind its hardware type value; for example, Voltage10 is
        /// shown as 0..10 V.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition InternalBusHwTypeEnum_Meatadata = MetadataDefinition.Create(typeof(UPLCInternalBusHwType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
                {
                    {UPLCInternalBusHwType.Resistance1600, _("Resistance 0..1600 Ohm") },
                    {UPLCInternalBusHwType.Resistance5000, _("Resistance 0..5000 Ohm") },
                    {UPLCInternalBusHwType.Voltage10, _("Voltage 0..10 V") }
                });

        /// <summary>
        /// Order 20 here against 30 below places Data Type above Element Number in the property
        /// grid.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition DataTypeMetadata = MetadataDefinition.Create(UPLCInternalBusDataPointParameters.DataTypeProperty,
                MetadataProperties.DisplayName, _("Data Type"),
                MetadataProperties.PropertyGridOrder, 20);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ElementNumberMetadata = MetadataDefinition.Create(UPLCInternalBusDataPointParameters.ElementNumberProperty,
                MetadataProperties.DisplayName, _("Element Number"),
                MetadataProperties.PropertyGridOrder, 30);

        #region Metadata for PropertyGrid
        /// <summary>
        /// Group titles shown in the property grid for each of the four parameter classes.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition UPLCInternalBusDeviceParametersMetadata = MetadataDefinition.Create(typeof(UPLCInternalBusDeviceParameters),
                MetadataProperties.PropertyGridGroupName, _("uPLCInternalBus device parameters"));

        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition UPLCInternalBusDataPointMetadata = MetadataDefinition.Create(typeof(UPLCInternalBusDataPointParameters),
                MetadataProperties.PropertyGridGroupName, _("uPLCInternalBus datapoint parameters"));

        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition UPLCInternalBusGroupParametersMetadata = MetadataDefinition.Create(typeof(UPLCInternalBusGroupParameters),
                MetadataProperties.PropertyGridGroupName, _("uPLCInternalBus group parameters"));

        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition UPLCInternalBusProtocolMetadata = MetadataDefinition.Create(typeof(UPLCInternalBusProtocol),
                MetadataProperties.PropertyGridGroupName, _("uPLCInternalBus protocol parameters"));

        #endregion
    }
}
