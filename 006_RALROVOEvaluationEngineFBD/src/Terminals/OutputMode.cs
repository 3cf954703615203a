/*
 * Two modes; NotCalc is an alias equal to Manual, value 1.
 */
namespace RALROVO.EvaluationEngine.FBD.Terminals
{
	public enum OutputMode
	{
		Automatic,
		Manual,
		NotCalc = Manual
	}
}
