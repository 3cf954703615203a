/*
 * Reliability values numbered 0 to 6 without gaps. NoFaultDetected, 0, is also
 * default(Reliability).
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    /// <summary>
    /// Reliability
    /// </summary>
    public enum Reliability
    {
        NoFaultDetected = 0,
        NoSensor = 1,
        OverRange = 2,
        UnderRange = 3,
        OpenLoop = 4,
        ShortedLoop = 5,
        UnReliableOther = 6
    }
}
