using System;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  #region Controller Interface

  public enum SscpAlarmStateType
  {
    /// <summary>
    /// No alarm
    /// </summary>
    Normal,

    /// <summary>
    /// Alarm is active and it isn't acknowledged.
    /// </summary>
    Active,

    /// <summary>
    /// Alarm is active and it's acknowledged.
    /// </summary>
    ActiveAcked,

    /// <summary>
    /// Alarm no longer active but retained after acknowledgement.
    /// </summary>
    AckedMemory,

    Memory,
  }

  /// <summary>
  /// Values are fixed explicitly, so they must not be renumbered.
  /// </summary>
  public enum AlarmCommandAction
  {
    None = 0,
    Ack = 1,
    Rst = 2,
  }

  #endregion
}
