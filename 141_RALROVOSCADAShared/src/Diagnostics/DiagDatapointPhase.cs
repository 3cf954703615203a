namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// Various phases of the project's diagnostics that the DP status can be placed at.
	/// </summary>
	public enum DiagDatapointPhase
	{
		/// <summary>
		/// Nothing.
		/// </summary>
		None,

		/// <summary>
		/// The <c>DP.Init</c> phase check (RALROVO.Plugin.SCADA.DP.IRalrovoDataPoint.Init).
		/// </summary>
		Inited,

		/// <summary>
		/// The <c>DP.Start</c> phase check (RALROVO.Plugin.SCADA.DP.IRalrovoDataPoint.Start).
		/// </summary>
		Started,
	}
}
