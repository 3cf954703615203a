/*
 * Declares the property definitions for Caldelio devices and their datapoints. Each one is a
 * public static readonly field built by PropertyDefinitions.DefineSimple from a string identifier
 * and a default value of the declared type. Every field carries ItemDefinition, and its Definition
 * argument, either "device" or "datapoint", tags the level the property applies to. Field names
 * and identifier strings differ in several places; for instance, the TVRCv2 field carries the
 * identifier ending in CaldelioMmioAnalogType.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class CaldelioDevice_Properties
    {
        /// <summary>
        /// It carries no definition attributes, so unlike every other field here it is a plain
        /// string rather than a property definition.
        /// </summary>
        public static readonly string CaldelioString = "caldelio";

        /// <summary>
        /// The default 0 is an int literal, which matches the declared
        /// PropertyDefinitionBase&lt;int&gt;.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<int> ModuleId =
            PropertyDefinitions.DefineSimple("Device.CaldelioModuleId", 0);

        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> IncludeInAutodetect =
            PropertyDefinitions.DefineSimple("Device.IncludeInAutodetect", true);

        /// <summary>
        /// Each analog-type definition from here on defaults to its enum's Resistance_1600Ohm
        /// member, except the M500 one, which defaults to Voltage_10V.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CaldelioTVRCv2AnalogType> CaldelioTVRCv2AnalogTypeProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioMmioAnalogType", CaldelioTVRCv2AnalogType.Resistance_1600Ohm);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CaldelioTRv2AnalogType> CaldelioTRv2AnalogTypeProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioMxio8AnalogType", CaldelioTRv2AnalogType.Resistance_1600Ohm);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CaldelioVRCv2AnalogType> CaldelioVRCv2AnalogTypeProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioVRCv2AnalogTypeProperty", CaldelioVRCv2AnalogType.Resistance_1600Ohm);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CaldelioRv2AnalogType> CaldelioRv2AnalogTypeProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioRv2AnalogTypeProperty", CaldelioRv2AnalogType.Resistance_1600Ohm);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CaldelioVRCv1AnalogType> CaldelioVRCv1AnalogTypeProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioMcioAnalogType", CaldelioVRCv1AnalogType.Resistance_1600Ohm);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CaldelioM50xAnalogType> CaldelioM500AnalogTypeProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioM500AnalogType", CaldelioM50xAnalogType.Voltage_10V);

        /// <summary>
        /// This flag and the State flag below are separate datapoint properties, and both default
        /// to false.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> CaldelioEnableNoCommProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioEnableNoComm", false);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> CaldelioEnableNoCommStateProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioEnableNoCommState", false);

        /// <summary>
        /// This is device-level and defaults to a zero TimeSpan, whereas the Piranha no-comm
        /// timeout at the end of the class defaults to one second.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimeSpan> CaldelioNoCommTimeoutProperty =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioNoCommTimeout", TimeSpan.FromSeconds(0.0));

        /// <summary>
        /// Like the NoComm pair above, this flag and its State variant are independent bools, both
        /// false by default.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> CaldelioEnableStart =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioEnableStart", false);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> CaldelioEnableStartState =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioEnableStartState", false);

        /// <summary>
        /// The default is the Sample_20ns member of the sample-rate enum.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CaldelioPiranhaSampleRateForDi> CaldelioSampleRateForDi =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioPiranhaSampleRateForDi", CaldelioPiranhaSampleRateForDi.Sample_20ns);

        /// <summary>
        /// The byte cast makes the default a byte to match the declared
        /// PropertyDefinitionBase&lt;byte&gt;, since a bare 0 literal is an int.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<byte> CaldelioStartingRegisterTransform =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioStartingRegisterTransform", (byte) 0);

        /// <summary>
        /// Written as 0.0 so the default is a double that matches the declared type, with zero as
        /// the starting correction.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<double> CaldelioUiMeasureCorrection =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioUiMeasureCorrection", 0.0);

        /// <summary>
        /// The MFF settings span both levels: this enable flag and the edge below are per
        /// datapoint, while MFFTime is per device.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> CaldelioEnableMFF =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioPiranhaEnableMFF", false);

        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CaldelioPiranhaMFFEdge> CaldelioMFFEdge =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioMFFEdge", CaldelioPiranhaMFFEdge.Rising);

        /// <summary>
        /// The default is one second, given as TimeSpan.FromSeconds(1.0).
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimeSpan> CaldelioMFFTime =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.CaldelioMFFTime", TimeSpan.FromSeconds(1.0));

        /// <summary>
        /// This is device-level like CaldelioNoCommTimeoutProperty but defaults to one second
        /// instead of zero, and its identifier ends in NoCommPiranha without the Caldelio prefix
        /// used elsewhere.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimeSpan> CaldelioNoCommTimeoutPiranha =
            PropertyDefinitions.DefineSimple("Caldelio.Assignable.NoCommPiranha", TimeSpan.FromSeconds(1.0));
    }
}
