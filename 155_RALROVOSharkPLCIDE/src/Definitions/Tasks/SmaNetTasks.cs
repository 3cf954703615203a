namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// General SmaNet task commands.
	/// </summary>
	public enum SmaNetDriverCommand
	{
		/// <summary>
		/// Numbering starts at 1, so 0 is never a valid command.
		/// </summary>
		SearchDevices = 1,
		ProcessDevice,
		SetAddress
	}

	/// <summary>
	/// Describes type of signal.
	/// </summary>
	[System.Flags]
	public enum SmaNetVariableSignalType
	{
		/// <summary>
		/// Flag values, so one variable can combine several signal types, for example Analog |
		/// Status = 0x09.
		/// </summary>
		Analog = 0x01,
		Digital = 0x02,
		Counter = 0x04,
		Status = 0x08
	}

	/// <summary>
	/// Describes group of signals
	/// </summary>
	[System.Flags]
	public enum SmaNetVariableSignalGroup
	{
		/// <summary>
		/// Flag values that can be combined, for example Input | Parameter = 0x05.
		/// </summary>
		Input = 0x01,
		Output = 0x02,
		Parameter = 0x04,
		InstantValue = 0x08,
		ArchiveData = 0x10,
		TestChannel = 0x20
	}

	/// <summary>
	/// Describes type of SmaNet data
	/// </summary>
	public enum SmaNetVariableDataType
	{
		/// <summary>
		/// Byte = 0, Word = 1, DWord = 2. Float and Array jump to 4 and 8, so values 3 and 5–7 are
		/// unnamed. Casting a raw value without checking can produce a member that has no name.
		/// </summary>
		Byte,
		Word,
		DWord,
		Float = 4,
		Array = 8
	}
}
