/*
 * Describes the "Weather forecast setup" property, which is not an action property, and creates
 * WeatherForecastProperty instances.
 */
using RALROVO.Core.Logging;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;


namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
  public class WeatherForecastPropertyDescription : DPPropertyDescription
  {
    public WeatherForecastPropertyDescription() :
        base("Weather forecast setup")
    {
    }

    public override bool IsActionProperty
    {
      get { return false; }
    }

    /// <summary>
    /// Expects the name string at index 0 and the owning DataPoint at index 1; a value of another
    /// type makes the cast throw.
    /// </summary>
    public override DPProperty CreateInstance(params object[] creationParameters)
    {
      return new WeatherForecastProperty((string)creationParameters[0],
                                              (DataPoint)creationParameters[1]);
    }
  }
}
