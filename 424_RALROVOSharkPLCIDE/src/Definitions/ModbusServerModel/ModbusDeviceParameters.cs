/*
 * Holds the per-device Modbus server settings, currently only the one-byte device address. The
 * address is defined with DefineAggregable rather than DefineSimple, and it is exposed through a
 * property that reads and writes the stored value for this instance.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel
{
    public class ModbusDeviceParameters : DeviceParameters
    {
        /// <summary>
        /// A byte limits the address to 0 through 255, and it defaults to 0.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusDeviceParameters))]
        public static readonly PropertyDefinitionBase<byte> DeviceAddressProperty =
            PropertyDefinitions.DefineAggregable<byte>(
                "ServerDevice.Modbus.DeviceAddress",
                0,
                flags: PropertyFlags.ProjectLocalMutable | PropertyFlags.ProjectPersistent | PropertyFlags.InternalEditor);

        public byte DeviceAddress
        {
            get { return DeviceAddressProperty.Get(this); }
            set { DeviceAddressProperty.Set(this, value); }
        }

        public override Protocol DefiningProtocol => ModbusServerProtocol.Key;
    }
}
