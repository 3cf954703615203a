/*
 * Attaches display names, hints, property grid ordering and group captions to the Modbus property
 * definitions and parameter types. Each field calls MetadataDefinition.Create, imported with using
 * static, passing a target followed by alternating metadata key and value arguments. The target is
 * either a property definition or a Type. The fields are private and nothing in this class reads
 * them. Each carries ItemDefinition and a Definition attribute whose type argument matches the
 * kind of target: PropertyDefinitionBase for properties, System.Type for types.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.ApplicationModel.Infrastructure.Document.MetadataDefinition;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    internal static class ModbusMetadata
    {
        /// <summary>
        /// Order values 0, 1 and 2 set the relative position of the three group properties:
        /// starting element, function and quantity.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition BaseRegisterMetadata = Create(ModbusGroupParameters.StartingRegisterProperty,
            MetadataProperties.DisplayName, GT._("Starting Element"),
            MetadataProperties.Hint, GT._("First Modbus register / coil in the group. Numbering starts with 1."),
            MetadataProperties.PropertyGridOrder, 0);

        /// <summary>
        /// Targets the enum type itself rather than a property, so its Definition attribute uses
        /// System.Type. The dictionary maps each listed enum value to its shown text, prefixed with
        /// the Modbus function number.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition ModbusFunctionEnumMetadata = Create(typeof(ModbusFunctionCodeEnum),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { ModbusFunctionCodeEnum.ReadCoils                 , GT._("F01 Read Coils")                 },
	            { ModbusFunctionCodeEnum.ReadDiscreteInputs        , GT._("F02 Read Discrete Inputs")       },
	            { ModbusFunctionCodeEnum.ReadHoldingRegisters      , GT._("F03 Read Holding Register")      },
	            { ModbusFunctionCodeEnum.ReadInputRegister         , GT._("F04 Read Input Register")        },
	            { ModbusFunctionCodeEnum.WriteMultipleCoils        , GT._("F15 Write Multiple Coils")       },
	            { ModbusFunctionCodeEnum.WriteMultipleRegisters    , GT._("F16 Write Multiple Registers")   },
	            { ModbusFunctionCodeEnum.WriteSingleCoil           , GT._("F05 Write Single Coil")          },
	            { ModbusFunctionCodeEnum.WriteSingleRegister       , GT._("F06 Write Single Register")      }
            });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ModbusFunctionMetadata = Create(ModbusGroupParameters.ModbusFunctionProperty,
            MetadataProperties.DisplayName, GT._("Function"),
            MetadataProperties.PropertyGridOrder, 1);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ReadQuantityMetadata = Create(ModbusGroupParameters.ElementQuantityProperty,
            MetadataProperties.DisplayName, GT._("Quantity of Elements"),
            MetadataProperties.PropertyGridOrder, 2);

        /// <summary>
        /// The data point properties use orders 20 to 24, a separate range from the group
        /// properties' 0 to 2.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition WriteOffsetGapMetadata = Create(ModbusDataPointParameters.WriteOffsetGapProperty,
            MetadataProperties.DisplayName, GT._("Write Offset Gap"),
            MetadataProperties.PropertyGridOrder, 20);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition OffsetMetadata = Create(ModbusDataPointParameters.DataOffsetProperty,
            MetadataProperties.DisplayName, GT._("Data Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 21);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition BitOffsetMetadata = Create(ModbusDataPointParameters.BitOffsetProperty,
            MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 22);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ByteCountMetadata = Create(ModbusDataPointParameters.ByteCountProperty,
            MetadataProperties.DisplayName, GT._("MultiByte Length (Parser)"),
            MetadataProperties.PropertyGridOrder, 23);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ModbusByteOrderMetadata = Create(ModbusDataPointParameters.ByteOrderProperty,
            MetadataProperties.DisplayName, GT._("MultiByte Order (Parser)"),
            MetadataProperties.PropertyGridOrder, 24);

        /// <summary>
        /// Besides a display name and order, this entry sets IsWritableWhenPrototyped to true for
        /// the device address. It is the only entry in this class that sets that key.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition AddressMetadata = Create(ModbusDeviceParameters.DeviceAddressProperty,
            MetadataProperties.DisplayName, GT._("Device Address"),
            MetadataProperties.PropertyGridOrder, 0, MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// The display text limits this setting to RTU, but nothing in this entry restricts it by
        /// transport.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ZeroAddressIsBroadcastMetadata = Create(ModbusProtocol.ZeroAddressIsBroadcastProperty,
            MetadataProperties.DisplayName, GT._("Zero address is broadcast (RTU only)"),
            MetadataProperties.PropertyGridOrder, 5);

        /// <summary>
        /// This entry and the three below target types rather than properties. Each gives one
        /// Modbus parameter type its property grid group caption.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition DeviceParametersMetadata = Create(typeof(ModbusDeviceParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Modbus Device Parameters"));

        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition DataPointParametersMetadata = Create(typeof(ModbusDataPointParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Modbus Data Point Parameters"));

        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition GroupParametersMetadata = Create(typeof(ModbusGroupParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Modbus Group Parameters"));

        /// <summary>
        /// Also lists a single SerialPortDeviceExtension as available for the protocol. That
        /// instance is created once, when this static class initializes its fields.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition ProtocolParametersMetadata = Create(typeof(ModbusProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("Modbus Protocol Parameters"),
            DeviceExtensionMetaProperties.AvailableExtension, new IDeviceExtension[] { new SerialPortDeviceExtension() });
    }
}
