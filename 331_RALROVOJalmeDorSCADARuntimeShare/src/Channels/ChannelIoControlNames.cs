namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{
	/// <summary>
	/// IDataUpdateChannel.IoControl request codes and values under the older names the drivers use,
	/// mapped to the serial client channel's (367) codes: the IEC 62056 EMU driver (065) switches the
	/// baud rate with QUERY, Elcor (052) drops RTS to listen on a two-wire line.
	/// </summary>
	public static class ClientUpdateChannelIoControlCode
	{
		public const int QUERY = 2;
	}

	public static class ChannelIoControlFeatures
	{
		public const int CommunicationWayControl = IoControlCode.RequestToSend;
	}

	public static class ChannelIoControlOptions
	{
		public const int SwitchToReceive = 0;
	}
}
