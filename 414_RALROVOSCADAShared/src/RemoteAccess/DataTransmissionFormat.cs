/*
 * Payload formats; Json is zero, so it is the default value.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public enum DataTransmissionFormat
    {
        Json = 0,
        Xml,
        Txt,
    }
}
