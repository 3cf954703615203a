/*
 * Serializable settings for a weather forecast value: a location id, a variable name, a password,
 * a server address and a local correction. Each field is written and read as an attribute in one
 * namespace, and missing attributes read as 0, an empty string or 0.0. Clone copies all five
 * fields, and equality compares all five.
 */
using System;

using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
  [SerializationGuidAttribute("05A40380-20C6-4237-90D6-C517A0B5B50B")]
  public struct WeatherForecastValue : IRalrovoSerializable
  {
    #region Public Properties

    public int LocationId;
    public string Variable;
    public string Password;

    public string WeatherForecasServerAddress;
    public double LocalCorrection;

    #endregion

    #region IRalrovoSerializable

    public string DefaultName { get { return "weatherForecastValue"; } }

    public void ReadFrom(IReader reader)
    {
      // These defaults give empty strings, whereas a default-constructed struct holds null
      // strings. The two compare unequal because string == treats null and "" as different.
      LocationId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "locationId", 0);
      Variable = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "variable", String.Empty);
      Password = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "password", String.Empty);
      WeatherForecasServerAddress = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "weatherForecasServerAddress", String.Empty);
      LocalCorrection = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "localCorrection", 0.0);
    }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "locationId", LocationId);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "variable", Variable);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "password", Password);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "weatherForecasServerAddress", WeatherForecasServerAddress);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "localCorrection", LocalCorrection);
    }

    /// <summary>
    /// Field-by-field copy. Strings are immutable, so the result matches plain struct assignment.
    /// </summary>
    public WeatherForecastValue Clone()
    {
      WeatherForecastValue ret;
      ret.LocationId = LocationId;
      ret.Variable = Variable;
      ret.Password = Password;
      ret.WeatherForecasServerAddress = WeatherForecasServerAddress;
      ret.LocalCorrection = LocalCorrection;
      return ret;
    }

    /// <summary>
    /// Equality operator
    /// </summary>        
    public static bool operator ==(WeatherForecastValue x, WeatherForecastValue y)
    {
      // Strings compare by value, ordinally. A NaN LocalCorrection makes two values unequal even
      // when one is an identical copy of the other.
      if (x.LocationId == y.LocationId &&
          x.Variable == y.Variable &&
          x.Password == y.Password &&
          x.WeatherForecasServerAddress == y.WeatherForecasServerAddress &&
          x.LocalCorrection == y.LocalCorrection
      )
        return true;
      else
        return false;
    }

    /// <summary>
    /// Inequality operator.
    /// </summary>        
    public static bool operator !=(WeatherForecastValue x, WeatherForecastValue y)
    {
      return !(x == y);
    }

    public override bool Equals(object obj)
    {
      // Returns false for null and for any boxed type other than WeatherForecastValue; otherwise
      // it unboxes and uses the == operator.
      if (!(obj is WeatherForecastValue))
      {
        return false;
      }
      return (this == (WeatherForecastValue)obj);
    }
    #endregion
  }

}
