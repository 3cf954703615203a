/*
 * Maps Daikin ITC property and status kinds to the ST types their points use, and tells which
 * status kinds accept writes. GetStType gives the single type for the kinds it knows and throws
 * for the rest. GetCompatibleTypes handles the set-point limits and the status flags itself and
 * falls back to GetStType for every other kind, so it returns an array for each named kind.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin
  {
  using System;

  public static class ItcHelpers
    {
    /// <summary>
    /// Names map to STRING and the type codes to SINT. MinSetPoint, MaxSetPoint and any value
    /// outside the enum throw ArgumentOutOfRangeException.
    /// </summary>
    public static StTargetType GetStType(ItcPropertyKind propertyKind)
      {
      switch(propertyKind)
        {
        case ItcPropertyKind.ShortName:
        case ItcPropertyKind.LongName:
          return StTargetType.String;
        case ItcPropertyKind.Type:
        case ItcPropertyKind.InnerType:
          return StTargetType.Sint;
        default:
          throw new ArgumentOutOfRangeException($"Unknown {nameof(ItcPropertyKind)}: {propertyKind}");
        }
      }

    /// <summary>
    /// ThermoOn, Defrost, Error and RemoteControlProhibition have no case here and throw
    /// ArgumentOutOfRangeException; GetCompatibleTypes catches them before it falls back to this
    /// method.
    /// </summary>
    public static StTargetType GetStType(ItcStatusKind variableKind)
      {
      switch(variableKind)
        {
        case ItcStatusKind.Status:
          return StTargetType.Sint;
        case ItcStatusKind.MalfunctionCode:
        case ItcStatusKind.EnableDisableTemperature:
          return StTargetType.Udint;
        case ItcStatusKind.OnOffControl:
        case ItcStatusKind.OperationMode:
        case ItcStatusKind.VentilationMode:
        case ItcStatusKind.VentilationAmount:
          return StTargetType.Sint;
        case ItcStatusKind.TemperatureSetpoint:
        case ItcStatusKind.RoomTemperature:
          return StTargetType.Real;
        case ItcStatusKind.FanSpeed:
        case ItcStatusKind.FanDirection:
          return StTargetType.Bool;
        case ItcStatusKind.FilterSign:
          return StTargetType.Uint;
        default:
          throw new ArgumentOutOfRangeException($"Unknown {nameof(ItcStatusKind)}: {variableKind}");
        }
      }

    /// <summary>
    /// Written from the Daikin module's (265) callers: the ST types a point of the property kind may have,
    /// the one GetStType gives; the set-point limits are temperatures (REAL, as the set point).
    /// </summary>
    public static StTargetType[] GetCompatibleTypes(ItcPropertyKind propertyKind)
      {
      switch(propertyKind)
        {
        case ItcPropertyKind.MinSetPoint:
        case ItcPropertyKind.MaxSetPoint:
          return new[] { StTargetType.Real };
        default:
          // Each call returns a new one-element array, so a caller can change it without affecting
          // any other caller.
          return new[] { GetStType(propertyKind) };
        }
      }

    /// <summary>
    /// The ST types a point of the status kind may have, the one GetStType gives; EnableDisableTemperature
    /// a UDINT (the driver (238) reads it as a 32-bit value), the status flags BOOL.
    /// </summary>
    public static StTargetType[] GetCompatibleTypes(ItcStatusKind statusKind)
      {
      switch(statusKind)
        {
        case ItcStatusKind.EnableDisableTemperature:
          return new[] { StTargetType.Udint };
        case ItcStatusKind.ThermoOn:
        case ItcStatusKind.Defrost:
        case ItcStatusKind.Error:
        case ItcStatusKind.RemoteControlProhibition:
          return new[] { StTargetType.Bool };
        default:
          return new[] { GetStType(statusKind) };
        }
      }

    /// <summary>
    /// Eight status kinds are settable. The other eight, including RoomTemperature and the four
    /// flags, are read-only. Any value outside the enum throws instead of being treated as
    /// read-only.
    /// </summary>
    public static bool IsWriteable(ItcStatusKind statusKind)
      {
      switch(statusKind)
        {
        case ItcStatusKind.OnOffControl:
        case ItcStatusKind.OperationMode:
        case ItcStatusKind.VentilationMode:
        case ItcStatusKind.VentilationAmount:
        case ItcStatusKind.TemperatureSetpoint:
        case ItcStatusKind.FanSpeed:
        case ItcStatusKind.FanDirection:
        case ItcStatusKind.FilterSign:
          return true;
        case ItcStatusKind.Status:
        case ItcStatusKind.MalfunctionCode:
        case ItcStatusKind.EnableDisableTemperature:
        case ItcStatusKind.RoomTemperature:
        case ItcStatusKind.ThermoOn:
        case ItcStatusKind.Defrost:
        case ItcStatusKind.Error:
        case ItcStatusKind.RemoteControlProhibition:
          return false;
        default:
          throw new ArgumentOutOfRangeException($"Unknown {nameof(ItcStatusKind)}: {statusKind}");
        }
      }
    }
  }
