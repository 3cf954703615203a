/*
 * Declares the settings a device carries when it sits on an I2C link. These are a 16-bit address,
 * a periodic-initialization mode, a non-register flag and an initialization delay. Each is a
 * static aggregable property definition with a string key and a default, and the Definition
 * attribute binds it to this class. DefiningProtocol ties the parameter set to the shared
 * I2CLinkProtocol.Key. The values themselves are read and written on items through these
 * definitions, so all instances share the definitions.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;


namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class DeviceI2CLinkParameters : DeviceParameters
    {
        [ItemDefinition]
        [Definition(typeof(DeviceI2CLinkParameters))]
        public static readonly PropertyDefinitionBase<UInt16> DeviceAddressProperty = PropertyDefinitions.DefineAggregable<UInt16>
        (
            "Device.I2CLink.DeviceAddress",
            0
        );
        [ItemDefinition]
        [Definition(typeof(DeviceI2CLinkParameters))]
        public static readonly PropertyDefinitionBase<DeviceInitializationType> PeriodicInitializationProperty = PropertyDefinitions.DefineAggregable<DeviceInitializationType>
        (
            "Device.I2CLink.PeriodicInitialization",
            DeviceInitializationType.StartupOnly
        );
        [ItemDefinition]
        [Definition(typeof(DeviceI2CLinkParameters))]
        public static readonly PropertyDefinitionBase<Boolean> NonRegisterDeviceProperty = PropertyDefinitions.DefineAggregable<Boolean>
        (
            "Device.I2CLink.NonRegisterDevice",
            false
        );
        [ItemDefinition]
        [Definition(typeof(DeviceI2CLinkParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan> InitializationDelayProperty = PropertyDefinitions.DefineAggregable<TimeSpan>
        (
            "Device.I2CLink.InitializationDelay",
            TimeSpan.FromSeconds(0)
        );

        public override Protocol DefiningProtocol
        {
            get { return m_DefiningProtocol; }
        }

        /// <summary>
        /// Holds the shared singleton rather than a new protocol, so every instance reports the
        /// very same Protocol object that other code compares against.
        /// </summary>
        private Protocol m_DefiningProtocol = I2CLinkProtocol.Key;
    }
}
