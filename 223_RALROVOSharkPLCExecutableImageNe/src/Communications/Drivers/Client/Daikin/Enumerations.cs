namespace RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin
  {
  /// <summary>
  /// Stored as one byte in ItcGroupAddress, so these values are part of the image format.
  /// </summary>
  public enum ItcGroupType : byte
    {
    Property = 0,
    Status = 1
    }

  public enum ItcPropertyKind : byte
    {
    ShortName = 0,
    LongName = 1,
    Type = 2,
    InnerType = 3,
    // The set-point limits the Daikin module (265) offers; no part gives their codes (the next free ones;
    // the driver (238) reads no such property)
    MinSetPoint = 4,
    MaxSetPoint = 5
    }

  /// <summary>
  /// Each value is written as the VariableKind byte, so renumbering would change how existing
  /// images are read.
  /// </summary>
  public enum ItcStatusKind : byte
    {
    Status = 0,
    MalfunctionCode = 1,
    OnOffControl = 2,
    OperationMode = 3,
    VentilationMode = 4,
    VentilationAmount = 5,
    EnableDisableTemperature = 6,
    TemperatureSetpoint = 7,
    RoomTemperature = 8,
    FanSpeed = 9,
    FanDirection = 10,
    FilterSign = 11,
    // The status flags the Daikin module (265) offers; no part gives their codes (the next free ones; the
    // driver (238) reads no such status)
    ThermoOn = 12,
    Defrost = 13,
    Error = 14,
    RemoteControlProhibition = 15
    }
  }
