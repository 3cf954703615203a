/*
 * Declares the MTU communication protocol, the parameter types that devices, groups and data
 * points attach when they use it, and the display metadata for those types. The protocol reports
 * the kind "communication" and the name "MTU", and it accepts one co-protocol, the UDP link
 * protocol. Device and data point parameter objects each build their own protocol instance. Group
 * parameters instead return the shared static Key and name the data point parameter type as their
 * match type. Each property definition is a static field made with
 * PropertyDefinitions.DefineSimple from a string key, a default and the flags ReadOnly,
 * AlwaysTransfer and ReverseReferenceCheck, and is tagged with the type that owns it. A separate
 * static class adds display names, grid order and grid group names through further tagged
 * MetadataDefinition fields.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    using System;
    using System.Collections.Generic;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    /// <summary>
    /// MTU communication protocol
    /// </summary>
    public class FentevoMtuProtocol : Protocol
    {
        /// <summary>
        /// Static instance
        /// </summary>
        public static readonly Protocol Key = new FentevoMtuProtocol();

        /// <inheritdoc />
        public override string Kind
        {
            get
            {
                // Kind and Name are constant strings, so every instance of this protocol, Key
                // included, reports the same identity.
                return "communication";
            }
        }

        /// <inheritdoc />
        public override string Name
        {
            get
            {
                return "MTU";
            }
        }

        /// <inheritdoc />
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return this.m_SupportedCoProtocols; }
        }

        /// <summary>
        /// The array has one element, so UDP link is the only co-protocol offered, and the getter
        /// returns this array itself typed as IEnumerable.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new[] { UdpLinkProtocol.Key };
    }

    /// <summary>
    /// Mtu device parameters to be used along <see cref="FentevoMtuProtocol"/>.
    /// </summary>
    public class FentevoMtuDeviceParameters : DeviceParameters
    {
        /// <inheritdoc />
        public override Protocol DefiningProtocol
        {
            get { return m_DefiningProtocol; }
        }

        /// <summary>
        /// Each device parameter object creates its own FentevoMtuProtocol rather than reusing Key;
        /// nothing in this class reassigns the field after construction.
        /// </summary>
        private Protocol m_DefiningProtocol = new FentevoMtuProtocol();

        /// <summary>
        /// Defines <see cref="ushort"/> value that holds mtu device address.
        /// </summary>
        [ItemDefinition, Definition(typeof(FentevoMtuDeviceParameters))]
        public static readonly PropertyDefinitionBase<ushort> DeviceAddressProperty =
            PropertyDefinitions.DefineSimple<ushort>(
                "Device.Fentevo.Mtu.DeviceAddress",
                0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);
    }

    /// <summary>
    /// Mtu group parameters to be used along <see cref="FentevoMtuProtocol"/>.
    /// </summary>
    public class FentevoMtuGroupParameters : GroupParameters
    {
        /// <inheritdoc />
        public override Protocol DefiningProtocol
        {
            // Returns the shared static Key, whereas the device and data point parameter classes
            // return protocol objects they created themselves.
            get { return FentevoMtuProtocol.Key; }
        }

        /// <inheritdoc />
        public override Type MatchParameterType
        {
            get
            {
                // Pairs groups of this protocol with FentevoMtuDataPointParameters as the
                // parameter type they match.
                return typeof(FentevoMtuDataPointParameters);
            }
        }
    }

    public class FentevoMtuDataPointParameters : DataPointParameters
    {
        private Protocol m_DefiningProtocol = new FentevoMtuProtocol();

        /// <inheritdoc />
        public override Protocol DefiningProtocol
        {
            get { return m_DefiningProtocol; }
        }

        /// <summary>
        /// Defaults to 0. OffsetMetadata below shows it as "Data Offset (Parser)" at grid order 21.
        /// </summary>
        [ItemDefinition, Definition(typeof(FentevoMtuDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty = 
            PropertyDefinitions.DefineSimple(
                "DataPoint.Fentevo.Mtu.DataOffset",
                (ushort)0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// A byte defaulting to 0, shown as "Bit Offset (Parser)" at grid order 22 through
        /// BitOffsetMetadata.
        /// </summary>
        [ItemDefinition, Definition(typeof(FentevoMtuDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> BitOffsetProperty =
            PropertyDefinitions.DefineSimple(
                "DataPoint.Fentevo.Mtu.BitOffset",
                (byte)0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// FentevoMtuMetadata has no entry for this property, so it gets neither a display name nor
        /// a grid order there.
        /// </summary>
        [ItemDefinition, Definition(typeof(FentevoMtuDataPointParameters))]
        public static readonly PropertyDefinitionBase<int> ByteOrderProperty =
           PropertyDefinitions.DefineSimple(
               "DataPoint.Fentevo.Mtu.ByteOrder",
               12345678,
               flags:
               PropertyFlags.ReadOnly |
               PropertyFlags.AlwaysTransfer |
               PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// Defaults to 0 and is labelled "MultiByte Length (Parser)" at grid order 23.
        /// </summary>
        [ItemDefinition, Definition(typeof(FentevoMtuDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> ByteCountProperty =
           PropertyDefinitions.DefineSimple(
               "DataPoint.Fentevo.Mtu.ByteCount",
               (ushort)0,
               flags:
               PropertyFlags.ReadOnly |
               PropertyFlags.AlwaysTransfer |
               PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// This is the only data point property whose metadata sets HideInPropertyGrid to true, and
        /// it takes grid order 20, ahead of the parser fields.
        /// </summary>
        [ItemDefinition, Definition(typeof(FentevoMtuDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> WriteOffsetGapProperty =
           PropertyDefinitions.DefineSimple(
               "DataPoint.Fentevo.Mtu.WriteOffsetGap",
               (ushort)0,
               flags:
               PropertyFlags.ReadOnly |
               PropertyFlags.AlwaysTransfer |
               PropertyFlags.ReverseReferenceCheck);
    }

    /// <summary>
    /// The fields are private and nothing in this class reads them, so the ItemDefinition and
    /// Definition attributes they carry are their only outlet.
    /// </summary>
    static class FentevoMtuMetadata
    {
        /// <summary>
        /// Create takes the target and then alternating key and value arguments, three pairs here.
        /// Display strings pass through GT._ so that they can be looked up for translation.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition WriteOffsetGapMetadata = 
            MetadataDefinition.Create(
                FentevoMtuDataPointParameters.WriteOffsetGapProperty,
                MetadataProperties.DisplayName, GT._("Write Offset Gap"),
                MetadataProperties.PropertyGridOrder, 20,
                MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Orders 21, 22 and 23 across this entry and the next two place data offset, bit offset
        /// and multibyte length in that sequence.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition OffsetMetadata =
            MetadataDefinition.Create(
                FentevoMtuDataPointParameters.DataOffsetProperty,
                MetadataProperties.DisplayName, GT._("Data Offset (Parser)"),
                MetadataProperties.PropertyGridOrder, 21);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition BitOffsetMetadata =
          MetadataDefinition.Create(
              FentevoMtuDataPointParameters.BitOffsetProperty,
              MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"),
              MetadataProperties.PropertyGridOrder, 22);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ByteCountMetadata =
          MetadataDefinition.Create(
              FentevoMtuDataPointParameters.ByteCountProperty,
              MetadataProperties.DisplayName, GT._("MultiByte Length (Parser)"),
              MetadataProperties.PropertyGridOrder, 23);

        /// <summary>
        /// The four type entries are tagged with Definition(typeof(Type)) rather than
        /// PropertyDefinitionBase because their target is a class, and each one sets only a
        /// property grid group name.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition DeviceParametersMetadata =
            MetadataDefinition.Create(
                typeof(FentevoMtuDeviceParameters),
                MetadataProperties.PropertyGridGroupName, GT._("MTU device parameters"));

        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition DataPointMetadata =
            MetadataDefinition.Create(
                typeof(FentevoMtuDataPointParameters),
                MetadataProperties.PropertyGridGroupName, GT._("MTU datapoint parameters"));

        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition GroupParametersMetadata =
            MetadataDefinition.Create(
                typeof(FentevoMtuGroupParameters),
                MetadataProperties.PropertyGridGroupName, GT._("MTU group parameters"));

        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition ProtocolMetadata =
            MetadataDefinition.Create(
                typeof(FentevoMtuProtocol),
                MetadataProperties.PropertyGridGroupName, GT._("MTU protocol parameters"));
    }
}
