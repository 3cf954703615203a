/*
 * Decides where the two UniPi commands appear in the context menu and declares value sets for
 * UniPi analog modes, direct switching and extension serial settings. Both predicates extend a
 * Modbus base predicate with a check over the menu contexts. The detect entry is gated on serial
 * Modbus channels and the configure entry on UniPi-made Modbus devices. Several enums use
 * explicit, non-contiguous integers, so values must be handled by member rather than by position.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.Hw;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System;

    public static class UniPiModbusPredicates
    {
        private static Func<object, bool> m_UniPiManufacturer = delegate (object x) {
            Item item = x as Item;
            // Only Item contexts can pass; the id is lowercased before comparing, so a match needs
            // UniPiString itself to be lowercase.
            return ((item != null) && (DevicePrototypeProperties.ManufacturerIdProperty.Get(item).ToLowerInvariant() == UniPiDevice_Properties.UniPiString));
        };
        public static MenuEnumerablePredicate predUniPiModbusDevice = ModbusPredicates.AllModbusDevice & PredicateSources.Contexts.All(m_UniPiManufacturer);
        private static Func<object, bool> m_SerialLinkProtocol = delegate (object x) {
            // Reads the link protocol from any context without an Item cast and accepts only the
            // serial line protocol key.
            return (ChannelProperties.LinkProtocol.Get(x) == SerialLineLinkProtocol.Key);
        };
        public static MenuEnumerablePredicate predModbusSerialChannel = ModbusPredicates.AllModbusChannel & PredicateSources.Contexts.All(m_SerialLinkProtocol);
    }

    internal static class MainMenu
    {
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_UniPiDetectionMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, new string[] { "UniPi modules detect" }), UniPiModbusCommands.UniPiDetectModules, GT._("UniPi - Modules autodetect"), new MenuEnumerablePredicate[] { UniPiModbusPredicates.predModbusSerialChannel });
        /// <summary>
        /// Same context-menu section as the detect entry, but gated on predUniPiModbusDevice
        /// instead of the serial-channel predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Context)]
        private static readonly MenuPartDefinition m_Context_UniPiConfigureModuleMenuItem = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, new string[] { "UniPi configure module" }), UniPiModbusCommands.UniPiConfigureModule, GT._("UniPi - Configure module"), new MenuEnumerablePredicate[] { UniPiModbusPredicates.predUniPiModbusDevice });
    }
}

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel {
    using System;

    public enum UniPiNeuronVCAnalogTypeEnum
    {
        Voltage_0_10V,
        Current_0_20mA
    }

    public enum UniPiNeuronVCRMeasAnalogTypeEnum
    {
        Voltage_0_10V,
        Current_0_20mA,
        /// <summary>
        /// The explicit 3 leaves 2 without a member, so casting a raw 2 yields an unnamed value.
        /// </summary>
        Resistance_Measurement_2000Ohm = 3
    }

    public enum UniPiNeuron2VC2RAnalogTypeEnum
    {
        Off,
        Voltage_0_10V,
        Voltage_0_2V5,
        Current_0_20mA,
        Resistance_3W_1960Ohm,
        Resistance_2W_100kOhm
    }

    public enum UniPiNeuronDirectSwitchEnum
    {
        Disabled,
        Copy,
        CopyInvert,
        Toggle
    }

    public enum UniPiExtensionBaudrateEnum
    {
        Br2400 = 11,
        Br4800 = 12,
        Br9600 = 13,
        Br19200 = 14,
        Br38400 = 15,
        /// <summary>
        /// Values jump from 15 to 0x1001, so a rate cannot be reached by incrementing the
        /// underlying number.
        /// </summary>
        Br57600 = 0x1001,
        Br115200 = 0x1002
    }

    public enum UniPiExtensionParityEnum
    {
        None = 0,
        Even = 1,
        Odd = 3
    }
}
