/*
 * Declares the display metadata for the Kbus terminal model. This covers localized names for four
 * enums; the captions, hints, grid order and prototype editability of device, protocol, group and
 * datapoint properties; and a property grid group name for each parameter type. Every entry is a
 * static readonly MetadataDefinition built by MetadataDefinition.Create from a target, either a
 * Type or a property definition, followed by alternating key and value arguments. Each field
 * carries ItemDefinition and a Definition attribute naming Type or PropertyDefinitionBase as the
 * kind of target it describes. No member of the class reads these fields itself. All visible text
 * goes through GT._ while the static fields are initialized.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;

using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	/// <summary>
	/// Holds only private static fields; their attributes and initializers are the whole content,
	/// so adding an entry means adding another attributed field of the same shape.
	/// </summary>
	static class KbusMetadata
	{
        /// <summary>
        /// Labels the three KbusTerminalCompare values, ordered from the loosest match (type only)
        /// to the strictest (type, variant and series); the dictionary is typed object to string,
        /// so the enum values are stored boxed as keys.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition TerminalCompareEnum_Meatadata = MetadataDefinition.Create(typeof(KbusTerminalCompare),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { KbusTerminalCompare.OnlyType, GT._("Only By Type") },
                { KbusTerminalCompare.TypeVariant, GT._("By Type and Variant") },
                { KbusTerminalCompare.TypeVariantSeries, GT._("By Type, Variant and Series") }
            });

        /// <summary>
        /// Targets a KbusProtocol property, not a device parameter, so its order 10 counts within
        /// the protocol group and does not clash with the device position entry below; it is one of
        /// the two entries here left writable when prototyped.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition TerminalValidationMethodPropertyMetadata =
            MetadataDefinition.Create(KbusProtocol.TerminalValidationMethodProperty,
                MetadataProperties.DisplayName, GT._("Terminal Validation Method"),
                MetadataProperties.PropertyGridOrder, 10,
                MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// The other property kept writable when prototyped; every remaining device parameter
        /// passes false. Order 10 is the lowest among the KbusDeviceParameters entries, which run
        /// 10 through 160.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DevicePositionOnBusPropertyMetadata = MetadataDefinition.Create(KbusDeviceParameters.PositionOnBusProperty,
                                                                                                  MetadataProperties.DisplayName, GT._("Device Position on Bus"),
                                                                                                  MetadataProperties.PropertyGridOrder, 10,
                                                                                                  MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Gives a label to each of the six KbusDeviceType values, including Special and Virtual;
        /// the four I/O kinds get plural captions such as "Analog Inputs".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition KbusDeviceTypeEnum_Meatadata = MetadataDefinition.Create(typeof(KbusDeviceType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { KbusDeviceType.AnalogInput, GT._("Analog Inputs") },
                { KbusDeviceType.AnalogOutput, GT._("Analog Outputs") },
                { KbusDeviceType.DigitalInput, GT._("Digital Inputs") },
                { KbusDeviceType.DigitalOutput, GT._("Digital Outputs") },
                { KbusDeviceType.Special, GT._("Special") },
                { KbusDeviceType.Virtual, GT._("Virtual") }
            });

        /// <summary>
        /// Order 20 follows the bus position (10) and precedes the type ID (30); the false flag
        /// fixes the value once the item is prototyped.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceTypePropertyMetadata = MetadataDefinition.Create(KbusDeviceParameters.DeviceTypeProperty,
            MetadataProperties.DisplayName, GT._("Device Type"),
            MetadataProperties.PropertyGridOrder, 20,
            MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// Order 30 puts the numeric type ID right after the device type and before series and
        /// variant at 32 to 36.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceTypeIdPropertyMetadata = MetadataDefinition.Create(KbusDeviceParameters.DeviceTypeIdProperty,
            MetadataProperties.DisplayName, GT._("Device Type ID"),
            MetadataProperties.PropertyGridOrder, 30,
            MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// UnknownOrDontCare has its own label, so a series that is not set still shows readable
        /// text next to the two named series.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition KbusSeriesEnum_Meatadata = MetadataDefinition.Create(typeof(KbusSeries),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { KbusSeries.UnknownOrDontCare, GT._("Unknown or don't care") },
                { KbusSeries.Series750, GT._("Series 750") },
                { KbusSeries.Series753, GT._("Series 753") }
            });

        /// <summary>
        /// Order 32 takes the gap between the type ID (30) and the variant entries (34 and 36).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceSeriesPropertyMetadata =
            MetadataDefinition.Create(KbusDeviceParameters.DeviceSeriesProperty,
                MetadataProperties.DisplayName, GT._("Device series"),
                MetadataProperties.PropertyGridOrder, 32,
                MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// Order 36 places this extended variant after DeviceVariant2 (34), even though it is
        /// declared first; the order number, not declaration order, sets the position.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceVariantPropertyMetadata =
            MetadataDefinition.Create(KbusDeviceParameters.DeviceVariantProperty,
                MetadataProperties.DisplayName, GT._("Device variant - Extended"),
                MetadataProperties.PropertyGridOrder, 36,
                MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// With order 34 this entry sits between the series (32) and the extended variant (36) in
        /// the numbering; its caption states the range 0..8 only as text, and nothing here enforces
        /// it.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceVariant2PropertyMetadata =
            MetadataDefinition.Create(KbusDeviceParameters.DeviceVariant2Property,
                MetadataProperties.DisplayName, GT._("Device variant (0..8)"),
                MetadataProperties.PropertyGridOrder, 34,
                MetadataProperties.IsWritableWhenPrototyped, false);

		/// <summary>
		/// Order 80 leaves a wide gap after the identity entries ending at 36, so the in and out
		/// area sizes (80, 90) form their own block.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition DataInAreaSizePropertyMetadata = MetadataDefinition.Create(KbusDeviceParameters.DataInAreaSizeProperty,
																							 MetadataProperties.DisplayName, GT._("Data-in Area Size"),
																							 MetadataProperties.PropertyGridOrder, 80,
			                                                                                 MetadataProperties.IsWritableWhenPrototyped, false);
		
		/// <summary>
		/// Order 90 follows the data-in size directly, so the two area sizes stay adjacent.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition DataOutAreaSizePropertyMetadata = MetadataDefinition.Create(KbusDeviceParameters.DataOutAreaSizeProperty,
																							  MetadataProperties.DisplayName, GT._("Data-out Area Size"),
																							  MetadataProperties.PropertyGridOrder, 90,
			                                                                                  MetadataProperties.IsWritableWhenPrototyped, false);

		/// <summary>
		/// One of three device entries hidden from the property grid (with raw channel spacing and
		/// process image format); it still receives an order and a hint, which take effect only if
		/// the hide flag is removed.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition HighLevelApiPropertyMetadata = 
            MetadataDefinition.Create(KbusDeviceParameters.HighLevelApiProperty,
                                      MetadataProperties.DisplayName, GT._("High Level API"),
                                      MetadataProperties.Hint, GT._("Terminal is using modified process image"),
                                      MetadataProperties.PropertyGridOrder, 100,
                                      MetadataProperties.IsWritableWhenPrototyped, false,
                                      MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Order 110 comes after the hidden high level API entry (100), so among visible entries it
        /// follows the data-out size directly.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PasswordForRegCommPropertyMetadata =
            MetadataDefinition.Create(KbusDeviceParameters.PasswordForRegisterCommunicationProperty,
                                      MetadataProperties.DisplayName, GT._("Password For Register Communication"),
                                      MetadataProperties.PropertyGridOrder, 110,
                                      MetadataProperties.IsWritableWhenPrototyped, false);


        /// <summary>
        /// Labels the three KbusDiagnostics sources: none, the status byte, or register 36; the
        /// register number appears as plain caption text.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition KbusDiagnosticsEnum_Meatadata = MetadataDefinition.Create(typeof(KbusDiagnostics),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { KbusDiagnostics.None, GT._("None") },
                { KbusDiagnostics.StatusByte, GT._("Status byte") },
                { KbusDiagnostics.Register36, GT._("Register 36") }
            });

        /// <summary>
        /// Order 115 sits between the password (110) and channel count (120), so the diagnostics
        /// source shows next to register communication settings.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DiagnosticsSourcePropertyMetadata =
            MetadataDefinition.Create(KbusDeviceParameters.DiagnosticsSourceProperty,
                                        MetadataProperties.DisplayName, GT._("Diagnostics Source"),
                                        MetadataProperties.PropertyGridOrder, 115,
                                        MetadataProperties.IsWritableWhenPrototyped, false);

		/// <summary>
		/// Order 120 starts the channel layout block that continues with the hidden spacing (130)
		/// and process image format (140) entries.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition ChannelCountPropertyMetadata = MetadataDefinition.Create(KbusDeviceParameters.ChannelCountProperty,
																						   MetadataProperties.DisplayName, GT._("Channel Count"),
																						   MetadataProperties.PropertyGridOrder, 120,
                                                                                           MetadataProperties.IsWritableWhenPrototyped, false);
		
		/// <summary>
		/// Hidden from the grid like the high level API entry; its hint is kept so the caption
		/// explains the value if the entry is shown.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition RawChannelSpacingPropertyMetadata = MetadataDefinition.Create(KbusDeviceParameters.RawChannelSpacingProperty,
																								MetadataProperties.DisplayName, GT._("Channel Spacing in Data Area"),
			                                                                                    MetadataProperties.Hint, GT._("Channel spacing in terminal data area (probably 3 bytes)"),
																								MetadataProperties.PropertyGridOrder, 130,
                                                                                                MetadataProperties.IsWritableWhenPrototyped, false,
                                                                                                MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Hidden and read-only when prototyped, so this process image format has no visible editor
        /// in the grid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PiFormatPropertyMetadata =
            MetadataDefinition.Create(KbusDeviceParameters.PiFormatProperty,
                MetadataProperties.DisplayName, GT._("Process Image Format"),
                MetadataProperties.PropertyGridOrder, 140,
                MetadataProperties.IsWritableWhenPrototyped, false,
                MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Missing and None are separate keys with separate labels; the other four split on pin
        /// count (2 or 3) and on side (both or right only).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition KbusPowerContactsTypeEnum_Meatadata = MetadataDefinition.Create(typeof(KbusPowerContacts),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { KbusPowerContacts.Missing, GT._("Missing") },
                { KbusPowerContacts.None, GT._("None") },
                { KbusPowerContacts.TwoPinBoth, GT._("2-Pin Both sides") },
                { KbusPowerContacts.ThreePinBoth, GT._("3-Pin Both sides") },
                { KbusPowerContacts.TwoPinRight, GT._("2-Pin Right side") },
                { KbusPowerContacts.ThreePinRight, GT._("3-Pin Right side") }
            });

        /// <summary>
        /// Order 150 places power contacts after the hidden process image format entry (140) and
        /// before power consumption (160).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PowerContactsPropertyMetadata =
            MetadataDefinition.Create(KbusDeviceParameters.PowerContactsProperty,
                MetadataProperties.DisplayName, GT._("Power Contacts"),
                MetadataProperties.PropertyGridOrder, 150,
                MetadataProperties.IsWritableWhenPrototyped, false);

        /// <summary>
        /// The sign rule lives only in the hint: by it, -200 reads as a 200 mA supply and 200 as a
        /// 200 mA load; nothing here checks the sign.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition PowerConsumptionPropertyMetadata =
            MetadataDefinition.Create(KbusDeviceParameters.PowerConsumptionInMaProperty,
                MetadataProperties.DisplayName, GT._("Power Consumption"),
                MetadataProperties.Hint, GT._("Terminal power consumption in miliamperes. Negative value means supply, positive means load."),
                MetadataProperties.PropertyGridOrder, 160,
                MetadataProperties.IsWritableWhenPrototyped, false);

		/// <summary>
		/// Targets KbusGroupParameters, so order 10 counts within the group section; the read-group
		/// restriction is stated only in the hint and is not enforced by this metadata.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition AppendTerminalDiagnosticsPropertyMetadata = 
            MetadataDefinition.Create(KbusGroupParameters.AppendTerminalDiagnosticsProperty,
                                      MetadataProperties.DisplayName, GT._("Append Terminal Diagnostics"),
                                      MetadataProperties.Hint, GT._("Append terminal diagnostics after group data (this is valid only for read groups)"),
			                          MetadataProperties.PropertyGridOrder, 10,
                                      MetadataProperties.IsWritableWhenPrototyped, false);
		

		/// <summary>
		/// Datapoint entries use their own numbering 10 to 40, so data offset comes first, then bit
		/// offset, byte order and byte count.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition DataOffsetPropertyMetadata = MetadataDefinition.Create(KbusDataPointParameters.DataOffsetProperty,
																						 MetadataProperties.DisplayName, GT._("Data Offset") ,
																						 MetadataProperties.PropertyGridOrder, 10,
                                                                                         MetadataProperties.IsWritableWhenPrototyped, false);

		/// <summary>
		/// Order 20 keeps bit offset next to data offset, since a datapoint position is read as a
		/// byte offset plus a bit offset.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition BitOffsetPropertyMetadata = MetadataDefinition.Create(KbusDataPointParameters.BitOffsetProperty,
																						MetadataProperties.DisplayName, GT._("Bit Offset") ,
																						MetadataProperties.PropertyGridOrder, 20,
                                                                                        MetadataProperties.IsWritableWhenPrototyped, false);

		/// <summary>
		/// Order 30 puts byte order between the position fields and the byte count.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition ByteOrderPropertyMetadata = MetadataDefinition.Create(KbusDataPointParameters.ByteOrderProperty,
																						MetadataProperties.DisplayName, GT._("Byte Order") ,
																						MetadataProperties.PropertyGridOrder, 30,
                                                                                        MetadataProperties.IsWritableWhenPrototyped, false);

		/// <summary>
		/// Order 40 ends the datapoint block; like all datapoint entries it is read-only once
		/// prototyped.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition ByteCountPropertyMetadata = MetadataDefinition.Create(KbusDataPointParameters.ByteCountProperty,
																						MetadataProperties.DisplayName, GT._("Byte Count") ,
																						MetadataProperties.PropertyGridOrder, 40,
                                                                                        MetadataProperties.IsWritableWhenPrototyped, false);

		/// <summary>
		/// A type-level entry: instead of a caption, it gives the group name under which the
		/// KbusDeviceParameters properties appear.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(typeof(KbusDeviceParameters),
																					   MetadataProperties.PropertyGridGroupName, GT._("Kbus device parameters"));

		/// <summary>
		/// Groups the four datapoint properties above under one heading.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(typeof(KbusDataPointParameters),
																				MetadataProperties.PropertyGridGroupName, GT._("Kbus datapoint parameters"));

		/// <summary>
		/// Groups the group parameters; in this class that group has only the append-diagnostics
		/// entry.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(typeof(KbusGroupParameters),
																					  MetadataProperties.PropertyGridGroupName, GT._("Kbus group parameters"));

		/// <summary>
		/// Besides the group name, it lists the device extensions available to KbusProtocol. The
		/// array holds one SerialPortDeviceExtension, created once during static initialization and
		/// held by this definition.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(typeof(KbusProtocol),
			MetadataProperties.PropertyGridGroupName, GT._("Kbus protocol parameters"),
			DeviceExtensionMetaProperties.AvailableExtension, new IDeviceExtension[] { new SerialPortDeviceExtension() });


        /// <summary>
        /// Sets only a group name for KbusLinkProtocol and passes no AvailableExtension entry,
        /// unlike the KbusProtocol definition above.
        /// </summary>
        [ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition LinkProtocolMetadata = MetadataDefinition.Create(typeof(KbusLinkProtocol), MetadataProperties.PropertyGridGroupName, GT._("Kbus link protocol parameters"));
	}
}
