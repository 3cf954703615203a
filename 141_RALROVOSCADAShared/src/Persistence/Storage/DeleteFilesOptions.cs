using RALROVO.SCADA.ProjectStorage.Shared;

using System;


namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	/// <summary>
	/// Describes options for storage data deletion - pro-grammer's word.
	/// </summary>
	public struct DeleteFilesOptions
	{
		/// <summary>
		/// With or without all subfolders?
		/// </summary>
		public bool Recursive;

		/// <summary>
		/// Author of the operation - client identification.
		/// </summary>
		public string Author;

		/// <summary>
		/// How long to perform the select (before termination).
		/// </summary>
		public TimeSpan? Timeout;

		/// <summary>
		/// Cleaning versioning (if versioning has actually been used, otherwise ignored). 
		/// </summary>
		public VacuumParams VacuumParams; 
	}
}
