/*
 * Writes a fixed Kbus bus position into each device that this auto prototype creates, once the
 * base class has initialised it. The position is set at construction. It is stored only when the
 * device has parameters and those parameters define the position property; otherwise the device
 * stays as the base left it.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    public class KbusAutoDevicePrototype : ControllerAutoDevicePrototype
    {
        private const string KbusDevicePositionPropertyName = "Device.Kbus.DevicePositionOnBus";
        private ushort m_Position;

        // constructors

        public KbusAutoDevicePrototype(string resultPrototypeId, ushort position, string[] existingPrototypes, IControllerPlatform[] targetPlatforms)
            : base(resultPrototypeId, existingPrototypes, targetPlatforms)
        {
            m_Position = position;
        }

        // private methods
        private static PropertyDefinitionBase<T> GetProperty<T>(string propertyName)
        {
            // Returns the first registered definition of type PropertyDefinitionBase<T> whose name
            // matches exactly, or null when none matches.
            return DefinitionManager.Current.Properties.OfType<PropertyDefinitionBase<T>>().FirstOrDefault(pr => pr.Name.Equals(propertyName));
        }

        // protected methods
        protected override void InitNewDevice(Item newDevice)
        {
            base.InitNewDevice(newDevice);
            DeviceParameters newDeviceParams = DeviceProperties.DeviceParameters.Get(newDevice);

            if (newDeviceParams == null)
            {
                return;
            }

            // The property holds UInt32, so the ushort position widens when it is passed to Set.
            var positionProperty = GetProperty<UInt32>(KbusDevicePositionPropertyName);

            if (positionProperty == null || !positionProperty.IsDefinedFor(newDeviceParams))
            {
                return;
            }
            
            positionProperty.Set(newDeviceParams, m_Position);
        }
    }
}
