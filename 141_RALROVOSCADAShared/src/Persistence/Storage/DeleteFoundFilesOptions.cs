using RALROVO.SCADA.ProjectStorage.Shared;

using System;
using System.Collections.Generic;


using IdConstraint = System.String;


namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	/// <summary>
	/// Describes options for storage data deletion - pro-grammer's word.
	/// </summary>
	public struct DeleteFoundFilesOptions
	{
		/// <summary>
		/// List of identifiers of records to find.
		/// </summary>
		public List<IdConstraint> FileRecordIds; // not ScadaDataId!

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
