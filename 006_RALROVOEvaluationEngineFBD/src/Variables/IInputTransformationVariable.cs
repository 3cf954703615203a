namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// Marks an engine variable that transforms another one (e.g. BoolNegatorVariable); the compiler
	/// accepts it on any typed terminal.
	/// </summary>
	public interface IInputTransformationVariable
	{
	}
}
