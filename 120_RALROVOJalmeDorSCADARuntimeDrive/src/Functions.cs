/*
 * Gives fixed numeric codes to three remote procedure names.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox
{
    public enum Functions
    {
        GetPlantOverview = 0,
        GetDevices = 1,
        GetProcessData = 2
    }
}
