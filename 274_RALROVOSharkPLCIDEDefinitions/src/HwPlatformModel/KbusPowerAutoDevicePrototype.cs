/*
 * A device prototype that runs the base initialisation of a new device and then sets its bus
 * position parameter to 1, if the device's parameters define that property. Devices without
 * parameters, or whose parameter type lacks the property, keep what the base set.
 */
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.HwTools;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    public class KbusPowerAutoDevicePrototype : ControllerAutoDevicePrototype
    {
        private const string KbusDevicePositionPropertyName = "Device.Kbus.DevicePositionOnBus";
        private const ushort PowerKbusPosition = 1;
        public KbusPowerAutoDevicePrototype(string resultPrototypeId, string[] existingPrototypes, IControllerPlatform[] targetPlatforms)
            : base(resultPrototypeId, existingPrototypes, targetPlatforms)
        {
        }

        /// <summary>
        /// Returns the first registered property with exactly this name and value type T, or null
        /// when none matches.
        /// </summary>
        private static PropertyDefinitionBase<T> GetProperty<T>(string propertyName)
        {
            return
                DefinitionManager.Current
                    .Properties
                    .OfType<PropertyDefinitionBase<T>>()
                    .FirstOrDefault(pr => pr.Name.Equals(propertyName));
        }

        /// <summary>
        /// The base runs first so its defaults exist before the position is written over them.
        /// </summary>
        protected override void InitNewDevice(Item newDevice)
        {
            base.InitNewDevice(newDevice);

            var deviceParameters = DeviceProperties.DeviceParameters.Get(newDevice);
            if (deviceParameters == null)
                return; // Not defined

            var oblerioKbusPositionProperty = GetProperty<uint>(KbusDevicePositionPropertyName);
            if (oblerioKbusPositionProperty == null || !oblerioKbusPositionProperty.IsDefinedFor(deviceParameters))
                return; // Not defined

            // The ushort constant widens implicitly to the uint property type.
            oblerioKbusPositionProperty.Set(deviceParameters, PowerKbusPosition);
        }
    }
}
