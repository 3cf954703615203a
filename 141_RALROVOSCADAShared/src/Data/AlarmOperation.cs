namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Operation with alarms.
	/// </summary>
	public enum AlarmOperation
	{
        /// <summary>
        /// NOP
        /// </summary>
        Nothing = 0,

        /// <summary>
        /// Operation ACK
        /// </summary>
		Acknowledge,

        /// <summary>
        /// Operation RST
        /// </summary>
        Reset,
	}
}
