namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Project data current status.
	/// </summary>
    public enum ProjectDataStatus
	{
		/// <summary>
		/// Project data has not been loaded yet.
		/// </summary>
        NotLoadedYet,

		/// <summary>
		/// Project data loaded OK.
		/// </summary>
        LoadedOk,

		/// <summary>
		/// Project data have not been found.
		/// </summary>
        FileNotFound,

		/// <summary>
		/// Project data bad file format.
		/// </summary>
        BadFileFormat
	}
}
