using System;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// Type of function passed to the FunctionNode.NodeInContext function. 
	/// </summary>
	public delegate void NodeActionDelegate(FunctionNode node);
}
