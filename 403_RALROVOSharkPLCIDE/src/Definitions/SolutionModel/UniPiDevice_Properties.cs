/*
 * Declares the typed settings that the solution model can hold for UniPi hardware, each built once
 * by PropertyDefinitions.DefineSimple from a key string and a default value. The Definition
 * attribute splits them into two scopes. "device" covers whole-module settings: PWM, watchdog,
 * module address and RS-485 line. "datapoint" covers per-channel settings: analog type, direct
 * switch, debounce and default values. The class has no methods and reads or writes no values. Its
 * static readonly fields describe only a key, a type and a default, and are set up once when the
 * class is first used.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Static holder, so callers use the definition fields directly and never create an instance.
    /// Each key is "UniPi.Assignable." followed by the field's own name, but the key is a separate
    /// literal. Renaming a field therefore leaves its key unchanged, and a new field needs its key
    /// written by hand. Several defaults are worked values rather than zero: each watchdog timeout
    /// is TimeSpan.FromSeconds(2.5), which is 2500 ms, debounce is 5 ms, and the module address is
    /// 15.
    /// </summary>
    public static class UniPiDevice_Properties
    {

        /// <summary>
        /// Unlike every other field here, this is a plain lowercase string with no ItemDefinition
        /// or Definition attribute, so it is not a property definition. Nothing in this class reads
        /// it.
        /// </summary>
        public static readonly string UniPiString = "unipitechnology";

        /// <summary>
        /// UniPi PWM Prescale setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<uint> UniPiPwmPrescale = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiPwmPrescale", 0U);
        /// <summary>
        /// UniPi PWM Cycle setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<uint> UniPiPwmCycle = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiPwmCycle", 0U);

        /// <summary>
        /// UniPi WDT Enable1 setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> UniPiWdtEnable1 = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiWdtEnable1", false);

        /// <summary>
        /// UniPi WDT Enable2 setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> UniPiWdtEnable2 = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiWdtEnable2", false);

        /// <summary>
        /// UniPi WDT Enable3 setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> UniPiWdtEnable3 = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiWdtEnable3", false);

        /// <summary>
        /// UniPi WDT Timeout1 setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimeSpan> UniPiWdtTimeout1 = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiWdtTimeout1", TimeSpan.FromSeconds(2.5));

        /// <summary>
        /// UniPi WDT Timeout2 setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimeSpan> UniPiWdtTimeout2 = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiWdtTimeout2", TimeSpan.FromSeconds(2.5));

        /// <summary>
        /// UniPi WDT Timeout3 setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimeSpan> UniPiWdtTimeout3 = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiWdtTimeout3", TimeSpan.FromSeconds(2.5));

        /// <summary>
        /// UniPi AnalogType setting
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<UniPiNeuron2VC2RAnalogTypeEnum> UniPiAnalogType = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiAnalogType", UniPiNeuron2VC2RAnalogTypeEnum.Voltage_0_10V);
        /// <summary>
        /// Datapoint-scoped analog type for a second channel kind, with its own key and enum type,
        /// UniPiNeuronVCAnalogTypeEnum, separate from UniPiAnalogType above. Both default to a
        /// member named Voltage_0_10V, but the two enums are distinct types. A value stored under
        /// one key cannot be assigned to the other without conversion.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<UniPiNeuronVCAnalogTypeEnum> UniPiAnalogTypeUI = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiAnalogTypeUI", UniPiNeuronVCAnalogTypeEnum.Voltage_0_10V);
        /// <summary>
        /// Third analog-type variant, typed with UniPiNeuronVCRMeasAnalogTypeEnum and stored under
        /// its own key. Like the two above it, it defaults to that enum's Voltage_0_10V member. Its
        /// key and its enum are kept apart from the other two analog-type definitions, so each of
        /// the three is set on its own.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<UniPiNeuronVCRMeasAnalogTypeEnum> UniPiAnalogTypeUIRMeasure = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiAnalogTypeUIRMeasure", UniPiNeuronVCRMeasAnalogTypeEnum.Voltage_0_10V);

        /// <summary>
        /// UniPi DirectSwitch setting
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<UniPiNeuronDirectSwitchEnum> UniPiDirectSwitch = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiDirectSwitch", UniPiNeuronDirectSwitchEnum.Disabled);

        /// <summary>
        /// UniPi Debounce setting
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<TimeSpan> UniPiDebounce = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiDebounce", TimeSpan.FromMilliseconds(5));

        /// <summary>
        /// UniPi DefaultBool setting
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> UniPiDefaultBool = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiDefaultBool", false);

        /// <summary>
        /// UniPi DefaultUint16 setting
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<ushort> UniPiDefaultUint16 = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiDefaultUint16", (ushort)0);

        /// <summary>
        /// UniPi DefaultFloat setting
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<float> UniPiDefaultFloat = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiDefaultFloat", 0f);

        /// <summary>
        /// UniPi SW Address setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<byte> UniPiModuleSwAddress = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiModuleSwAddress", (byte)15);

        /// <summary>
        /// UniPi RS-485 Baudrate setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<UniPiExtensionBaudrateEnum> UniPiExtensionBaudrate = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiExtensionBaudrate", UniPiExtensionBaudrateEnum.Br19200);

        /// <summary>
        /// UniPi RS-485 Parity setting
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<UniPiExtensionParityEnum> UniPiExtensionParity = PropertyDefinitions.DefineSimple
            ("UniPi.Assignable.UniPiExtensionParity", UniPiExtensionParityEnum.None);
    }
}
