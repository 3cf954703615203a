namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Run commands - local or whatever.
	/// </summary>
	public enum RunCommand
	{
		#region LocalStart & Stop

		/// <summary>
		/// Stops the project.
		/// </summary>
        Stop,

		/// <summary>
		/// Starts the project - only locally on server - does *NOT* start master run mode.
		/// </summary>
        LocalStart
		#endregion
	}
}
