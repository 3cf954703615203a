namespace RALROVO.EvaluationEngine.FBD.Variables
{
	public enum VariableOrigin
	{
		SW,
		Regular = SW,
		HW,
		/// <summary>
		/// Default values come from the terminal definition, not from a device.
		/// </summary>
		InputDefault,
		ParameterDefault,
		OutputManualValue,
		OutputAutomaticValue,
		OutputMode,
		HWBlockControl,
		// Names 172 uses for the origins of output-terminal variables.
		InputVariable = OutputManualValue, OutputVariable = OutputAutomaticValue, LocalVariable = OutputMode,
		// Names the AlvoTix engine (174/175) uses.
		Hw = HW, Mode = OutputMode, BLOCK_MODE_ENGINE_VARIABLE = HWBlockControl,
		// Names the AlvoTix IDE (205) uses: its own variables and those of its I/O modules; a block's output value read by name
		AlvoTixVariable = SW, InputOutputModuleVariable = HW, FUNCTION_BLOCK_INPUT = OutputAutomaticValue,
		// the IDE's variables of remote devices (no engine variable has these origins yet), and a file on the memory card
		AlvoTixRemoteVariable = 8, RemoteInputOutputModuleVariable = 9, RemoteAlvoTixRemoteVariable = 10, FileInMMCard = 11
	} // enum VariableOrigin
}
