namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Filter of scalars
    /// </summary>
    public enum RequestConditionOperatorScalarWithScalarV3
    {
        /// <summary>
        /// Value is null
        /// </summary>
        IsNull,
        /// <summary>
        /// Value isn't null
        /// </summary>
        IsNotNull,
        /// <summary>
        /// Value is the same
        /// </summary>
        Eq,
        /// <summary>
        /// Value isn't the same
        /// </summary>
        Neq,
        /// <summary>
        /// Value is lower
        /// </summary>
        Lt,
        /// <summary>
        /// Value is lower or equal
        /// </summary>
        Lte,
        /// <summary>
        /// Value is greater
        /// </summary>
        Gt,
        /// <summary>
        /// Value is greater or equal
        /// </summary>
        Gte,
        /// <summary>
        /// Value contains in definition
        /// </summary>
        Contains,
        /// <summary>
        /// Value is null or empty
        /// </summary>
        IsNullOrEmpty,
        /// <summary>
        /// Value has regex pattern
        /// </summary>
        Regex,
        /// <summary>
        /// Value statrts with defining value
        /// </summary>
        StartsWith,
        /// <summary>
        /// Value ends with defining value
        /// </summary>
        EndsWith,
        /// <summary>
        /// Value has defined flag
        /// </summary>
        HasFlag,
        /// <summary>
        /// Value hasn't defined flag
        /// </summary>
        HasNotFlag
    }
}
