namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// Value type of AlarmStateVariable: the alarm state packed into a long (see its bit masks).
	/// </summary>
	public enum AlarmState : long
	{
	}
}
