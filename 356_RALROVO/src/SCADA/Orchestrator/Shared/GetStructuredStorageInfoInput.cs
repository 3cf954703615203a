/*
 * Empty request body for listing structured storage information.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetStructuredStorageInfoInput
	{
	}
}
