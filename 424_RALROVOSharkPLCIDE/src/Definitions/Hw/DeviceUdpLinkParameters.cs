/*
 * Holds a device's UDP link settings: remote address, remote port and local port, all saved with
 * the hardware description and shown in the properties view. The wrappers read and write through
 * the static definitions, the defining protocol is fixed to UdpLinkProtocol.Key, and equality
 * compares all three values.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class DeviceUdpLinkParameters : DeviceParameters, IEquatable<DeviceUdpLinkParameters>
    {

        public string DeviceIpAddress
        {
            get { return DeviceIpAddressProperty.Get(this); }
            set { DeviceIpAddressProperty.Set(this, value); }
        }

        [ItemDefinition]
        [Definition(typeof(DeviceUdpLinkParameters))]
        public static readonly PropertyDefinitionBase<string> DeviceIpAddressProperty =
            PropertyDefinitions.DefineAggregable(
                "Device.UdpLink.DeviceIpAddress", "127.0.0.1",
                PropertyFlags.ReadWrite |
                // Will be stored in .hw<r>
                PropertyFlags.Prototyped | PropertyFlags.Permanent |
                // Will be viewed in "Properties View"
                PropertyFlags.Visible);

        public uint DevicePort
        {
            get { return DevicePortProperty.Get(this); }
            set { DevicePortProperty.Set(this, value); }
        }

        [ItemDefinition]
        [Definition(typeof(DeviceUdpLinkParameters))]
        public static readonly PropertyDefinitionBase<uint> DevicePortProperty =
            PropertyDefinitions.DefineAggregable(
                "Device.UdpLink.DevicePort", 0u,
                PropertyFlags.ReadWrite |
                // Will be stored in .hw<r>
                PropertyFlags.Prototyped | PropertyFlags.Permanent |
                // Will be viewed in "Properties View"
                PropertyFlags.Visible);

        /// <summary>
        /// This has no wrapper property, so Equals and any other caller reach the local port
        /// through Get and Set on the definition.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(DeviceUdpLinkParameters))]
        public static readonly PropertyDefinitionBase<uint> DeviceLocalPortProperty =
            PropertyDefinitions.DefineAggregable(
                "Device.UdpLink.DeviceLocalPort", 0u,
                PropertyFlags.ReadWrite |
                // Will be stored in .hw<r>
                PropertyFlags.Prototyped | PropertyFlags.Permanent |
                // Will be viewed in "Properties View"
                PropertyFlags.Visible);

        public override Protocol DefiningProtocol => m_DefiningProtocol;
        private Protocol m_DefiningProtocol = UdpLinkProtocol.Key;

        /// <summary>
        /// Works like the TCP comparison with the local port added, read from both sides through
        /// the definition. Equals is called on this instance's address, so that address must be
        /// non-null.
        /// </summary>
        public bool Equals(DeviceUdpLinkParameters obj) =>
            obj != null
            && DeviceIpAddress.Equals(DeviceIpAddressProperty.Get(obj))
            && DevicePort == DevicePortProperty.Get(obj)
            && DeviceLocalPortProperty.Get(this) == DeviceLocalPortProperty.Get(obj);
    }
}
