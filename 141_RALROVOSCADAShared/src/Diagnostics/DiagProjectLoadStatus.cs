namespace RALROVO.SCADA.Shared.Diagnostics
{
	/// <summary>
	/// Status of the load attempt of the project.
	/// </summary>
	public enum DiagProjectLoadStatus
	{
		/// <summary>
		/// Nothing.
		/// </summary>
        None,

		/// <summary>
		/// The project has been loaded successfully.
		/// </summary>
        Loaded,

		/// <summary>
		/// The project could not have been loaded - exception has been thrown.
		/// </summary>
        LoadFailed
	}
}
