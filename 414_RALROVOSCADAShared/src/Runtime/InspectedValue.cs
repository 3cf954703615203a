/*
 * Immutable pairing of any value with its timestamp.
 */
using System;

namespace RALROVO.SCADA.Shared.Runtime
{
  public readonly struct InspectedValue
  {
    public readonly DateTime Timestamp;
    public readonly object Value;

    public InspectedValue(DateTime timestamp, object value)
    {
      Timestamp = timestamp;
      Value = value;
    }
  }
}
