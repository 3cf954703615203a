/*
 * Declares a fixed set of typed PlatformIO properties, each pairing a string key with a default
 * value through PropertyDefinitions.DefineSimple. Each field carries ItemDefinition plus a
 * Definition tag of "datapoint", "device" or "group", which sorts the entries into three sets. The
 * fields are static readonly, so each definition is built once, when the class is first
 * initialised, and that single instance is shared by every reader.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// The class is static and holds only these definitions; the generic type of each field
    /// (ushort, byte, uint, bool or an enum) fixes what values it can store.
    /// </summary>
    public static class PlatformIO_Properties
    {
        /// <summary>
        /// The second argument to DefineSimple is the default, so a pin direction starts as Output.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<PlatformIOPinDirection> PinDirection = PropertyDefinitions.DefineSimple<PlatformIOPinDirection>(
            "DataPoint.Assignable.PinDirection",
            PlatformIOPinDirection.Output);

        /// <summary>
        /// Because the field is a ushort, a channel number ranges from 0 to 65535, with a default
        /// of 0.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<ushort> Channel = PropertyDefinitions.DefineSimple<ushort>(
            "DataPoint.Assignable.Channel",
            0);


        /// <summary>
        /// The default conversion mode is OneShot.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<PlatformIOConversionMode> ConversionMode = PropertyDefinitions.DefineSimple<PlatformIOConversionMode>(
            "DataPoint.Assignable.ConversionMode",
            PlatformIOConversionMode.OneShot);

        /// <summary>
        /// The key ends in the enum's type name, PlatformIOMpc342xSampleRate, not the field name,
        /// so any lookup by key must use that exact string.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<PlatformIOMpc342xSampleRate> Mpc342xSampleRateMode = PropertyDefinitions.DefineSimple<PlatformIOMpc342xSampleRate>(
            "DataPoint.Assignable.PlatformIOMpc342xSampleRate",
            PlatformIOMpc342xSampleRate.Rate240_12b);

        /// <summary>
        /// This property is separate from PinIOTypeSimple further down, which is device-tagged,
        /// uses its own enum and defaults to PullUp rather than Floating.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<PlatformIOPinIOType> PinIOType = PropertyDefinitions.DefineSimple<PlatformIOPinIOType>(
            "DataPoint.Assignable.PlatformIOPinIOType",
            PlatformIOPinIOType.Floating);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<PlatformIOPinFunction> PinFunction = PropertyDefinitions.DefineSimple<PlatformIOPinFunction>(
            "DataPoint.Assignable.PlatformIOPinFunction",
            PlatformIOPinFunction.Gpio);

        /// <summary>
        /// A uint has no null, so the default of 0 is a stored value and cannot mark an unset
        /// frequency.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<uint> PwmFrequency = PropertyDefinitions.DefineSimple<uint>(
            "DataPoint.Assignable.PlatformIOPWMFrequency", 0);

        /// <summary>
        /// As a byte, the PWM resolution can hold only 0 to 255.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<byte> PwmResolution = PropertyDefinitions.DefineSimple<byte>(
            "DataPoint.Assignable.PlatformIOPWMResolution", 0);

        /// <summary>
        /// This starts the device-tagged entries, but their keys still begin with
        /// "DataPoint.Assignable", so the key prefix and the Definition tag need not agree.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> AutoIncrement = PropertyDefinitions.DefineSimple<bool>(
            "DataPoint.Assignable.PlatformIOAutoIncrement", false);

        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> SleepMode = PropertyDefinitions.DefineSimple<bool>(
            "DataPoint.Assignable.PlatformIOSleepMode", false);

        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> Invert = PropertyDefinitions.DefineSimple<bool>(
            "DataPoint.Assignable.PlatformIOInvert", false);

        /// <summary>
        /// The key ends in "PlatformIOTypeSimple", which differs from the field name
        /// PinIOTypeSimple.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<PlatformIOPinIOTypeSimple> PinIOTypeSimple = PropertyDefinitions.DefineSimple<PlatformIOPinIOTypeSimple>(
            "DataPoint.Assignable.PlatformIOTypeSimple",
            PlatformIOPinIOTypeSimple.PullUp);

        /// <summary>
        /// A byte value from 0 to 255, defaulting to 0.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<byte> Pca9685OutNE = PropertyDefinitions.DefineSimple<byte>("DataPoint.Assignable.Pca9685OutNE", 0);

        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<byte> Prescaler = PropertyDefinitions.DefineSimple<byte>(
            "DataPoint.Assignable.Prescaler", 0);

        /// <summary>
        /// This entry is data-point tagged again, placed after the device block, and is a uint that
        /// defaults to 0.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<uint> OutputOnTime = PropertyDefinitions.DefineSimple<uint>("DataPoint.Assignable.OutputOnTime", 0);

        /// <summary>
        /// The group-tagged entries switch to a "Group.Assignable" key prefix.
        /// </summary>
        [ItemDefinition]
        [Definition("group")]
        public static readonly PropertyDefinitionBase<uint> BufferInitializationValue = PropertyDefinitions.DefineSimple<uint>("Group.Assignable.BufferInitializationValue", 0);

        /// <summary>
        /// UsintParameter through UsintParameter4 are four byte slots that differ only in the
        /// suffix of their keys.
        /// </summary>
        [ItemDefinition]
        [Definition("group")]
        public static readonly PropertyDefinitionBase<byte> UsintParameter = PropertyDefinitions.DefineSimple<byte>("Group.Assignable.UsintParameter", 0);

        [ItemDefinition]
        [Definition("group")]
        public static readonly PropertyDefinitionBase<byte> UsintParameter2 = PropertyDefinitions.DefineSimple<byte>("Group.Assignable.UsintParameter2", 0);

        [ItemDefinition]
        [Definition("group")]
        public static readonly PropertyDefinitionBase<byte> UsintParameter3 = PropertyDefinitions.DefineSimple<byte>("Group.Assignable.UsintParameter3", 0);

        [ItemDefinition]
        [Definition("group")]
        public static readonly PropertyDefinitionBase<byte> UsintParameter4 = PropertyDefinitions.DefineSimple<byte>("Group.Assignable.UsintParameter4", 0);

        /// <summary>
        /// This is the only 16-bit group parameter; the others in the group are byte or uint.
        /// </summary>
        [ItemDefinition]
        [Definition("group")]
        public static readonly PropertyDefinitionBase<ushort> UintParameter = PropertyDefinitions.DefineSimple<ushort>("Group.Assignable.UintParameter", 0);

    }
}
