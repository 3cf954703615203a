/*
 * Attaches display metadata to the PlatformIO parameter definitions and types: localized names and
 * hints through GT._, property-grid sort orders, grid group names, an enum label table and the
 * list of available device extensions. PlatformIOMetadataProperties first defines
 * ValidForProtocols, a metadata key holding the link protocols a group property is marked valid
 * for, and PlatformIOMetadata uses it on the one-wire, I2C and GPIO entries. Every entry is a
 * static readonly field built by MetadataDefinition.Create from a target followed by key/value
 * pairs, with a Definition attribute whose type matches the target kind.
 */
using System;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	internal static class PlatformIOMetadataProperties
	{
		/// <summary>
		/// Defaults to a null array and is NonConfigurable. The delegate reads the value back from
		/// a metadata object through GetValue with this same definition; it reads the static field
		/// only when it runs, so the field is assigned by then even though it is still being
		/// initialized when the delegate is created.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		public static readonly PropertyDefinitionBase<Protocol[]> ValidForProtocols = PropertyDefinitions
			.DefineSimple("Metadata.PlatformIOValidFor", (Protocol[])null,
				delegate(object x) { return MetadataDefinition.GetValue(x, ValidForProtocols); },
				PropertyFlags.NonConfigurable);
	}
	
	internal static class PlatformIOMetadata
	{
		/// <summary>
		/// Arguments after the target come in key, value pairs, so adding an entry means adding
		/// both. Command and Register Number both use order 10 but are tagged for different link
		/// protocols, one-wire and I2C.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition OneWireCommandMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.OneWireCommandProperty,
			MetadataProperties.DisplayName, GT._("Command"),
			MetadataProperties.PropertyGridOrder, 10,
			PlatformIOMetadataProperties.ValidForProtocols, new[] {OneWireLinkProtocol.Key});

		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition I2CRegisterMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.I2CRegisterProperty,
			MetadataProperties.DisplayName, GT._("Register Number"),
			MetadataProperties.PropertyGridOrder, 10,
			PlatformIOMetadataProperties.ValidForProtocols, new[] {I2CLinkProtocol.Key});

		/// <summary>
		/// The only field tagged for GPIOLinkProtocol, at order 12.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition GPIOStartNumberMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.GPIOStartNumberProperty,
			MetadataProperties.DisplayName, GT._("First GPIO Number"),
			MetadataProperties.PropertyGridOrder, 12,
			PlatformIOMetadataProperties.ValidForProtocols, new[] { GPIOLinkProtocol.Key });

		/// <summary>
		/// Tagged for one-wire only, though it labels CommandOrRegisterLengthProperty; a one-wire
		/// group's tagged entries therefore sort Command 10, Command Length 11, Broadcast 30, then
		/// the CRC settings 60 to 62.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition CommandLengthMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.CommandOrRegisterLengthProperty,
			MetadataProperties.DisplayName, GT._("Command Length"),
			MetadataProperties.PropertyGridOrder, 11,
			PlatformIOMetadataProperties.ValidForProtocols, new[] {OneWireLinkProtocol.Key});

		/// <summary>
		/// Sets no ValidForProtocols list, unlike the entries above; the same holds for the two
		/// input mask entries and all datapoint entries below.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition LengthMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.LengthProperty,
			MetadataProperties.DisplayName, GT._("Data Length"),
			MetadataProperties.PropertyGridOrder, 20);

		/// <summary>
		/// The only entry tagged for two protocols, one-wire and I2C.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition BroadcastMessageMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.BroadcastMessage,
			MetadataProperties.DisplayName, GT._("Send as Broadcast"),
			MetadataProperties.PropertyGridOrder, 30,
			PlatformIOMetadataProperties.ValidForProtocols, new[] {OneWireLinkProtocol.Key, I2CLinkProtocol.Key});

		/// <summary>
		/// Read Before Write, Status Bit and Status Bit Polarity are tagged for I2C only, so an I2C
		/// group's tagged entries sort Register Number 10, Broadcast 30, Read Before Write 40,
		/// Status Bit 50, Polarity 51.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition ReadBeforeWriteMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.ReadBeforeWrite,
			MetadataProperties.DisplayName, GT._("Read Before Write"),
			MetadataProperties.PropertyGridOrder, 40,
			PlatformIOMetadataProperties.ValidForProtocols, new[] { I2CLinkProtocol.Key });

		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition StatusBitMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.StatusBit,
			MetadataProperties.DisplayName, GT._("Status Bit"),
			MetadataProperties.PropertyGridOrder, 50,
			PlatformIOMetadataProperties.ValidForProtocols, new[] { I2CLinkProtocol.Key });

		/// <summary>
		/// Targets the StatusBitPolarity enum type rather than a property, hence
		/// Definition(typeof(Type)); the dictionary gives each of its three listed values a
		/// localized label, and a value added to the enum needs its own entry here to get one.
		/// </summary>
		[ItemDefinition, Definition(typeof (Type))]
		private static readonly MetadataDefinition StatusBitPolarityEnumMetadata = MetadataDefinition.Create(
			typeof(StatusBitPolarity),
			MetadataBaseProperties.LocalizationDictionary, new System.Collections.Generic.Dictionary<object, string>
				{
					{StatusBitPolarity.Disabled, GT._("Disabled")},
					{StatusBitPolarity.ActiveHigh, GT._("Active High")},
					{StatusBitPolarity.ActiveLow, GT._("Active Low")}
				});

		/// <summary>
		/// Uses the same text for hint and display name, as do the three CRC entries that follow.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition StatusBitPolarityMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.StatusBitPolarity,
			MetadataProperties.DisplayName, GT._("Status Bit Polarity"),
			MetadataProperties.Hint, GT._("Status Bit Polarity"),
			MetadataProperties.PropertyGridOrder, 51,
			PlatformIOMetadataProperties.ValidForProtocols, new[] { I2CLinkProtocol.Key });

		/// <summary>
		/// The three CRC entries are tagged for one-wire only and take consecutive orders 60, 61
		/// and 62, which keeps them adjacent in the grid.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition EnableCrcCheckMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.EnableCrcCheck,
			MetadataProperties.DisplayName, GT._("Enable CRC Check"),
			MetadataProperties.Hint, GT._("Enable CRC Check"),
			MetadataProperties.PropertyGridOrder, 60,
			PlatformIOMetadataProperties.ValidForProtocols, new[] { OneWireLinkProtocol.Key });
		
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition UsedCrcAlgorithmMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.UsedCrcAlgorithm,
			MetadataProperties.DisplayName, GT._("Used CRC Algorithm"),
			MetadataProperties.Hint, GT._("Used CRC Algorithm"),
			MetadataProperties.PropertyGridOrder, 61,
			PlatformIOMetadataProperties.ValidForProtocols, new[] { OneWireLinkProtocol.Key });
		
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition CrcOffsetMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.CrcOffset,
			MetadataProperties.DisplayName, GT._("CRC Offset"),
			MetadataProperties.Hint, GT._("CRC Offset"),
			MetadataProperties.PropertyGridOrder, 62,
			PlatformIOMetadataProperties.ValidForProtocols, new[] { OneWireLinkProtocol.Key });

		/// <summary>
		/// The two input mask entries, at orders 63 and 64, label group properties; the hex in
		/// their names is label text only, and no parsing is defined in this file.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition InputFilterMaskMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.InputFilterMaskProperty,
			MetadataProperties.DisplayName, GT._("Input filter mask [hex]"),
			MetadataProperties.Hint, GT._("Valid mask used for filtering particular bits in input buffer."),
			MetadataProperties.PropertyGridOrder, 63);

		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition INputExpectedMaskMetadata = MetadataDefinition.Create(
			PlatformIOGroupParameters.InputExpectedMaskProperty,
			MetadataProperties.DisplayName, GT._("Input expected mask [hex]"),
			MetadataProperties.Hint, GT._("Expected mask used for checking filtered part of input buffer (defined by input filter mask)."),
			MetadataProperties.PropertyGridOrder, 64);

		/// <summary>
		/// From here the targets are PlatformIODataPointParameters properties, whose type gets its
		/// own grid group name below; their orders run from Write Offset Gap 20 through Or Mask 26,
		/// and 20 is also used by Data Length on the group parameters.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition WriteOffsetGapMetadata = MetadataDefinition.Create(
			PlatformIODataPointParameters.WriteOffsetGapProperty,
			MetadataProperties.DisplayName, GT._("Write Offset Gap"),
			MetadataProperties.PropertyGridOrder, 20);
		
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition OffsetMetadata = MetadataDefinition.Create(
			PlatformIODataPointParameters.DataOffsetProperty,
			MetadataProperties.DisplayName, GT._("Data Offset (Parser)"),
			MetadataProperties.PropertyGridOrder, 21);

		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition BitOffsetMetadata = MetadataDefinition.Create(
			PlatformIODataPointParameters.BitOffsetProperty,
			MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"),
			MetadataProperties.PropertyGridOrder, 22);

		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition ByteCountMetadata = MetadataDefinition.Create(
			PlatformIODataPointParameters.ByteCountProperty,
			MetadataProperties.DisplayName, GT._("MultiByte Length (Parser)"),
			MetadataProperties.PropertyGridOrder, 23);

		/// <summary>
		/// The property's int type and default are set in PlatformIODataPointParameters; this entry
		/// adds only a label, a hint and order 24.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition ByteOrderMetadata = MetadataDefinition.Create(
			PlatformIODataPointParameters.ByteOrderProperty,
			MetadataProperties.DisplayName, GT._("MultiByte Order (Parser)"),
			MetadataProperties.Hint, GT._("Used byte order (1 is MSB, MultiByte Length is LSB)"),
			MetadataProperties.PropertyGridOrder, 24);
		
		/// <summary>
		/// And Mask (25) and Or Mask (26) both label uint properties that default to 0.
		/// </summary>
		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition AndMaskMetadata = MetadataDefinition.Create(
			PlatformIODataPointParameters.AndMaskProperty,
			MetadataProperties.DisplayName, GT._("And Mask [hex]"),
			MetadataProperties.Hint, GT._("And mask used for combine value with output buffer, offsets corresponds to output buffer"),
			MetadataProperties.PropertyGridOrder, 25);

		[ItemDefinition, Definition(typeof (PropertyDefinitionBase))]
		private static readonly MetadataDefinition OrMaskMetadata = MetadataDefinition.Create(
			PlatformIODataPointParameters.OrMaskProperty,
			MetadataProperties.DisplayName, GT._("Or Mask [hex]"),
			MetadataProperties.Hint, GT._("Or mask used for combine value with output buffer, offsets corresponds to output buffer"),
			MetadataProperties.PropertyGridOrder, 26);

		/// <summary>
		/// The three type entries give each PlatformIO parameter class its own property-grid group
		/// name, keeping device, datapoint and group settings apart.
		/// </summary>
		[ItemDefinition, Definition(typeof (Type))]
		private static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(
			typeof (PlatformIODeviceParameters),
			MetadataProperties.PropertyGridGroupName, GT._("PlatformIO device parameters"));

		[ItemDefinition, Definition(typeof (Type))]
		private static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(
			typeof (PlatformIODataPointParameters),
			MetadataProperties.PropertyGridGroupName, GT._("PlatformIO datapoint parameters"));

		[ItemDefinition, Definition(typeof (Type))]
		private static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(
			typeof (PlatformIOGroupParameters),
			MetadataProperties.PropertyGridGroupName, GT._("PlatformIO group parameters"));

		/// <summary>
		/// Besides a group name, lists the device extensions available for PlatformIOProtocol; the
		/// array holds one OneWireMasterDeviceExtension created once when this static class
		/// initializes, so every read of the list sees that same instance.
		/// </summary>
		[ItemDefinition, Definition(typeof (Type))]
		private static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(
			typeof (PlatformIOProtocol),
			MetadataProperties.PropertyGridGroupName, GT._("PlatformIO protocol parameters"),
			DeviceExtensionMetaProperties.AvailableExtension, new IDeviceExtension[] {new OneWireMasterDeviceExtension()});

		/// <summary>
		/// Gives the OneWireMasterDeviceExtension type a grid group name; the extension's Name
		/// property returns a separate string defined in that class.
		/// </summary>
		[ItemDefinition, Definition(typeof (Type))]
		private static readonly MetadataDefinition oneWireMasterExtensionMetadata = MetadataDefinition.Create(
			typeof (OneWireMasterDeviceExtension),
			MetadataProperties.PropertyGridGroupName, GT._("OneWire Master Extension"));
	}
}
