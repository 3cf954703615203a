/*
 * Enumerates three temperature units, C, K and F, with fixed int values 0, 1 and 2.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather
{
    public enum TemperatureUnit :int
    {
        C = 0,
        K = 1,
        F = 2
    }

}
