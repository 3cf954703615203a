/*
 * Holds a device's TCP link settings: address, port, an SSL switch and a certificate-validation
 * switch. Each wrapper property reads and writes through its static definition, so the value lives
 * in the item's property store and not in a field. All four definitions carry the same flags, so
 * they are saved with the hardware description and shown in the properties view. The defining
 * protocol is fixed to TcpLinkProtocol.Key, and equality looks only at address and port.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class DeviceTcpLinkParameters : DeviceParameters, IEquatable<DeviceTcpLinkParameters>
    {

        public string DeviceIpAddress
        {
            get { return DeviceIpAddressProperty.Get(this); }
            set { DeviceIpAddressProperty.Set(this, value); }
        }

        [ItemDefinition]
        [Definition(typeof(DeviceTcpLinkParameters))]
        public static readonly PropertyDefinitionBase<string> DeviceIpAddressProperty =
            PropertyDefinitions.DefineAggregable(
                "Device.TcpLink.DeviceIpAddress", "0.0.0.0",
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

        /// <summary>
        /// The default is 0u, and the unsigned type rules out negative port values.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(DeviceTcpLinkParameters))]
        public static readonly PropertyDefinitionBase<uint> DevicePortProperty =
            PropertyDefinitions.DefineAggregable(
                "Device.TcpLink.DevicePort", 0u,
                PropertyFlags.ReadWrite |
                // Will be stored in .hw<r>
                PropertyFlags.Prototyped | PropertyFlags.Permanent |
                // Will be viewed in "Properties View"
                PropertyFlags.Visible);

        public bool UseSsl
        {
            get{ return UseSslProperty.Get(this); }
            set{ UseSslProperty.Set(this, value); }
        }

        [ItemDefinition]
        [Definition(typeof(DeviceTcpLinkParameters))]
        public static readonly PropertyDefinitionBase<bool> UseSslProperty =
            PropertyDefinitions.DefineAggregable(
                "Device.TcpLink.UseSsl", false,
                PropertyFlags.ReadWrite |
                // Will be stored in .hw<r>
                PropertyFlags.Prototyped | PropertyFlags.Permanent |
                // Will be viewed in "Properties View"
                PropertyFlags.Visible);

        /// <summary>
        /// Unlike the other three definitions, this one has no wrapper property, so callers use
        /// ValidateCertificateProperty.Get and Set directly.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(DeviceTcpLinkParameters))]
        public static readonly PropertyDefinitionBase<bool> ValidateCertificateProperty =
            PropertyDefinitions.DefineAggregable(
                "Device.TcpLink.ValidateCertificate", false,
                PropertyFlags.ReadWrite |
                // Will be stored in .hw<r>
                PropertyFlags.Prototyped | PropertyFlags.Permanent |
                // Will be viewed in "Properties View"
                PropertyFlags.Visible);
        public override Protocol DefiningProtocol => m_DefiningProtocol;
        private Protocol m_DefiningProtocol = TcpLinkProtocol.Key;

        /// <summary>
        /// Reads obj's values through the definitions, which gives the same result as its wrappers.
        /// Equals is called on this instance's address, so that address must not be null. UseSsl
        /// and certificate validation take no part, so two links that differ only in those count as
        /// equal.
        /// </summary>
        public bool Equals(DeviceTcpLinkParameters obj) =>
            obj != null
            && DeviceIpAddress.Equals(DeviceIpAddressProperty.Get(obj))
            && DevicePort == DevicePortProperty.Get(obj);
    }
}
