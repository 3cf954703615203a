/*
 * Holds the Modbus-specific per-device setting, the one-byte device address, stored through a
 * property definition rather than a backing field and tied to the Modbus protocol through
 * DefiningProtocol.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    using RALROVO.ApplicationModel.Definitions;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    public class ModbusDeviceParameters : DeviceParameters
    {
        /// <summary>
        /// Defined as aggregable with default 0. The byte type keeps the address within 0 to 255.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(ModbusDeviceParameters))]
        public static readonly PropertyDefinitionBase<byte> DeviceAddressProperty =
            PropertyDefinitions.DefineAggregable("Device.Modbus.DeviceAddress", 
                                                 default(byte),
                                                 null,
                                                 PropertyFlags.CanSaveToJson | PropertyFlags.NeedsRebuild | PropertyFlags.Exportable);

        public byte DeviceAddress
        {
            get
            {
                return DeviceAddressProperty.Get(this);
            }
            set
            {
                DeviceAddressProperty.Set(this, value);
            }
        }

        public override Protocol DefiningProtocol => ModbusProtocol.Key;
    }
}
