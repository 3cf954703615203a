/*
 * Supplies the user-facing text and property grid layout for the EnOcean protocol, device, group
 * and data point settings. There are two kinds of entries. Entries keyed by an enum type carry a
 * LocalizationDictionary that maps each listed value to a label wrapped in GT._ for translation.
 * Entries keyed by a property definition carry a DisplayName and a PropertyGridOrder. The final
 * region gives each EnOcean class a grid group name, and nothing in the class reads these fields:
 * they are marked only by ItemDefinition and Definition attributes, with typeof(System.Type) for
 * type-keyed entries and typeof(PropertyDefinitionBase) for property-keyed ones.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// A static class cannot be instantiated, so every entry lives in a static readonly field that
    /// is initialized once.
    /// </summary>
    internal static class EnoceanMetadata
    {
        #region protocol metadata

        /// <summary>
        /// Labels the two protocol versions; ESP2 is the default of
        /// EnoceanProtocol.ProtocolTypeProperty.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition ProtocolTypeEnumMetadata = MetadataDefinition.Create(typeof(EnoceanProtocolType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { EnoceanProtocolType.ESP2,        GT._("ESP Version 2") },
                { EnoceanProtocolType.ESP3,        GT._("ESP Version 3") },
            });

        /// <summary>
        /// This is the only protocol-level property, placed at grid order 10.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ProtocolTypeMetadata = MetadataDefinition.Create(EnoceanProtocol.ProtocolTypeProperty,
            MetadataProperties.DisplayName, GT._("Protocol Type"),
            MetadataProperties.PropertyGridOrder, 10);

        #endregion

        #region Device parameters metadata

        /// <summary>
        /// Shown as "Sensor ID"; it is the only entry here that sets IsWritableWhenPrototyped, to
        /// true, and the other property entries leave it unset.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition IdNumberMetadata = MetadataDefinition.Create(EnoceanDeviceParameters.IdNumberProperty,
            MetadataProperties.DisplayName, GT._("Sensor ID"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.IsWritableWhenPrototyped, true);

        #endregion

        #region Data point parameters metadata

        /// <summary>
        /// Labels Event and RemoteProcedureCall for the group's ActionProperty.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition ActionEnumMetadata = MetadataDefinition.Create(typeof(EnoceanAction),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { EnoceanAction.Event,   GT._("Event") },
                { EnoceanAction.RemoteProcedureCall,     GT._("Remote Procedure Call") },
            });

        /// <summary>
        /// This entry sits in the data point region, yet it and the next two describe
        /// EnoceanGroupParameters properties; grid orders 13, 15 and 20 keep action, telegram type
        /// and RPS type in that order.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ActionMetadata = MetadataDefinition.Create(EnoceanGroupParameters.ActionProperty,
            MetadataProperties.DisplayName, GT._("Action"),
            MetadataProperties.PropertyGridOrder, 13);



        /// <summary>
        /// Four telegram types get labels; the RPS subtype is chosen separately through
        /// RpsTypeProperty.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition TelegramTypeEnumMetadata = MetadataDefinition.Create(typeof(EnoceanTelegramType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { EnoceanTelegramType.RPS,       GT._("RPS - Repeated Switch Communication") },
                { EnoceanTelegramType.OneBS,     GT._("1BS - One Byte Status") },
                { EnoceanTelegramType.FourBS,    GT._("4BS - Four Bytes Status") },
                { EnoceanTelegramType.VLD,       GT._("VLD - Variable Length Data") },
            });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition TelegramTypeMetadata = MetadataDefinition.Create(EnoceanGroupParameters.TelegramTypeProperty,
            MetadataProperties.DisplayName, GT._("Telegram Type"),
            MetadataProperties.PropertyGridOrder, 15);



        /// <summary>
        /// Seven RPS subtypes: ERP1 values are shown without a suffix and ERP2 values with " ERP2",
        /// while Detectors has a single value.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition EnoceanRpsTypeEnumMetadata = MetadataDefinition.Create(typeof(EnoceanRpsType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { EnoceanRpsType.ButtonERP1,        GT._("Buttons") },
                { EnoceanRpsType.ButtonERP2,    GT._("Buttons ERP2") },
                { EnoceanRpsType.KeyCardERP1,        GT._("KeyCard") },
                { EnoceanRpsType.KeyCardERP2,    GT._("KeyCard ERP2") },
                { EnoceanRpsType.Detectors,       GT._("Detectors") },
                { EnoceanRpsType.WindowHandleERP1,   GT._("Window Handle") },
                { EnoceanRpsType.WindowHandleERP2,GT._("Window Handle ERP2") },
            });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RpsTypeMetadata = MetadataDefinition.Create(EnoceanGroupParameters.RpsTypeProperty,
            MetadataProperties.DisplayName, GT._("RPS Telegram Type"),
            MetadataProperties.PropertyGridOrder, 20);



        /// <summary>
        /// Shares order 20 with the group's RpsType but belongs to EnoceanDataPointParameters.
        /// Within the data point properties it comes first, ahead of the parser settings at 21 to
        /// 24 and the button at 25.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition WriteOffsetGapMetadata = MetadataDefinition.Create(EnoceanDataPointParameters.WriteOffsetGapProperty,
            MetadataProperties.DisplayName, GT._("Write Offset Gap"),
            MetadataProperties.PropertyGridOrder, 20);

        /// <summary>
        /// The four "(Parser)" entries run from 21 to 24 in the order data offset, bit offset, byte
        /// count, byte order; keep the numbers ascending when inserting another one.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition OffsetMetadata = MetadataDefinition.Create(EnoceanDataPointParameters.DataOffsetProperty,
            MetadataProperties.DisplayName, GT._("Data Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 21);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition BitOffsetMetadata = MetadataDefinition.Create(EnoceanDataPointParameters.BitOffsetProperty,
            MetadataProperties.DisplayName, GT._("Bit Offset (Parser)"),
            MetadataProperties.PropertyGridOrder, 22);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ByteCountMetadata = MetadataDefinition.Create(EnoceanDataPointParameters.ByteCountProperty,
            MetadataProperties.DisplayName, GT._("MultiByte Length (Parser)"),
            MetadataProperties.PropertyGridOrder, 23);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition ByteOrderMetadata = MetadataDefinition.Create(EnoceanDataPointParameters.ByteOrderProperty,
            MetadataProperties.DisplayName, GT._("MultiByte Order (Parser)"),
            MetadataProperties.PropertyGridOrder, 24);



        /// <summary>
        /// Labels the four buttons, A0, A1, B0 and B1; the data point RpsButtonProperty starts on
        /// Button A1.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition EnoceanRpsButtonEnumMetadata = MetadataDefinition.Create(typeof(EnoceanRpsButton),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                { EnoceanRpsButton.ButtonA0,       GT._("Button A0") },
                { EnoceanRpsButton.ButtonA1,       GT._("Button A1") },
                { EnoceanRpsButton.ButtonB0,       GT._("Button B0") },
                { EnoceanRpsButton.ButtonB1,       GT._("Button B1") },
            });

        /// <summary>
        /// Order 25 places the button last among the data point properties.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition RpsButtonMetadata = MetadataDefinition.Create(EnoceanDataPointParameters.RpsButtonProperty,
            MetadataProperties.DisplayName, GT._("Button"),
            MetadataProperties.PropertyGridOrder, 25);

        #endregion

        #region Entities

        /// <summary>
        /// Each EnOcean parameter class below gets its own grid group name; these four entries are
        /// keyed by class type rather than by property.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(typeof(EnoceanDeviceParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Enocean device parameters"));


        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(typeof(EnoceanDataPointParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Enocean datapoint parameters"));


        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(typeof(EnoceanGroupParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Enocean group parameters"));

        /// <summary>
        /// Grid group for EnoceanProtocol, which holds its ProtocolTypeProperty.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        private static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(typeof(EnoceanProtocol),
            MetadataProperties.PropertyGridGroupName, GT._("Enocean protocol parameters"));


        #endregion
    }
}
