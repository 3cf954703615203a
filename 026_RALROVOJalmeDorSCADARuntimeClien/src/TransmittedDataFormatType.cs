namespace RALROVO.JalmeDor.SCADA.Runtime.ClientUpdater
{
	/// <summary>
	/// How the port monitor writes the raw bytes of a telegram (the channel's port monitor format
	/// variable): hexadecimal (the default), ASCII, ASCII with bit 7 cleared, or decimal bytes.
	/// </summary>
	public enum TransmittedDataFormatType
	{
		HEXA,
		ASCII,
		ASCII_PARITY_BIT_STRIPPED,
		DECIMAL_BYTE
	}
}
