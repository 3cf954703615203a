/*
 * Result of a file delete, giving how many files were found and deleted.
 */
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	public struct DeleteFilesResult
	{
		public int FoundAndDeletedCount;

		public string ToStringLog()
		{
			return string.Format( "DeletedCount: {0}", FoundAndDeletedCount );
		}
	}
}
