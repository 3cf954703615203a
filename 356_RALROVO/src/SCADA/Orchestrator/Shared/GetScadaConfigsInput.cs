/*
 * Request for scada configs that carries a single string IdFilter.
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetScadaConfigsInput
	{
        public string IdFilter { get; set; }
	}
}
