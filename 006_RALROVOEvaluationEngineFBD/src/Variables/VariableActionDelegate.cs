/*
 * Callback type taking one VariableItem and returning nothing.
 */
namespace RALROVO.EvaluationEngine.FBD.Variables
{
	public delegate void VariableActionDelegate(VariableItem item);
}
