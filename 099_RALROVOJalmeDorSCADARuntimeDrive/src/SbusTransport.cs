namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	/// <summary>
	/// Bus carrier used to reach the controllers.
	/// </summary>
	public enum SbusTransport
	{
    TCP,
    UDP,
		Serial,
		Unknown
	}
}
