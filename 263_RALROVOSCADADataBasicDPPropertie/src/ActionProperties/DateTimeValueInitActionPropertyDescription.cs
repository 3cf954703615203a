/*
 * Registers the DateTime init action as an action property type and builds
 * DateTimeValueInitActionProperty instances.
 */
using System;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  public class DateTimeValueInitActionPropertyDescription : DPPropertyDescription
  {
    public DateTimeValueInitActionPropertyDescription ()
      : base ("DateTime init")
    {
    }

    public override bool IsActionProperty {  get { return true; } }

    public override DPProperty CreateInstance (params object[] creationParameters)
    {
      // Expects the name at index 0 and the parent DataPoint at index 1; other types throw
      // InvalidCastException.
      return new DateTimeValueInitActionProperty ((string) creationParameters[0], (DataPoint) creationParameters[1]);
    }
  }
}
