namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Special mtu protocol over can <see cref="CanLinkProtocol"/>
    /// </summary>
    public class MtuCanProtocol : Protocol
    {
        /// <summary>
        /// Instance of key
        /// </summary>
        public static readonly Protocol Key = new MtuCanProtocol();

        /// <inheritdoc />
        public override string Kind
        {
            // Same kind as the UDP variant.
            get
            {
                return "communication";
            }
        }

        /// <inheritdoc />
        public override string Name
        {
            get
            {
                // The name sets this protocol apart from the UDP one called "MTU".
                return "MTU (CAN)";
            }
        }

        /// <inheritdoc />
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }

        /// <summary>
        /// The CAN variant can pair with plain or redundant CAN links, but not with UDP.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new[] { CanLinkProtocol.Key, CanLinkRedundancyProtocol.Key };

        /// <summary>
        /// Defines <see cref="ushort"/> property that holds master address.
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanProtocol))]
        public static readonly PropertyDefinitionBase<ushort> MasterAddressProperty =
            PropertyDefinitions.DefineSimple<ushort>(
                "Device.MtuCan.MasterAddress",
                0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);
    }

    /// <summary>
    /// Mtu device parameters to be used along <see cref="MtuCanProtocol"/>.
    /// </summary>
    public class MtuCanDeviceParameters : DeviceParameters
    {
        /// <inheritdoc />
        public override Protocol DefiningProtocol
        {
            get { return m_DefiningProtocol; }
        }

        /// <summary>
        /// A separate protocol instance per object, not the shared Key.
        /// </summary>
        private Protocol m_DefiningProtocol = new MtuCanProtocol();

        /// <summary>
        /// Defines <see cref="ushort"/> value that holds mtu device address.
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanDeviceParameters))]
        public static readonly PropertyDefinitionBase<ushort> DeviceAddressProperty =
            PropertyDefinitions.DefineSimple<ushort>(
                "Device.MtuCan.DeviceAddress",
                0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// Defines <see cref="TimeSpan"/> value that holds ManagementFramePeriod.
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanDeviceParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan> MgmtFramePeriodProperty =
            PropertyDefinitions.DefineSimple(
                "Device.MtuCan.ManagementFramePeriod",
                TimeSpan.FromSeconds(0.5),
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// Defines <see cref="TimeSpan"/> value that holds the management timeout.
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanDeviceParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan> MgmtTimeoutProperty =
            PropertyDefinitions.DefineSimple(
                "Device.MtuCan.MgmtTimeout",
                TimeSpan.FromSeconds(1.4),
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);
    }

    /// <summary>
    /// Mtu group parameters to be used along <see cref="MtuCanProtocol"/>.
    /// </summary>
    public class MtuCanGroupParameters : GroupParameters
    {
        /// <inheritdoc />
        public override Protocol DefiningProtocol
        {
            // Returns the shared Key, while the device and data point parameters create their own
            // instances.
            get { return MtuCanProtocol.Key; }
        }

        /// <inheritdoc />
        public override Type MatchParameterType
        {
            get
            {
                // Groups under this protocol match only the CAN data point parameter type.
                return typeof(MtuCanDataPointParameters);
            }
        }

        /// <summary>
        /// Defines <see cref="uint"/> value that holds can identifier.
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanGroupParameters))]
        public static readonly PropertyDefinitionBase<uint> CanIdentifierProperty =
            PropertyDefinitions.DefineSimple<uint>(
                "Group.MtuCan.CanIdentifier",
                0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// Defines <see cref="byte"/> value that holds mux.
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanGroupParameters))]
        public static readonly PropertyDefinitionBase<byte> MuxProperty =
            PropertyDefinitions.DefineSimple(
                "Group.MtuCan.Mux",
                (byte)0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);
    }

    /// <summary>
    /// Mtu datapoint parameters to be used along <see cref="MtuCanProtocol"/>.
    /// </summary>
    public class MtuCanDataPointParameters : DataPointParameters
    {
        /// <summary>
        /// A separate protocol instance per object, as in the device parameters.
        /// </summary>
        private Protocol m_DefiningProtocol = new MtuCanProtocol();

        /// <inheritdoc />
        public override Protocol DefiningProtocol
        {
            get { return m_DefiningProtocol; }
        }

        /// <summary>
        /// Defines <see cref="ushort"/> value that holds data offset (parser).
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty =
            PropertyDefinitions.DefineSimple(
                "DataPoint.MtuCan.DataOffset",
                (ushort)0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// Defines <see cref="byte"/> value that holds bit offset (parser).
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> BitOffsetProperty =
            PropertyDefinitions.DefineSimple(
                "DataPoint.MtuCan.BitOffset",
                (byte)0,
                flags:
                PropertyFlags.ReadOnly |
                PropertyFlags.AlwaysTransfer |
                PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// Defines <see cref="Int32"/> value that holds ByteOrder.
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanDataPointParameters))]
        public static readonly PropertyDefinitionBase<int> ByteOrderProperty =
           PropertyDefinitions.DefineSimple(
               "DataPoint.MtuCan.ByteOrder",
               12345678,
               flags:
               PropertyFlags.ReadOnly |
               PropertyFlags.AlwaysTransfer |
               PropertyFlags.ReverseReferenceCheck);

        /// <summary>
        /// Defines <see cref="ushort"/> value that holds ByteCount.
        /// </summary>
        [ItemDefinition, Definition(typeof(MtuCanDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> ByteCountProperty =
           PropertyDefinitions.DefineSimple(
               "DataPoint.MtuCan.ByteCount",
               (ushort)0,
               flags:
               PropertyFlags.ReadOnly |
               PropertyFlags.AlwaysTransfer |
               PropertyFlags.ReverseReferenceCheck);
    }
}
