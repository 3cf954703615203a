using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	/// <summary>
	/// Describes options for storage data select - pro-grammer's word.
	/// </summary>
	public struct FindFilesOptions
	{
		/// <summary>
		/// With or without all subfolders?
		/// </summary>
		public bool Recursive;

		/// <summary>
		/// How long to perform the select (before termination).
		/// </summary>
		public System.TimeSpan? Timeout;

		/// <summary>
		/// Find also deleted files.
		/// </summary>
		public bool FindAlsoDeletedFiles;
	}
}
