/*
 * Declares the enums for alarm-point state flags, the outcome used when a state is unknown, the
 * kinds of path items, and alarm group types.
 */
using System;

namespace RALROVO.NotificationLibrary.Alarm.Data
{
  /*
    alarmPoints
  */
  [Flags]
  public enum AlarmState : int
  {
    Unknown = 0,
    Ok = 1,
    Active = 2,
    Acknowledged = 4,
    Memory = 8,
  }

  // behaviour when state is unknown
  public enum StateIsUnknownBehaviour : int
  {
    EvaluateAsFalse = 0,
    EvaluateAsTrue = 1,
  }

  public enum AlarmPointPathItemType : int
  {
    GroupPath = 0,
    GroupSimpleName = 1,
    DataPointName = 2,
  }

  // alarmGroups
  public enum AlarmGroupType : uint
  {
    Simple = 0u,
    Memory = 1u,
  }
}
