namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Kbus
{
  /// <exclude />
  public enum CalibrationData
  {
    /// <exclude />
    Manufacturer = 0,
    /// <exclude />
    User,
  }

  /// <exclude />
  public enum SubstituteValue
  {
    /// <exclude />
    Manufacturer = 0,
    /// <exclude />
    User,
  }

  /// <exclude />
  public enum TimerMode
  {
    /// <exclude />
    UpCounterWithGate,
    /// <exclude />
    UpDownCounterWithSignaling,
    /// <exclude />
    FrequencyCounter,
    /// <exclude />
    PeakTimeCounter,
  }

  /// <exclude />
  public enum TimerMode2
  {
    /// <exclude />
    UpDownCounter = 0x100,
    /// <exclude />
    UpDownCounterWithSignaling = 336,
    /// <exclude />
    UpCounter16Bit = 0x204,
    /// <exclude />
    FrequencyCounter = 0x300,
    /// <exclude />
    UpCounter = 0x400,
    /// <exclude />
    PeakTimeCounter = 0x600,
  }

  /// <exclude />
  public enum TimerCountingEdge
  {
    /// <exclude />
    Rising = 0,
    /// <exclude />
    Falling,
  }

  /// <exclude />
  public enum InputFilterFrequency
  {
    /// <exclude />
    Freq50Hz = 0,
    /// <exclude />
    Freq60Hz,
  }

  /// <exclude />
  public enum CalibrationDataInverted
  {
    /// <exclude />
    Manufacturer = 0x01,
    /// <exclude />
    User = 0x00,
  }

  /// <exclude />
  public enum WatchdogBehaviour
  {
    /// <exclude />
    ZeroOutput = 0,
    /// <exclude />
    KeepLastValue,
    /// <exclude />
    TriState = 0x03,
  }

  /// <exclude />
  public enum ValueFormat
  {
    /// <exclude />
    TwosComplement = 0,
    /// <exclude />
    AmountSign,
  }

  /// <exclude />
  public enum ValueFormat2
  {
    /// <exclude />
    Unsigned = 0,
    /// <exclude />
    Signed
  }

  /// <exclude />
  public enum CombinedOutputRange
  {
    /// <exclude />
    Current_0_20_mA = 0,
    /// <exclude />
    Current_4_20_mA,
    /// <exclude />
    Voltage_6_18_V,
  }

  /// <exclude />
  public enum ResistanceMode_2w3w4w_Type
  {
    /// <exclude />
    Disabled = 0,
    /// <exclude />
    TwoWire,
    /// <exclude />
    ThreeWire,
    /// <exclude />
    FourWire,
  }

  /// <exclude />
  public enum AnalogInputType
  {
    /// <exclude />
    Pt100_m200_850 = 0,
    /// <exclude />
    Ni100_m60_250,
    /// <exclude />
    Pt1000_m200_850,
    /// <exclude />
    Pt500_m200_850,
    /// <exclude />
    Pt200_m200_850,
    /// <exclude />
    Ni1000_6180_m60_250,
    /// <exclude />
    Ni120_m80_260,
    /// <exclude />
    Ni1000_5000_m60_250,
    /// <exclude />
    Ni1000_6180_m50_150,
    /// <exclude />
    Ni1000_5000_m50_150,
    /// <exclude />
    Pt1000_m50_150,
    /// <summary>
    /// The numbering jumps from the previous member to 14. Values 11..13 have no name, so stored
    /// numbers must be kept as they are rather than renumbered.
    /// </summary>
    Resistance1_5k = 14,
    Resistance2_1k2 = 15,
  }

  /// <exclude />
  public enum ThermocoupleRangeType
  {
    /// <exclude />
    TypeE = 0,
    /// <exclude />
    TypeN,
    /// <exclude />
    TypeJ,
    /// <exclude />
    TypeK,
    /// <exclude />
    TypeS,
    /// <exclude />
    TypeR,
    /// <exclude />
    TypeB,
    /// <exclude />
    TypeT,
    /// <exclude />
    TypeC,
    /// <exclude />
    Voltage_30mV,
    /// <exclude />
    Voltage_60mV,
    /// <exclude />
    Voltage_120mV,
    /// <exclude />
    Voltage_240mV,
  }

  /// <exclude />
  public enum WatchdogLedBehaviour
  {
    /// <exclude />
    AlwaysOn = 0,
    /// <exclude />
    ShowStatus,
  }

  /// <exclude />
  public enum NotchFilterType
  {
    /// <exclude />
    Deactivated = 0,
    /// <exclude />
    Frequency50Hz,
    /// <exclude />
    Frequency60Hz,
    /// <exclude />
    Frequency5060Hz,
  }

  /// <exclude />
  public enum SwitchOnDelay
  {
    /// <exclude />
    Delay0ms = 0,
    /// <exclude />
    Delay100ms,
    /// <exclude />
    Delay200ms,
    /// <exclude />
    Delay300ms,
    /// <exclude />
    Delay500ms,
    /// <exclude />
    Delay750ms,
    /// <exclude />
    Delay1s,
    /// <exclude />
    Delay2s,
  }

  /// <exclude />
  public enum CurrentInputRange
  {
    /// <exclude />
    Current_00_200_mA = 1,
    /// <exclude />
    Current_40_200_mA,
    /// <exclude />
    Current_36_210_mA,
  }

  /// <exclude />
  public enum CurrentInputRangeInverted
  {
    /// <exclude />
    Current_40_200_mA = 1,
    /// <exclude />
    Current_00_200_mA,
    /// <exclude />
    Current_36_210_mA,
  }

  /// <exclude />
  public enum AnalogInputType_750_471
  {
    /// <exclude />
    Disabled = 0,
    /// <exclude />
    Voltage_0_p10_V,
    /// <exclude />
    Voltage_m10_p10_V,
    /// <exclude />
    Current_00_200_mA,
    /// <exclude />
    Current_40_200_mA,
    /// <exclude />
    Current_36_210_mA,
    /// <exclude />
    Current_m200_p200_mA,
    /// <exclude />
    Voltage_m02_p02_V
  }

  /// <exclude />
  public enum CalibrationData_750_471
  {
    /// <exclude />
    User = 1,
    /// <exclude />
    Manufacturer,
  }

  /// <exclude />
  public enum OutputVoltageRange
  {
    /// <exclude />
    Voltage_0_p10_V = 0,
    /// <exclude />
    Voltage_m10_p10_V,
  }
}
