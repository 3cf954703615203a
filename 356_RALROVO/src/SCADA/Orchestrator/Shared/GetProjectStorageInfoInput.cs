/*
 * Empty request body for listing project storage information.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetProjectStorageInfoInput
	{
	}
}
