/*
 * Codes for where history is kept; zero means unknown.
 */
namespace RALROVO.Drivers.SscpParser
{
	public enum HistoryStorage
	{
		Unknown = 0,
		Internal = 1,
		SD = 2,
		InternalSDUnavail = 3,
		NotAvailable = 4
	}
}
