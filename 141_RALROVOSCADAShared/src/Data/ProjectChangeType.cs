namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Current project state.
	/// </summary>
	public enum ProjectChangeType
	{
		/// <summary>
		/// Project is loaded.
		/// </summary>
		NewProjectLoaded,

		/// <summary>
		/// Project has been unloaded - new one is *not* loaded yet.
		/// </summary>
		ProjectUnloaded,

		/// <summary>
		/// Properties of the project have been reloaded - not view only.
		/// </summary>
		ReloadedProjectProperties,

		/// <summary>
		/// Data of the project have been reloaded - not its settings only.
		/// </summary>
		ReloadedProjectData
	}
}
