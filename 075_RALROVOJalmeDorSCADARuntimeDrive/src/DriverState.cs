namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis
{
    /// <summary>
    /// Enum to define the driver state (automation state)
    /// </summary>
    public enum DriverState
    {
        /// <summary>
        /// Init has value 0, so a default-initialised DriverState starts in Init.
        /// </summary>
        Init,
        Oc
    ,
        ReadResponse
    ,
        ReadPru10v6NextResponse
    ,
        SendAck
    ,
        Error
    ,
        Stop
    }
}
