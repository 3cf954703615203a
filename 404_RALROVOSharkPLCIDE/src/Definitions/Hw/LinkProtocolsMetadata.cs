/*
 * Attaches property-grid presentation metadata to the I2C, 1-Wire and SPI link-protocol types and
 * to their per-device link-parameter types. Each field calls MetadataDefinition.Create with a
 * target, either a Type or a property definition, followed by alternating key and value arguments
 * such as a group name, display name, hint, grid position or writability flag. Type-level entries
 * set the grid group heading for a whole parameter class or supply a dictionary that maps enum
 * values to display labels. Property-level entries each describe one property. Fields are grouped
 * by bus, with the type-level group headings first, and hold no state beyond their initialized
 * values.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Holds only private static readonly fields, so all work here is done by their initializers,
    /// which run as part of type initialization in declaration order. Each field pairs
    /// ItemDefinition with a Definition attribute whose argument follows the kind of target:
    /// typeof(Type) when Create receives a Type, and typeof(PropertyDefinitionBase) when it
    /// receives a property definition. A new entry should keep that pairing. Grid position comes
    /// from the PropertyGridOrder value, not from field order. For the 1-Wire device parameters,
    /// the address is 1, the CRC code 2 and the family code 3, even though the family code is
    /// declared before the CRC code.
    /// </summary>
    internal static class LinkProtocolsMetadata // -----------------------------------------------------------------
    {
        /// <summary>I2C bus type data property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata6 = MetadataDefinition.Create(typeof(I2CLinkProtocol),
            MetadataProperties.PropertyGridGroupName, GT._(@"I2C Bus Parameters"));
        
        /// <summary>I2C bus link parameters metadata</summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition DeviceI2CLinkMeta = MetadataDefinition.Create(
            typeof(DeviceI2CLinkParameters),
            MetadataProperties.PropertyGridGroupName, GT._(@"I2C Bus Link Parameters"));

        /// <summary>1-Wire bus type data property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata7 = MetadataDefinition.Create(typeof(OneWireLinkProtocol),
            MetadataProperties.PropertyGridGroupName, GT._(@"1-Wire Bus Parameters"));

        /// <summary>1-Wire bus link parameters metadata</summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition DeviceOneWireLinkMeta = MetadataDefinition.Create(
            typeof(DeviceOneWireLinkParameters),
            MetadataProperties.PropertyGridGroupName, GT._(@"1-Wire Bus Link Parameters"));

        /// <summary>SPI bus type data property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata8 = MetadataDefinition.Create(typeof(SPILinkProtocol),
            MetadataProperties.PropertyGridGroupName, GT._(@"SPI Bus Parameters"));

        /// <summary>SPI bus link parameters metadata</summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition DeviceSPILinkMeta = MetadataDefinition.Create(
            typeof(DeviceSPILinkParameters),
            MetadataProperties.PropertyGridGroupName, GT._(@"SPI Bus Link Parameters"));


        // -- I2C --

        /// <summary>I2C bus number property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition I2CLinkProtocol_BusNumber_Meatadata = MetadataDefinition.Create(I2CLinkProtocol.BusNumberProperty,
            MetadataProperties.DisplayName, GT._(@"Bus Number"),
            MetadataProperties.Hint, GT._(@"Bus Number"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>I2C bus speed property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition I2CLinkProtocol_BaudRate_Meatadata = MetadataDefinition.Create(I2CLinkProtocol.BaudRateProperty,
            MetadataProperties.DisplayName, GT._(@"Baud Rate"),
            MetadataProperties.Hint, GT._(@"Baud Rate"),
            MetadataProperties.PropertyGridOrder, 2,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>I2C bus addressing mode property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition I2CLinkProtocol_AddressingMode_Meatadata = MetadataDefinition.Create(I2CLinkProtocol.AddressingModeProperty,
            MetadataProperties.DisplayName, GT._(@"Address Mode"),
            MetadataProperties.Hint, GT._(@"Address Mode"),
            MetadataProperties.PropertyGridOrder, 3);

        /// <summary>I2C bus addressing mode property enum type metadata</summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition I2CLinkProtocol_AddressingModeEnum_Meatadata = MetadataDefinition.Create(typeof(I2CAddressingMode),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { I2CAddressingMode.SevenBits, GT._(@"7 Bit") },
                { I2CAddressingMode.TenBits, GT._(@"10 Bit") },
            });

        /// <summary>I2C bus speed mode property enum type metadata</summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition I2CLinkProtocol_BaudRateEnum_Meatadata = MetadataDefinition.Create(typeof(I2CBaudRates),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { I2CBaudRates.Speed100kHz, GT._(@"100 kHz") },
                { I2CBaudRates.Speed400kHz, GT._(@"400 kHz") },
                { I2CBaudRates.Speed1Mbit, GT._(@"1 Mbit") },
            });

        /// <summary>i2c bus device address property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceI2CLinkProtocol_DeviceAddress_Meatadata = MetadataDefinition.Create(DeviceI2CLinkParameters.DeviceAddressProperty,
            MetadataProperties.DisplayName, GT._(@"Device Address"),
            MetadataProperties.Hint, GT._(@"Device Address"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>
        /// Gives each of the three DeviceInitializationType members a display label. Each is keyed
        /// by the enum value boxed as object, because the dictionary is Dictionary&lt;object,
        /// string&gt;. Its target is the enum type itself rather than a property definition, hence
        /// Definition(typeof(Type)). The collection initializer calls Add, so repeating a key would
        /// throw while the class initializes and surface as a TypeInitializationException on first
        /// use of the class. A member left out of the dictionary gets no label entry here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition I2CLinkProtocol_DeviceInitializationTypeEnum_Meatadata = MetadataDefinition.Create(typeof(DeviceInitializationType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { DeviceInitializationType.StartupOnly, GT._(@"Startup Only") },
                { DeviceInitializationType.StartupAndEveryAccess, GT._(@"Startup and Device Access") },
                { DeviceInitializationType.EveryAccessOnly, GT._(@"Only at Device Access") },
            });

        /// <summary>i2c bus device periodic initialization property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceI2CLinkProtocol_PeriodicInitialization_Meatadata = MetadataDefinition.Create(DeviceI2CLinkParameters.PeriodicInitializationProperty,
            MetadataProperties.DisplayName, GT._(@"Periodic Initialization"),
            MetadataProperties.Hint, GT._(@"Device configuration is periodically written into device before every read command"),
            MetadataProperties.PropertyGridOrder, 2);


        /// <summary>i2c bus device - does not use register property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceI2CLinkProtocol_NonRegisterDevice_Meatadata = MetadataDefinition.Create(DeviceI2CLinkParameters.NonRegisterDeviceProperty,
            MetadataProperties.DisplayName, GT._(@"Non-Register Device"),
            MetadataProperties.Hint, GT._(@"Device does not use registers for data access, only raw access available"),
            MetadataProperties.PropertyGridOrder, 3);

        /// <summary>
        /// Describes the initialization-delay property of the I2C device link parameters and places
        /// it fourth in the grid. It follows device address (1), periodic initialization (2) and
        /// non-register device (3), so a new property in this group needs order 5 or a renumbering
        /// of the others. Unlike the device address entry, it passes no IsWritableWhenPrototyped
        /// flag. Its hint text says the delay follows both the initialization data and the group
        /// fixed data.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceI2CLinkProtocol_InitializationDelay_Meatadata = MetadataDefinition.Create(DeviceI2CLinkParameters.InitializationDelayProperty,
            MetadataProperties.DisplayName, GT._(@"Initialization Delay"),
            MetadataProperties.Hint, GT._(@"Delay inserted after initialization or group fixed data sent"),
            MetadataProperties.PropertyGridOrder, 4);

        // -- 1-Wire --

        /// <summary>1-Wire bus number property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition OneWireLinkProtocol_BusNumber_Meatadata = MetadataDefinition.Create(OneWireLinkProtocol.BusNumberProperty,
            MetadataProperties.DisplayName, GT._(@"Bus Number"),
            MetadataProperties.Hint, GT._(@"Bus Number"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.IsWritableWhenPrototyped, true,
            MetadataProperties.HideInPropertyGrid, true);

        /// <summary>1-Wire bus device address property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceOneWireLinkProtocol_DeviceAddress_Meatadata = MetadataDefinition.Create(DeviceOneWireLinkParameters.DeviceAddressProperty,
            MetadataProperties.DisplayName, GT._(@"Device Address [hex]"),
            MetadataProperties.Hint, GT._(@"Device Address (hexadecimal base)"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>1-Wire bus device family code property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceOneWireLinkProtocol_FamilyCode_Meatadata = MetadataDefinition.Create(DeviceOneWireLinkParameters.FamilyCodeProperty,
            MetadataProperties.DisplayName, GT._(@"Family Code [hex]"),
            MetadataProperties.Hint, GT._(@"Family Code (hexadecimal base)"),
            MetadataProperties.PropertyGridOrder, 3);

        /// <summary>1-Wire bus device CRC code property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceOneWireLinkProtocol_CrcCode_Meatadata = MetadataDefinition.Create(DeviceOneWireLinkParameters.CrcCodeProperty,
            MetadataProperties.DisplayName, GT._(@"CRC Code [hex]"),
            MetadataProperties.Hint, GT._(@"CRC Code (hexadecimal base)"),
            MetadataProperties.PropertyGridOrder, 2,
            MetadataProperties.IsWritableWhenPrototyped, true);

        // -- SPI --

        /// <summary>SPI bus number property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition SPILinkProtocol_BusNumber_Meatadata = MetadataDefinition.Create(SPILinkProtocol.BusNumberProperty,
            MetadataProperties.DisplayName, GT._(@"Bus Number"),
            MetadataProperties.Hint, GT._(@"Bus Number"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.IsWritableWhenPrototyped, true);

        /// <summary>SPI bus device chip select property metadata</summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition DeviceSPILinkProtocol_DeviceAddress_Meatadata = MetadataDefinition.Create(DeviceSPILinkParameters.ChipSelectProperty,
            MetadataProperties.DisplayName, GT._(@"Chip Select"),
            MetadataProperties.Hint, GT._(@"Chip Select Used for Access Chip"),
            MetadataProperties.PropertyGridOrder, 1);
    }
}
