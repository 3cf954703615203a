/*
 * Declares the named states available for describing a driver's state.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elink
{
    public enum DriverState
    {
        Init,
        ReadResponse,
        Error,
        Stop
    }
}
