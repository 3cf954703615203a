/*
 * Response carrying a next offset and a server-state string.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
	public interface INextOffsetResponse
	{
		int NextOffset { get; set; }

		string ServerState { get; set; }
	}
}
