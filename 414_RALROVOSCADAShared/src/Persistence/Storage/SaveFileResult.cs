/*
 * Result of a save, which carries no data and logs as an empty string.
 */
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	public struct SaveFileResult
	{
		public string ToStringLog()
		{
			return string.Empty;
		}
	}
}
