using System;

using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.EvaluationEngine.FBD.Terminals
{
	#region Value of Variable changed
	/// <summary>
	/// Function Type for Notification of value change.
	/// </summary>
	public delegate void VariableChangedDelegate(Terminal terminal, IVariable new_variable);
	#endregion

}
