/*
 * Hauser error codes stored as single bytes, with zero meaning no error.
 */
namespace RALROVO.SharkPLC.NetDriver.Hauser
{
    public enum HauserError : byte
    {
        NoError = 0x00,
        Overtemperature = 0x01,
        SensorError = 0x02,
        GeneralError = 0x03
    }
}
