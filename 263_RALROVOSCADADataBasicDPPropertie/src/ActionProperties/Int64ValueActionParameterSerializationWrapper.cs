/*
 * Wraps a 64-bit integer action parameter for serialization, converting incoming values with
 * Convert.ToInt64 and defaulting to 0.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  [SerializationGuid("8FDE2B5B-7B41-4BD8-A0B7-2F252B780DDD")]
  public class Int64ValueActionParameterSerializationWrapper : SimpleValueActionParameterSerializationWrapper<long>
  {
    #region Construction

    public Int64ValueActionParameterSerializationWrapper ()
      : base (0)
    {
    }

    public Int64ValueActionParameterSerializationWrapper (long value)
      : base (value)
    {
    }

    #endregion

    #region Overrides

    public override long ConvertValue (object value)
    {
      // Convert.ToInt64 rounds fractional numbers and throws OverflowException for values outside
      // the long range.
      return Convert.ToInt64 (value);
    }

    public override long GetDefaultValue ()
    {
      return 0;
    }

    #endregion
  }
}
