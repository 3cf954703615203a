/*
 * Status values; Empty is -1, the rest numbered 0 to 4.
 */
namespace RALROVO.Core.ServerMonitor.Shared
{
	public enum State
	{
		Empty = -1,
		Running = 0,
		Ok = 1,
		Stopped = 2,
		CantConnect = 3,
		Error = 4
	}
}
