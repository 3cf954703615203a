namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	/// <summary>
	/// Mode of bus operation for the driver.
	/// </summary>
	public enum DriverMode
	{
    Parity,
		Data,
		// Names the driver uses for parity mode: its telegrams have fixed lengths and it sets the
		// parity bit per byte (IoControl parity) when sending.
		FixedLength = Parity, Text = Parity
	}
}
