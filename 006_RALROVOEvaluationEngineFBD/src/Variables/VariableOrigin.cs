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
		Hw = HW, Mode = OutputMode, BLOCK_MODE_ENGINE_VARIABLE = HWBlockControl
	} // enum VariableOrigin
}
