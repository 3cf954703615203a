using System;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// Function Type for Notification of variable value change.
	/// </summary>
	public delegate void VariableValueChangedDelegate(IVariable variable);
}
