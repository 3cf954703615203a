using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Definitions for properties specific to the SharkPLC KBUS device driver
    /// </summary>
    public static class Kbus_Properties
    {
        /// <summary>
        /// Get/set the analog input type of a datapoint
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<AnalogInputType> AnalogInputType =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.AnalogInputType", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.AnalogInputType.Pt100_m200_850);

        /// <summary>
        /// Get/set the analog input type of a datapoint
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<AnalogInputType_750_471> AnalogInputType_750_471 =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.AnalogInputType_750_471", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.AnalogInputType_750_471.Disabled);

        /// <summary>
        /// Flag whether a channel is used or disabled
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> ChannelEnabled =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.ChannelEnabled", false);

        /// <summary>
        /// Get/set the calibration parameters of a datapoints analog input channel
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CalibrationData> CalibrationData =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.CalibrationData", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.CalibrationData.Manufacturer);

        /// <summary>
        /// Get/set the calibration parameters of a datapoints analog input channel
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CalibrationData_750_471> CalibrationData_750_471 =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.CalibrationData_750_471", default(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.CalibrationData_750_471));

        /// <summary>
        /// Get/set the inverted calibration parameters of a datapoints analog input channel
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CalibrationDataInverted> CalibrationDataInverted =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.CalibrationDataInverted", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.CalibrationDataInverted.User);

        /// <summary>
        /// Is factory scaling used
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> FactoryScaling =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.FactoryScaling", false);

        /// <summary>
        /// Is user scaling used
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> UserScaling =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.UserScaling", false);

        /// <summary>
        /// Flag whether a channel is overloaded with less then the minimum value of the set limits
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> UnderRange =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.UnderRange", false);

        /// <summary>
        /// Flag whether a channel is overloaded with more then the maximum value of the set limits
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> OverRange =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.OverRange", false);

        /// <summary>
        /// Flag whether a channel is overloaded with more then the maximum value of the set limits
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> UserOverRange =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.UserOverRange", false);

        /// <summary>
        /// Flag whether a channel is overloaded with less then the minimum value of the set limits
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> UserUnderRange =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.UserUnderRange", false);

        /// <summary>
        /// Returns TRUE in case of a short-circuit of the respective terminal point.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> ShortCircuit =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.ShortCircuit", false);

        /// <summary>
        /// Returns TRUE in case of a wire-break of the respective channel.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> WireBreak =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.WireBreak", false);

        /// <summary>
        /// Returns TRUE when one of the three above mentioned errors occurs on any of the channels.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> GroupError =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.GroupError", false);

        /// <summary>
        /// If TRUE, the "Group_Error" is set by short-circuit detection, open-c ircuit and overload and underload.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> DiagEnabled =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.DiagEnabled", false);

        /// <summary>
        /// Activates the value update time at the module, normally 5 Hz, increased to 25 Hz.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> Filter25HzActive =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.Filter25HzActive", false);

        /// <summary>
        /// Enable 50 Hz suppression filter
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> NoiseFilterActive =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.NoiseFilterActive", false);

        /// <summary>
        /// Get/set the counter mode of a counter channel
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimerMode> TimerMode =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.TimerMode", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.TimerMode.UpCounterWithGate);

        /// <summary>
        /// Get/set the mode to count in dependence of the signal edge of a counter channel
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimerCountingEdge> TimerCountingEdge =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.TimerCountingEdge", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.TimerCountingEdge.Rising);

        /// <summary>
        /// Get/set the current input range
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CurrentInputRange> CurrentInputRange =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.CurrentInputRange", default(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.CurrentInputRange));

        /// <summary>
        /// Get/set the current input range
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CurrentInputRangeInverted> CurrentInputRangeInverted =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.CurrentInputRangeInverted", default(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.CurrentInputRangeInverted));

        /// <summary>
        /// Get/set the output voltage range of a datapoints analog output channel
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<OutputVoltageRange> OutputVoltageRange =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.OutputVoltageRange", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.OutputVoltageRange.Voltage_0_p10_V);

        /// <summary>
        /// Gets whether watchdog shall be disabled
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> WatchdogDisable =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.WatchdogDisable", false);

        /// <summary>
        /// Gets whether global diagnostic is enabled
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> GlobalDiagnosticEnable =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.GlobalDiagnosticEnable", false);

        /// <summary>
        /// Gets/sets fixed value on device level
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<int> FixedValueDevice =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.FixedValue", 0);
        
        /// <summary>
        /// Gets/sets fixed value on datapoint level
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<int> FixedValueDataPoint =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.FixedValue", 0);


        /// <summary>
        /// Gets/set thermocouple range
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<ThermocoupleRangeType> ThermocoupleRange =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.ThermocoupleRange", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.ThermocoupleRangeType.TypeE);

        /// <summary>
        /// Gets/sets ColdJunctionCompensation
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> ColdJunctionCompensation =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.ColdJunctionCompensation", false);

        /// <summary>
        /// Gets/sets external ColdJunctionCompensation
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> ExternalColdJunctionCompensation =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.ExternalColdJunctionCompensation", false);


        /// <summary>
        /// Get/set notch filter
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<NotchFilterType>  NotchFilter =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.NotchFilter", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.NotchFilterType.Deactivated);

        /// <summary>
        /// Get/set the combined output range
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<CombinedOutputRange> CombinedOuputRange =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.CombinedOutputRange", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.CombinedOutputRange.Current_0_20_mA);

        /// <summary>
        /// Get/set the watchdog lead LED behaviour
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<WatchdogLedBehaviour> WatchdogLedBehaviour =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.WatchdogLedBehaviour", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.WatchdogLedBehaviour.AlwaysOn);

        /// <summary>
        /// Get/set the watchdog Behaviour
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<WatchdogBehaviour> WatchdogBehaviour =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.WatchdogBehaviour", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.WatchdogBehaviour.ZeroOutput);

        /// <summary>
        /// Get/set the Value Formatt 
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<ValueFormat> ValueFormat =
	        PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.ValueFormat", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.ValueFormat.TwosComplement); 
                
        /// <summary>
        /// Get/set the Value Formatt for 6695
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<ValueFormat2> ValueFormat2 =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.ValueFormat2", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.ValueFormat2.Unsigned);

        /// <summary>
        /// Get/set the Switch on delay
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<SwitchOnDelay> SwitchOnDelay =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.SwitchOnDelay", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.SwitchOnDelay.Delay0ms);

        /// <summary>
        /// Get/set the Resistance Mode ekl5401
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<ResistanceMode_2w3w4w_Type> ResistanceMode_2w3w4w =
            PropertyDefinitions.DefineSimple("DataPoint.Assignable.Kbus.ResistanceMode_2w3w4w", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.ResistanceMode_2w3w4w_Type.Disabled);

        /// <summary>
        /// Get/set the Period of Oscilation in us ekl5401
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<ushort> PeriodOfOscilation_12b =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.PeriodOfOscilation_12b", (ushort)0);

        /// <summary>
        /// Get/set the Timer mode ekl5401
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<TimerMode2> TimerMode2 =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.TimerMode2", default(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.TimerMode2));

        /// <summary>
        /// Flag whether a input filter is activated
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        public static readonly PropertyDefinitionBase<bool> InputFilter =
            PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.InputFilter", false);

        /// <summary>
        /// Get/set input filter frequency
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<InputFilterFrequency> InputFilterFrequency =
	        PropertyDefinitions.DefineSimple("Device.Assignable.Kbus.InputFilterFrequency", RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus.InputFilterFrequency.Freq50Hz);

    }
}
