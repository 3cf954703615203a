/*
 * Registers property grid metadata for the Modbus server model. This covers localized names and
 * ordering for data point properties, a device address label, group captions for three parameter
 * types, and two per-item adjustments. Each field is private and carries ItemDefinition plus a
 * Definition attribute naming what it applies to.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using System;
using Gettext = RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel
{
    internal static class ModbusMetadata

    {
        /// <summary>
        /// Starting Element gets order 10 but is flagged HideInPropertyGrid, unlike the other data
        /// point properties here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition RegisterPropertyMetadata = MetadataDefinition.Create(
            ModbusDataPointParameters.RegisterProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Starting Element"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Orders 10, 20, 30 and 40 put starting element, simple transform, function and mapped
        /// variable in that sequence.
        /// </summary>
        [ItemDefinition]
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition SimpleTransformPropertyMetadata = MetadataDefinition.Create(
            ModbusDataPointParameters.SimpleTransformProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Simple Transform"),
            MetadataProperties.PropertyGridOrder, 20
        );

        /// <summary>
        /// The display name is just "Function", translated through the gettext _ call like the
        /// other labels.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ModbusFunctionPropertyMetadata = MetadataDefinition.Create(
            ModbusDataPointParameters.ModbusFunctionProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Function"),
            MetadataProperties.PropertyGridOrder, 30
        );

        /// <summary>
        /// Order 40 makes this the last of the data point properties listed here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition MappedVariablePropertyMetadata = MetadataDefinition.Create(
            ModbusDataPointParameters.MappedVariableProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Mapped Variable"),
            MetadataProperties.PropertyGridOrder, 40
        );

        /// <summary>
        /// Device address uses order 0, ahead of every order given here, and stays writable while
        /// the item is prototyped.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition AddressMetadata = MetadataDefinition.Create(
            ModbusDeviceParameters.DeviceAddressProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Device Address"),
            MetadataProperties.PropertyGridOrder, 0,
            MetadataProperties.IsWritableWhenPrototyped, true
        );

        /// <summary>
        /// This and the next two entries attach to types rather than properties through
        /// Definition(typeof(Type)), giving each parameter class its group caption.
        /// </summary>
        [ItemDefinition]
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(Type))]
        private static readonly MetadataDefinition propertymetadata2 = MetadataDefinition.Create(
            typeof(ModbusDeviceParameters),
            MetadataProperties.PropertyGridGroupName, Gettext.GT._("Modbus Device Parameters")
        );

        [ItemDefinition]
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(Type))]
        private static readonly MetadataDefinition propertymetadata1 = MetadataDefinition.Create(
            typeof(ModbusDataPointParameters),
            MetadataProperties.PropertyGridGroupName, Gettext.GT._("Modbus Data Point Parameters")
        );

        /// <summary>
        /// Gives ModbusServerProtocol its own group caption, separate from the device and data
        /// point groups.
        /// </summary>
        [ItemDefinition]
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(Type))]
        private static readonly MetadataDefinition propertymetadata4 = MetadataDefinition.Create(
            typeof(ModbusServerProtocol),
            MetadataProperties.PropertyGridGroupName, Gettext.GT._("Modbus Protocol Parameters")
        );

        /// <summary>
        /// Overrides SupportsEditProperty to true for the definition key hw.server.device.
        /// </summary>
        [ItemDefinition]
        [Definition("hw.server.device")]
        private static readonly SimplePropertyDefinition<bool> m_SupportsEditProperty2
             = PropertyDefinitions.Override(ItemProperties.SupportsEditProperty, true);


        /// <summary>
        /// Hides the Name property for hw.server.datapoint items. The lambda ignores the target and
        /// matches the property by Equals against ItemProperties.NameProperty.
        /// </summary>
        [ItemDefinition]
        [Definition("hw.server.datapoint")]
        private static SimplePropertyGridPart m_HideEntries = SimplePropertyGridPart.CreateHide(
            (target, property) => property.Equals(ItemProperties.NameProperty));
    }
}
