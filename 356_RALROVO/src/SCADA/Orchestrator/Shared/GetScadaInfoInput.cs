/*
 * Request for scada info; ReturnStatus is a public field that defaults to false.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetScadaInfoInput
	{
		public bool ReturnStatus;
	}
}
