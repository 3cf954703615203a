/*
 * Lists the graph types: a time graph and a quarter-hour maximum graph.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public enum GraphKind
    {
        TimeGraph,
        QuarterHourMaxGraph
    }
}
