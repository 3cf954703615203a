namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    // What the IDE's property-grid rules (419) and HMI commands (312) test a property for:
    // a property whose values are aggregated (AggregablePropertyDefinition<T>, DefineAggregable).
    public interface IAggregablePropertyDefinition
    {
    }

    public partial class AggregablePropertyDefinition<T> : IAggregablePropertyDefinition
    {
    }
}
