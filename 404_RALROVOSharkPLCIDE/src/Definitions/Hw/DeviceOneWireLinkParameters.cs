/*
 * Declares the settings a device carries on a OneWire link: a 64-bit device address plus separate
 * family-code and CRC bytes. Each is an aggregable property defaulting to 0 and bound to this
 * class by the Definition attribute. DefiningProtocol returns the shared OneWireLinkProtocol.Key
 * singleton.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class DeviceOneWireLinkParameters : DeviceParameters
    {
        [ItemDefinition]
        [Definition(typeof(DeviceOneWireLinkParameters))]
        public static readonly PropertyDefinitionBase<UInt64> DeviceAddressProperty = PropertyDefinitions.DefineAggregable<UInt64>
        (
            "Device.OneWireLink.DeviceAddress",
            0
        );

        [ItemDefinition]
        [Definition(typeof(DeviceOneWireLinkParameters))]
        public static readonly PropertyDefinitionBase<Byte> FamilyCodeProperty = PropertyDefinitions.DefineAggregable<Byte>
        (
            "Device.OneWireLink.FamilyCode",
            0
        );

        [ItemDefinition]
        [Definition(typeof(DeviceOneWireLinkParameters))]
        public static readonly PropertyDefinitionBase<Byte> CrcCodeProperty = PropertyDefinitions.DefineAggregable<Byte>
        (
            "Device.OneWireLink.CrcCode",
            0
        );

        public override Protocol DefiningProtocol
        {
            get { return m_DefiningProtocol; }
        }

        /// <summary>
        /// Points at the shared singleton so equality checks against OneWireLinkProtocol.Key
        /// succeed.
        /// </summary>
        private Protocol m_DefiningProtocol = OneWireLinkProtocol.Key;
    }
}
