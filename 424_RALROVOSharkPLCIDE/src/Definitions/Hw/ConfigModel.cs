using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;
using System.Text.RegularExpressions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Class implements methods for TCP link channel identifier generation.
    /// </summary>
    class TcpChannelIdGenerator : IHwChannelIdGenerator
    {
        /// <summary>Method checks a specified to apply it or not.</summary> 
        /// <param name="channel">Channel item.</param> 
        /// <returns><c>true</c> if ok, otherwise <c>false</c>.</returns> 
        public override bool Match(Item channel)
        {
            if (channel != null)
            {
                // A channel with no link protocol does not match.
                var prot = ChannelProperties.LinkProtocol.Get(channel);
                // The protocol is compared by Name, not by instance, so any protocol named "Tcp"
                // is handled here.
                if (prot != null)
                    return prot.Name == TcpLinkProtocol.Key.Name;
            }
            return false;
        }

        /// <summary>Create channel identity for specified channel.</summary> 
        /// <param name="channelOrDevice">Channel or Device item.</param> 
        /// <returns>Channel identity</returns> 
        public override uint ChannelId(Item channelOrDevice)
        {
            // Zero is returned for a null item, for an item that is neither a device under a
            // parent nor a channel, for a parent whose link protocol is not Tcp, and for an
            // endpoint that is neither IP nor DNS.
            uint ret = 0;
            if (channelOrDevice != null)
            {
                // The device branch is taken only when a parent exists, because both the protocol
                // check and the hashed text come from the parent link.
                if (channelOrDevice.IsItem("device") && channelOrDevice.Parent != null)
                {
                    if (ChannelProperties.LinkProtocol.Get(channelOrDevice.Parent)?.Name == TcpLinkProtocol.Key.Name)
                    {
                        EndPoint endpoint = null;
                        ushort defaultPort;
                        bool isSecure, ownedEndpoint;
                        // Only the endpoint and the secure flag are used below. The default port
                        // and the ownership flag are read and then ignored.
                        RealTimeChannelDeployHelper.GetDeviceEndpointSimple(null, channelOrDevice, false, out endpoint, out defaultPort, out isSecure, out ownedEndpoint);

                        // The endpoint's runtime type picks the text that is hashed. Any other
                        // endpoint type leaves the result at zero.
                        if (endpoint is IPEndPoint)
                        {
                            var ipe = endpoint as IPEndPoint;
                            ret = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName() + "_" + ipe.Address.ToString() + ":" + ipe.Port.ToString() + (isSecure ? "_S" : ""));
                        }
                        else if (endpoint is DnsEndPoint)
                        {
                            var dnse = endpoint as DnsEndPoint;
                            // This uses the same format as the IP branch, but with the host name
                            // instead of the address. A device given by name and one given by its
                            // resolved address therefore get different identifiers.
                            ret = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName() + "_" + dnse.Host + ":" + dnse.Port.ToString() + (isSecure ? "_S" : ""));
                        }
                    }
                }
                else if (channelOrDevice.IsItem("channel"))
                {
                    // A channel's identifier depends on its name alone, so renaming the channel
                    // changes its identifier.
                    ret = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Class implements methods for UDP link channel identifier generation.
    /// </summary>
    class UdpChannelIdGenerator : IHwChannelIdGenerator
    {
        /// <summary>Method checks a specified to apply it or not.</summary> 
        /// <param name="channel">Channel item.</param> 
        /// <returns><c>true</c> if ok, otherwise <c>false</c>.</returns> 
        public override bool Match(Item channel)
        {
            if (channel != null)
            {
                var prot = ChannelProperties.LinkProtocol.Get(channel);
                // Matching is by Name, so any protocol named "Udp" is handled by this generator.
                if (prot != null)
                    return prot.Name == UdpLinkProtocol.Key.Name;
            }
            return false;
        }

        /// <summary>Create channel identity for specified channel.</summary> 
        /// <param name="channelOrDevice">Channel or Device item.</param> 
        /// <returns>Channel identity</returns> 
        public override uint ChannelId(Item channelOrDevice)
        {
            // Zero is the result whenever no identifier can be derived.
            uint ret = 0;
            if (channelOrDevice != null)
            {
                if (channelOrDevice.IsItem("device") && channelOrDevice.Parent != null)
                {
                    if (ChannelProperties.LinkProtocol.Get(channelOrDevice.Parent)?.Name == UdpLinkProtocol.Key.Name)
                    {
                        EndPoint endpoint;
                        ushort defaultPort;
                        bool isSecure, ownedEndpoint;
                        RealTimeChannelDeployHelper.GetDeviceEndpointSimple(null, channelOrDevice, false, out endpoint, out defaultPort, out isSecure, out ownedEndpoint);

                        if (endpoint is IPEndPoint)
                        {
                            var ipe = endpoint as IPEndPoint;
                            // This uses the same text format as the TCP generator: parent name,
                            // "_", address, ":", port, and "_S" when secure. A TCP link and a UDP
                            // link with equal names and endpoints therefore hash to the same
                            // value.
                            ret = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName() + "_" + ipe.Address.ToString() + ":" + ipe.Port.ToString() + (isSecure ? "_S" : ""));
                        }
                        else if (endpoint is DnsEndPoint)
                        {
                            var dnse = endpoint as DnsEndPoint;
                            ret = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.Parent.GetName() + "_" + dnse.Host + ":" + dnse.Port.ToString() + (isSecure ? "_S" : ""));
                        }
                    }
                }
                else if (channelOrDevice.IsItem("channel"))
                {
                    // A channel is hashed by its name alone, as for TCP.
                    ret = RealTimeChannelDeployHelper.GetStringFNV1Hash32(channelOrDevice.GetName());
                }
            }
            return ret;
        }
    }

    /// <summary>Type contains definitions of reference for serial port parameter types.</summary>
    public class SerialLineLinkProtocol : Protocol
    {
        /// <summary>Definition of reference for an integer property.</summary>
        [ItemDefinition]
        [Definition(typeof(SerialLineLinkProtocol))]
        public static readonly PropertyDefinitionBase<ushort> ComPortProperty = PropertyDefinitions.DefineAggregable("SerialLinkProtocol.ComPort", (ushort)1);

        ///<summary>Gets or sets the value of a property that holds a integer value.</summary>
        public ushort ComPort
        {
            // When the property is unset the default port number is 1.
            get => ComPortProperty.Get(this);
            set => ComPortProperty.Set(this, value);
        }

        /// <summary>Definition of reference for an Enumeration property.</summary>
        [ItemDefinition]
        [Definition(typeof(SerialLineLinkProtocol))]
        public static readonly PropertyDefinitionBase<SerialPortBaudRates> BaudRateProperty = PropertyDefinitions.DefineAggregable("SerialLinkProtocol.BaudRate", SerialPortBaudRates.CBR_9600);

        ///<summary>Gets or sets the value of a property that holds a enumeration value.</summary>
        public SerialPortBaudRates BaudRate
        {
            // The default baud rate is 9600.
            get => BaudRateProperty.Get(this);
            set => BaudRateProperty.Set(this, value);
        }

        /// <summary>Definition of reference for an int property.</summary>
        [ItemDefinition]
        [Definition(typeof(SerialLineLinkProtocol))]
        public static readonly PropertyDefinitionBase<uint> DataBitsProperty = PropertyDefinitions.DefineAggregable<uint>("SerialLinkProtocol.DataBits", 8);

        ///<summary>Gets or sets the value of a property that holds a integer value.</summary>
        public uint DataBits
        {
            // The default is 8 data bits.
            get => DataBitsProperty.Get(this);
            set => DataBitsProperty.Set(this, value);
        }
       
        /// <summary>Definition of reference for an Enumeration property.</summary>
        [ItemDefinition]
        [Definition(typeof(SerialLineLinkProtocol))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.StopBits> StopBitsProperty = PropertyDefinitions.DefineAggregable("SerialLinkProtocol.StopBits", RALROVO.SharkPLC.ExecutableImage.StopBits.One);

        ///<summary> Gets or sets the value of a property that holds a enumeration value.</summary>
        public RALROVO.SharkPLC.ExecutableImage.StopBits StopBits
        {
            // The default is one stop bit.
            get => StopBitsProperty.Get(this);
            set => StopBitsProperty.Set(this, value);
        }

        /// <summary>Definition of reference for an Enumeration property.</summary>
        [ItemDefinition]
        [Definition(typeof(SerialLineLinkProtocol))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.Parity> ParityProperty = PropertyDefinitions.DefineAggregable("SerialLinkProtocol.Parity", RALROVO.SharkPLC.ExecutableImage.Parity.None);

        ///<summary> Gets or sets the value of a property that holds a enumeration value.</summary>
        public RALROVO.SharkPLC.ExecutableImage.Parity Parity
        {
            // The default is no parity.
            get => ParityProperty.Get(this);
            set => ParityProperty.Set(this, value);
        }

        /// <summary>Definition of reference for an Enumeration property.</summary>
        [ItemDefinition]
        [Definition(typeof(SerialLineLinkProtocol))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.SerialPortMode> ModeProperty = PropertyDefinitions.DefineAggregable("SerialLinkProtocol.Mode", RALROVO.SharkPLC.ExecutableImage.SerialPortMode.DontChange);

      
        /// <summary>
        /// The default flow control is none. The mode property above defaults to simplex and has no
        /// accessor in this class.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SerialLineLinkProtocol))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.SerialPortFlowControl> FlowControlProperty = PropertyDefinitions.DefineAggregable("SerialLinkProtocol.FlowControl", RALROVO.SharkPLC.ExecutableImage.SerialPortFlowControl.None);

        /// <summary>
        /// Gets supported link protocol kind.
        /// </summary>
        public override string Kind => "link";

        /// <summary>
        /// Gets support link protocol name.
        /// </summary>
        public override string Name => "Serial";

       

        ///<summary> Gets or sets the value of a property that holds a enumeration value.</summary>
        public SerialPortFlowControl FlowControl
        {
            get => FlowControlProperty.Get(this);
            set => FlowControlProperty.Set(this, value);
        }

        /// <summary>
        /// The serial link carries only the Modbus co-protocol.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = { ModbusProtocol.Key };

        /// <summary>
        /// Gets supported coprotocol names.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }

        /// <summary>
        /// This is the shared instance that other code compares against by Name; its Kind is "link"
        /// and its Name is "Serial".
        /// </summary>
        public static readonly Protocol Key = new SerialLineLinkProtocol();
    }    

    /// <summary>
    /// This describes a TCP network link. Its Name "Tcp" is what TcpChannelIdGenerator matches
    /// against.
    /// </summary>
    public class TcpLinkProtocol : Protocol
    {
        /// <summary>
        /// Gets supported link protocol kind.
        /// </summary>
        public override string Kind => "link";

        /// <summary>
        /// Gets support link protocol name.
        /// </summary>
        public override string Name => "Tcp";

        
        /// <summary>
        /// The TCP link carries only the Modbus co-protocol.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = { ModbusProtocol.Key};

        /// <summary>
        /// Gets supported coprotocol names.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }

        /// <summary>
        /// Nothing beyond the base data is read for this protocol.
        /// </summary>
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
           
        }

        /// <summary>
        /// This is the shared instance whose Name the generators compare against.
        /// </summary>
        public static readonly Protocol Key = new TcpLinkProtocol();
    }

    /// <summary>
    /// This describes a UDP network link. Its Name "Udp" is what UdpChannelIdGenerator matches
    /// against.
    /// </summary>
    public class UdpLinkProtocol : Protocol
    {
        /// <summary>
        /// Gets supported link protocol kind.
        /// </summary>
        public override string Kind => "link";

        /// <summary>
        /// Gets support link protocol name.
        /// </summary>
        public override string Name => "Udp";

        
        /// <summary>
        /// The UDP link carries only the Modbus co-protocol.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = { ModbusProtocol.Key};

        public static readonly Protocol Key = new UdpLinkProtocol();

        /// <summary>
        /// Gets supported coprotocol names.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }

        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
           
        }
    }

    /// <summary>
    /// This describes the PiranhaBus field-bus link.
    /// </summary>
    public class PiranhaLinkProtocol : Protocol
    {
        /// <summary>
        /// Gets supported link protocol kind.
        /// </summary>
        public override string Kind => "link";

        /// <summary>
        /// Gets support link protocol name.
        /// </summary>
        public override string Name => "PiranhaBus";


        /// <summary>
        /// Unlike the other links, this one carries the Piranha protocol instead of Modbus.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = { PiranhaProtocol.Key};

        public static readonly Protocol Key = new PiranhaLinkProtocol();

        /// <summary>
        /// Gets supported coprotocol names.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }

        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }
    }

    /// <summary>
    /// This describes a generic link of kind "link" named "Generic".
    /// </summary>
    public class GenericLinkProtocol : Protocol
    {
        /// <summary>
        /// Gets supported link protocol kind.
        /// </summary>
        public override string Kind => "link";

        /// <summary>
        /// Gets support link protocol name.
        /// </summary>
        public override string Name => "Generic";


        /// <summary>
        /// The generic link carries only the Modbus co-protocol.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = { ModbusProtocol.Key};

        public static readonly Protocol Key = new GenericLinkProtocol();

        /// <summary>
        /// Gets supported coprotocol names.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }

        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }
    }
}
