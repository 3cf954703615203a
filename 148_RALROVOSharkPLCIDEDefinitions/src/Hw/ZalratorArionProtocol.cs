/*
 * Declares the ZalraTor Arion protocol, its device, group and data point parameter classes, and
 * the display metadata for their properties. Every parameter class reports the shared
 * ZalratorArionProtocol.Key as its DefiningProtocol, which ties its properties to this protocol.
 * Properties are static PropertyDefinitionBase fields marked with ItemDefinition and Definition
 * attributes, where the Definition type names the class they belong to. ZalratorArionMetadata then
 * attaches display names, hints, grid order and write access when prototyped to those same fields,
 * and property-grid group names to the four types.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Protocol definition for ZalraTor Arion; device, group and data point parameter classes point
    /// back to it through Key.
    /// </summary>
    public class ZalratorArionProtocol: Protocol
    {
        /// <summary>
        /// Built once during type initialization. The parameter classes below return this very
        /// instance, so code that compares a protocol against Key treats it as Arion.
        /// </summary>
        public static readonly Protocol Key = new ZalratorArionProtocol();

        public override string Kind => "communication";
        public override string Name => "ZalraTor Arion";

        /// <summary>
        /// Sets the pause between telegrams. TimeSpan.FromMilliseconds(default) passes 0.0, so the
        /// default is TimeSpan.Zero. The flags argument is a raw integer cast to PropertyFlags.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorArionProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> PauseBetweenTelegramsProperty =
            PropertyDefinitions.DefineAggregable(@"CommProtocol.Arion.PauseBetweenTelegrams",
                                            TimeSpan.FromMilliseconds(default), null, (PropertyFlags)449);

        /// <summary>
        /// Each protocol instance gets its own array holding only the serial line link, so Arion
        /// offers no UDP link. SupportedCoProtocols hands out this array as it is.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[] { SerialLineLinkProtocol.Key };

        public override System.Collections.Generic.IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;
    }

    public class ZalratorArionDeviceParameters: DeviceParameters
    {
        /// <summary>
        /// Returns the shared Key rather than a new protocol object, so all Arion device parameters
        /// resolve to one protocol instance.
        /// </summary>
        public override Protocol DefiningProtocol => ZalratorArionProtocol.Key;

        /// <summary>
        /// Device address as a single byte, so 0 to 255, defaulting to 0. Its metadata puts it
        /// first in the grid and keeps it writable when prototyped.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorArionDeviceParameters))]
        public static readonly PropertyDefinitionBase<byte> DeviceAddressProperty =
            PropertyDefinitions.DefineAggregable(@"Device.Zalrator.Arion.DeviceAddress",
                (byte)0);
    }

    public class ZalratorArionDataPointParameters: DataPointParameters
    {
        public override Protocol DefiningProtocol => ZalratorArionProtocol.Key;

        /// <summary>
        /// Unsigned 16-bit offset defaulting to 0, shown as Data Offset (Parser) at grid order 21.
        /// It is registered with DefineSimple, unlike the aggregable device address.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorArionDataPointParameters))]
        public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty =
            PropertyDefinitions.DefineSimple<ushort>(@"DataPoint.Zalrator.Arion.DataOffset",
                (ushort)0);

        /// <summary>
        /// Byte-sized bit offset defaulting to 0, shown at grid order 22 right after the data
        /// offset. The byte type allows 0 to 255.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorArionDataPointParameters))]
        public static readonly PropertyDefinitionBase<byte> BitOffsetProperty =
            PropertyDefinitions.DefineSimple<byte>(@"DataPoint.Zalrator.Arion.BitOffset",
                (byte)0);
    }

    public class ZalratorArionGroupParameters: GroupParameters
    {
        public override Protocol DefiningProtocol  => ZalratorArionProtocol.Key;
        /// <summary>
        /// Returns this group class's own type, whereas the DB-Net group class returns its data
        /// point parameter type instead.
        /// </summary>
        public override System.Type MatchParameterType => typeof(ZalratorArionGroupParameters);
        
        /// <summary>
        /// Function code byte defaulting to 0. Like the device address, it is aggregable, sorted
        /// first in the grid and writable when prototyped.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorArionGroupParameters))]
        public static readonly PropertyDefinitionBase<byte> FunctionCodeProperty =
            PropertyDefinitions.DefineAggregable<byte>(@"Group.Zalrator.Arion.FunctionCode",
                (byte)0);

        /// <summary>
        /// Its hint describes this as the offset of the first data byte, in bytes. ushort allows 0
        /// to 65535; the default is 0.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorArionGroupParameters))]
        public static readonly PropertyDefinitionBase<ushort> DataStartOffsetProperty =
            PropertyDefinitions.DefineSimple<ushort>(@"Group.Zalrator.Arion.DataStartOffset",
                (ushort)0);

        /// <summary>
        /// Its hint describes this as the data length in bytes. As a byte it caps a group at 255;
        /// the default is 0.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorArionGroupParameters))]
        public static readonly PropertyDefinitionBase<byte> DataLenProperty =
            PropertyDefinitions.DefineSimple<byte>(@"Group.Zalrator.Arion.DataLen",
                (byte)0);
    }


    /// <summary>
    /// The private metadata fields here are registered through their ItemDefinition attribute.
    /// Definition names PropertyDefinitionBase for per-property metadata and System.Type for
    /// per-class group names.
    /// </summary>
    internal static class ZalratorArionMetadata
    {
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition DeviceAddressMetadata = MetadataDefinition.Create(
            ZalratorArionDeviceParameters.DeviceAddressProperty,
            MetadataProperties.DisplayName, GT._("Device Address"),
            MetadataProperties.PropertyGridOrder, 0,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Sets only the display name and order 3, without the IsWritableWhenPrototyped flag given
        /// to device address and function code.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition PauseBetweenTelegramMetadata = MetadataDefinition.Create(
            ZalratorArionProtocol.PauseBetweenTelegramsProperty,
            MetadataProperties.DisplayName, GT._("Pause between telegrams"),
            MetadataProperties.PropertyGridOrder, 3);

        /// <summary>
        /// Describes DataStartOffset despite the field name. Orders 10 and 20 place the start
        /// offset before the length.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition BaseRegisterMetadata = MetadataDefinition.Create(
            ZalratorArionGroupParameters.DataStartOffsetProperty,
            MetadataProperties.DisplayName, GT._("Data Start Offset"),
            MetadataProperties.Hint, GT._("HINT: Offset of the first data byte in bytes."),
            MetadataProperties.PropertyGridOrder, 10);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ReadQuantityMetadata = MetadataDefinition.Create(
            ZalratorArionGroupParameters.DataLenProperty,
            MetadataProperties.DisplayName, GT._("Data Len"),
            MetadataProperties.Hint, GT._("HINT: Length of the data in bytes."),
            MetadataProperties.PropertyGridOrder, 20);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition FunctionCodeMetadata = MetadataDefinition.Create(
            ZalratorArionGroupParameters.FunctionCodeProperty,
            MetadataProperties.DisplayName, GT._("Function Code"),
            MetadataProperties.PropertyGridOrder, 0,
            MetadataProperties.IsWritableWhenPrototyped, true);


        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition DataOffsetMetadata = MetadataDefinition.Create(
            ZalratorArionDataPointParameters.DataOffsetProperty,
            MetadataProperties.DisplayName, GT._("Data Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 21);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition BitOffsetMetadata = MetadataDefinition.Create(
            ZalratorArionDataPointParameters.BitOffsetProperty,
            MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 22);


        /// <summary>
        /// These type-level entries give property-grid group headings. The heading strings are
        /// literals, not passed through GT._ as the display names above are.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(
            typeof(ZalratorArionDeviceParameters),
            MetadataProperties.PropertyGridGroupName, "ZalraTor Arion Device Parameters");

        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(
            typeof(ZalratorArionDataPointParameters),
            MetadataProperties.PropertyGridGroupName, "ZalraTor Arion datapoint parameters");

        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(
            typeof(ZalratorArionGroupParameters),
            MetadataProperties.PropertyGridGroupName, "ZalraTor Arion group parameters");

        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(
            typeof(ZalratorArionProtocol),
            MetadataProperties.PropertyGridGroupName, "ZalraTor Arion protocol parameters");

    }
}
