/*
 * Picks one of three transmission formats: Json, Xml or Txt.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public enum DataTransmissionFormat
    {
        Json,
        Xml,
        Txt
    }
}
