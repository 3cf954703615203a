namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// Values 128 and above are kept for specific extensions.
	/// </summary>
	public enum DeviceExtensionType
	{
		None = 0,
		SerialObsolete = 1,
		OneWireMasterObsolete = 2,
		Serial = 3,
		OneWireMaster = 4,
		DaliMaster = 5,
		MpBus = 6,
		Knx = 7,
		Lon = 8,
		SpecificBase = 128,
		// The UniPi controllers' serial port (382's device extension); no part gives its code: the first
		// specific one after the base (chosen)
		OpenDevice_UniPi = SpecificBase + 1
	}
}
