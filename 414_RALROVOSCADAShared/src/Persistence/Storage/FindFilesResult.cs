/*
 * Result of a file search, holding the keys and variations of the files found.
 */
using System.Collections.Generic;
using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	public struct FindFilesResult
	{
		public IList<FileKeyAndVariation> FoundFiles;

		public string ToStringLog()
		{
			// A null list is logged as "null" rather than as a count of zero.
			return string.Format( "FoundCount: {0}", FoundFiles == null ? "null" : FoundFiles.Count.ToString() );
		}
	}
}
