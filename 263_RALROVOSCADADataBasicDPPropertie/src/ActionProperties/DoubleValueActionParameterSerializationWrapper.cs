using RALROVO.Core.Persistence.Serialization;
using System;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  /// <summary>
  /// Carries a double action parameter; the serialization GUID identifies the type in saved data
  /// and must not change.
  /// </summary>
  [SerializationGuid("495C9644-EED1-4b94-933B-3FAE702A9ACA")]
  public class DoubleValueActionParameterSerializationWrapper : SimpleValueActionParameterSerializationWrapper<double>
  {
    #region Construction

    public DoubleValueActionParameterSerializationWrapper ()
      : this (0)
    {
    }

    public DoubleValueActionParameterSerializationWrapper (double value)
      : base (value)
    {
    }

    #endregion

    #region Overrides

    public override double ConvertValue (object value)
    {
      return Convert.ToDouble (value);
    }

    public override double GetDefaultValue ()
    {
      return 0;
    }

    #endregion
  }
}
