namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
  /// <exclude />
  public enum KbusDeviceType
  {
    /// <exclude />
    AnalogInput = 0,
    /// <exclude />
    AnalogOutput,
    /// <exclude />
    Special,
    /// <exclude />
    DigitalInput,
    /// <exclude />
    DigitalOutput,
    /// <exclude />
    Virtual,
  }

  /// <exclude />
  public enum KbusPowerContacts
  {
    /// <exclude />
    None = 0,
    /// <exclude />
    Missing,
    /// <exclude />
    TwoPinBoth,
    /// <exclude />
    ThreePinBoth,
    /// <exclude />
    TwoPinRight,
    /// <exclude />
    ThreePinRight,
  }
}
