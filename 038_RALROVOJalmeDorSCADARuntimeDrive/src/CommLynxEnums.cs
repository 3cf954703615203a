namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx
{
	// The enums the CommLynx driver and address use (written from their calls). The data type is
	// the low nibble and the direction the high nibble of the CAN Kingdom flags byte (index 14).

	/// <summary>CAN Kingdom data type of a parameter (saved by name).</summary>
	public enum CommLynxDataType : byte
	{
		NotDefined = 0x0,
		Bool = 0x1,
		Signed8 = 0x2,
		Signed16 = 0x3,
		Signed32 = 0x4,
		Unsigned8 = 0x5,
		Unsigned16 = 0x6,
		Unsigned32 = 0x7,
		Float = 0x8,
		PackedBytes = 0xD
	}

	/// <summary>Direction bits of a parameter request.</summary>
	public enum CommDirectionFlag : byte
	{
		ReadRequest = 0x80,
		WriteRequest = 0xC0
	}

	/// <summary>What a data point reads: a parameter (read only or read/write) or a node information field.</summary>
	public enum CommLynxVariableKindFlag
	{
		ReadOnly,
		ReadWrite,
		ProductNumber,
		SerialNumber
	}

	/// <summary>Outcome of one exchange.</summary>
	public enum CommLynxErrorKind
	{
		WithoutError,
		NoResponse,
		TransmissionError,
		ApplicationError
	}
}
