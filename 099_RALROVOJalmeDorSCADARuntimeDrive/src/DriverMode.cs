namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	/// <summary>
	/// Mode of bus operation for the driver.
	/// </summary>
	public enum DriverMode
	{
    Parity,
		Data
	}
}
