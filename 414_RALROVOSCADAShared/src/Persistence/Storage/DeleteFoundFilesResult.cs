/*
 * Result of deleting files that were already found, giving the deleted count.
 */
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	public struct DeleteFoundFilesResult
	{
		public int DeletedCount;

		public string ToStringLog()
		{
			return string.Format( "DeletedCount: {0}", DeletedCount );
		}
	}
}
