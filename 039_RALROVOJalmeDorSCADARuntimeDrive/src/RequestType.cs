/*
 * Request kinds a TalneroAddress can select, saved and parsed by name.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public enum RequestType
    {
        GetHealth,
        CANRequest,
        GetEfbBlock
    }
}
