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
		HWBlockControl
	} // enum VariableOrigin
}
