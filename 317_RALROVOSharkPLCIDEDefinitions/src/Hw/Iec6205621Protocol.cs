/*
 * Describes the IEC 62056-21 communication protocol and the parameter objects that configure it at
 * device, group and data point level. Each parameter class names the shared Iec6205621Protocol.Key
 * instance as its defining protocol. Settings are not plain fields but static
 * PropertyDefinitionBase entries, each with a string key and a default, read and written per
 * object through Get and Set. A separate static class attaches display names, property grid order
 * and group titles to those definitions and types. The deploy task reads the timeouts from the
 * channel's protocol object, the address and baud rate from device parameters, and the value
 * address and order from data point parameters.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Iec62056;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using System.CodeDom;

using RALROVO.Core;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using System.ComponentModel;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Protocol descriptor for the IEC 62056-21  protocol.
    /// </summary>
    public class Iec6205621Protocol : Protocol
    {
        /// <summary>
        /// Immutable key protocol. 
        /// </summary>
        public static readonly Protocol Key = new Iec6205621Protocol();

        /// <summary>
        /// Value of the protocol type property
        /// </summary>
        public override string Kind { get { return "communication"; } }

        /// <summary>
        /// Value of the protocol name property
        /// </summary>
        public override string Name { get { return "IEC 62056-21"; } }

        /// <summary>
        /// Supported co-protocol link layer 
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols { get { return m_SupportedCoProtocols; } }
        /// <summary>
        /// This is an instance field, so Key and any other instance each hold their own one-element
        /// array. The serial line link protocol is the only co-protocol offered, which matches the
        /// link protocol the deploy helper is constructed with.
        /// </summary>
        Protocol[] m_SupportedCoProtocols = new Protocol[] { SerialLineLinkProtocol.Key };

        /// <summary>
        /// Read timeout
        /// </summary>
        [ItemDefinition, Definition( typeof( Iec6205621Protocol ) )]
        public static readonly PropertyDefinitionBase<TimeSpan> ReadTimeoutMsProperty
                                = PropertyDefinitions.DefineSimple( "Device.Iec6205621.ReadTimeout", TimeSpan.FromMilliseconds( 1000 ) );

        /// <summary>
        /// Byte timeout
        /// </summary>
        [ItemDefinition, Definition( typeof( Iec6205621Protocol ) )]
        public static readonly PropertyDefinitionBase<TimeSpan> ByteTimeoutMsProperty
                                = PropertyDefinitions.DefineSimple ( "Device.Iec6205621.ByteTimeout", TimeSpan.FromMilliseconds ( 100 ) );
    }

    /// <summary>
    /// Protocol descriptor for the IEC 62056-21 protocol to be applied to client devices
    /// </summary>   
    public class Iec6205621DeviceParameters : DeviceParameters
    {
        /// <summary>
        /// Value of the communication protocol property
        /// </summary>
        public override Protocol DefiningProtocol { get { return Iec6205621Protocol.Key; } }

        /// <summary>
        /// IEC device identification  [SystemId\UserId]
        /// </summary>        
        [ItemDefinition, Definition(typeof(Iec6205621DeviceParameters))]
        public static readonly PropertyDefinitionBase<string> AddressProperty
                                = PropertyDefinitions.DefineSimple("Device.Iec6205621.Address", null as string);

        /// <summary>
        /// Device communication speed.       
        /// </summary>        
        [ItemDefinition, Definition(typeof(Iec6205621DeviceParameters))]
        public static readonly PropertyDefinitionBase<SerialPortBaudRates> BaudRateProperty
                                = PropertyDefinitions.DefineSimple ( "Device.Iec6205621.BaudRate", SerialPortBaudRates.CBR_2400 );

        /// <summary>
        /// Access to the device identification property
        /// </summary>
        public string Address
        {
            // Reads through AddressProperty, whose default is null, so an address that was never
            // set comes back as null rather than an empty string. The deploy step treats null and
            // empty alike when looking for devices without an address.
            get { return AddressProperty.Get( this ); }
            // Writes through the shared static definition rather than a field of this class, so
            // both this getter and AddressProperty.Get(this) see the same value.
            set { AddressProperty.Set( this, value ); }
        }

        /// <summary>
        /// Assigned communication speed property
        /// </summary>
        public SerialPortBaudRates BaudRate
        {
            // Falls back to CBR_2400 when no rate was set. The deploy step casts the enum member
            // to uint when it builds each group address.
            get { return BaudRateProperty.Get( this ); }
            set { BaudRateProperty.Set( this, value ); }
        }
    };

    /// <summary>
    /// Protocol descriptor for the IEC 62056-21 protocol to be applied to groups
    /// </summary>
    public class IEC6205621GroupParameters : GroupParameters
    {
        /// <summary>
        /// Value of the protocol property
        /// </summary>
        public override Protocol DefiningProtocol
        {
            // Returns the single static Key rather than a new descriptor, so device, group and
            // data point parameters all point at the same protocol object.
            get { return Iec6205621Protocol.Key; }
        }

        /// <summary>
        /// Data type for matching - IEC6205621DataPointParameters
        /// </summary>
        public override Type MatchParameterType => typeof(IEC6205621DataPointParameters);
    }

    /// <summary>
    /// Protocol descriptor for the IEC 62056-21 datapoint protocol to be applied to datapoint
    /// </summary>   
    public class IEC6205621DataPointParameters : DataPointParameters
    {
        /// <summary>
        /// Value of the protocol property
        /// </summary>
        public override Protocol DefiningProtocol
        {
            // The data point settings below default to an empty string for the value address and 0
            // for the value order, so an unset data point yields an empty address and order 0 at
            // deploy time.
            get { return Iec6205621Protocol.Key; }
        }

        /// <summary>
        /// Interface value address (IEC 62056-21). 
        /// </summary>
        [ItemDefinition, Definition( typeof( IEC6205621DataPointParameters ) )]
        public static readonly PropertyDefinitionBase<string> ValueAddress
             = PropertyDefinitions.DefineSimple("DataPoint.Iec6205621.ValueAddress", string.Empty);

        /// <summary>
        /// Value order number in message.
        /// </summary>
        [ItemDefinition, Definition( typeof( IEC6205621DataPointParameters ) )]
        public static readonly PropertyDefinitionBase<byte> ValueOrder
                  = PropertyDefinitions.DefineSimple( "DataPoint.Iec6205621.ValueOrder", (byte)0 );
    }

    /// <summary>
    /// Holds only UI metadata. Every field is private, static and not referenced in the shown code.
    /// Each field carries the same ItemDefinition and Definition attributes used on the property
    /// definitions, keyed either by PropertyDefinitionBase or by Type.
    /// </summary>
    static class Iec6205621Metadata
    {
        /// <summary>
        /// Display names are passed through GT._ for translation. Grid order numbers are local to
        /// each parameter object: read timeout 0 and byte timeout 1 on the protocol, matching
        /// address 0 and baud rate 1 on the device parameters below.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        static readonly MetadataDefinition ReadTimeoutPropertyMetadata = MetadataDefinition.Create(Iec6205621Protocol.ReadTimeoutMsProperty 
                                                                                            , MetadataProperties.DisplayName, GT._("Read Timeout")
                                                                                            , MetadataProperties.PropertyGridOrder, 0
                                                                                            , MetadataProperties.IsWritableWhenPrototyped, true
                                                                                            );

        /// <summary>
        /// IsWritableWhenPrototyped is set to true for both timeouts, as it is for the two device
        /// settings; the data point entries further down leave it out.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        static readonly MetadataDefinition ByteTimeoutPropertyMetadata = MetadataDefinition.Create(Iec6205621Protocol.ByteTimeoutMsProperty
                                                                                            , MetadataProperties.DisplayName, GT._("Byte Timeout")
                                                                                            , MetadataProperties.PropertyGridOrder, 1
                                                                                            , MetadataProperties.IsWritableWhenPrototyped, true
                                                                                            );

        /// <summary>
        /// Placed first in the device grid, ahead of the communication speed at order 1.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        static readonly MetadataDefinition AddressPropertyMetadata = MetadataDefinition.Create(Iec6205621DeviceParameters.AddressProperty
                                                                                            , MetadataProperties.DisplayName, GT._("Address")
                                                                                            , MetadataProperties.PropertyGridOrder, 0
                                                                                            , MetadataProperties.IsWritableWhenPrototyped, true
                                                                                            );

        /// <summary>
        /// Gives BaudRateProperty the display label Communication Speed, placed second in the
        /// device grid.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        static readonly MetadataDefinition BaudRatePropertyMetadata = MetadataDefinition.Create(Iec6205621DeviceParameters.BaudRateProperty
                                                                                                , MetadataProperties.DisplayName, GT._("Communication Speed")
                                                                                                , MetadataProperties.PropertyGridOrder, 1
                                                                                                , MetadataProperties.IsWritableWhenPrototyped, true
                                                                                                );

        /// <summary>
        /// Data point settings use orders 10 and 20 rather than 0 and 1. Unlike the protocol and
        /// device settings, they pass no IsWritableWhenPrototyped entry.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        static readonly MetadataDefinition ValueAddressMetadata = MetadataDefinition.Create(IEC6205621DataPointParameters.ValueAddress
                                                                                        , MetadataProperties.DisplayName, GT._("Value Address")
                                                                                        , MetadataProperties.PropertyGridOrder, 10
                                                                                        );

        /// <summary>
        /// Order 20 places the value order after the value address.
        /// </summary>
        [ItemDefinition, Definition( typeof( PropertyDefinitionBase ) )]
        static readonly MetadataDefinition ValueOrderMetadata = MetadataDefinition.Create(IEC6205621DataPointParameters.ValueOrder
                                                                                        , MetadataProperties.DisplayName, GT._("Value Order")
                                                                                        , MetadataProperties.PropertyGridOrder, 20
                                                                                        );

        /// <summary>
        /// Type-keyed entries set only a PropertyGridGroupName, giving each parameter class its own
        /// translated heading. The four entries cover the device, data point, group and protocol
        /// types.
        /// </summary>
        [ItemDefinition, Definition( typeof( Type ) )]
        static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(typeof(Iec6205621DeviceParameters)
                                                                                            , MetadataProperties.PropertyGridGroupName, GT._("IEC 62056-21 device parameters")
                                                                                            );

        [ItemDefinition, Definition( typeof( Type ) )]
        static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(typeof(IEC6205621DataPointParameters)
                                                                                       , MetadataProperties.PropertyGridGroupName, GT._("IEC 62056-21 datapoint parameters")
                                                                                       );

        [ItemDefinition, Definition( typeof( Type ) )]
        static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(typeof(IEC6205621GroupParameters)
                                                                                      , MetadataProperties.PropertyGridGroupName, GT._("IEC 62056-21 group parameters")
                                                                                      );

        /// <summary>
        /// Heading for the read and byte timeouts defined on the protocol class.
        /// </summary>
        [ItemDefinition, Definition( typeof( Type ) )]
        static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(typeof(Iec6205621Protocol)
                                                                                      , MetadataProperties.PropertyGridGroupName, GT._("IEC 62056-21 protocol parameters")
                                                                                      );
    }
}
