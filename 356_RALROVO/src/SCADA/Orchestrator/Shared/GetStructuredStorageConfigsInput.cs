/*
 * Request for structured storage configs that carries one string IdFilter.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetStructuredStorageConfigsInput
	{
		public string IdFilter { get; set; }
	}
}
