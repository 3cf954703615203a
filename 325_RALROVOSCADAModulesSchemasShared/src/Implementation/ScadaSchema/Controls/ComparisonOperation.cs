using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Operators for comparing a value with a threshold.
    /// </summary>
    public enum ComparisonOperation
    {
        Eq,//ekvívalentne Eq
        Neq,//nerovná sa
        Gt,
        Gte,//väcším rovno
        Lt,
        Lte,//menším rovno
    }
}
