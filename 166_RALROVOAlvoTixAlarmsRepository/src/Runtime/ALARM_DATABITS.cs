using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
	/// <summary>
	/// The alarm state bits of an alarm variable's value (AlarmStateVariable's masks).
	/// </summary>
	public enum ALARM_DATABITS : long
	{
		ACTIVE = AlarmStateVariable.ALARM_ACTIVE_BIT_MASK,
		ACKNOWLEDGED = AlarmStateVariable.ALARM_ACK_BIT_MASK,
		MEMORY = AlarmStateVariable.ALARM_MEM_BIT_MASK
	}
}
