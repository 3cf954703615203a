namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Stavy aplikace kalendarů na schedul
	/// </summary>
	public enum PlanningCalendarApplyStatus
	{
		/// <summary>
		///	Aplikace úspěšná
		/// </summary>
		Success = 0,

		/// <summary>
		/// Neplatné Id schedulu
		/// </summary>
		InvalidId = 1,

		/// <summary>
		/// Neplatná data pro chronové rozložení
		/// </summary>
		InvalidData = 2,

		/// <summary>
		/// Neplatná data z důvodu kolize
		/// </summary>
		Collision = 3,

		/// <summary>
		/// Aplikace selhala z jiného důvodu
		/// </summary>
		Failed = 4,
	}
}
