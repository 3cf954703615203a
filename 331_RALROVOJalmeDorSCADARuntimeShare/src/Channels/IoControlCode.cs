namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{
	/// <summary>
	/// Request codes of IDataUpdateChannel.IoControl under the names 128 (VantageMeteo) uses; the
	/// serial client channel (367) sets the line with the same values (Ioctl_SetRts, Ioctl_SetDtr).
	/// </summary>
	public static class IoControlCode
	{
		public const int RequestToSend = 3;
		public const int DataTerminalReady = 4;
	}
}
