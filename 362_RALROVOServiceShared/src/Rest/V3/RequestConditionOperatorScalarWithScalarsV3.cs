namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Filter for values
    /// </summary>
    public enum RequestConditionOperatorScalarWithScalarsV3
    {
        /// <summary>
        /// value is in filter
        /// </summary>
        In,
        /// <summary>
        /// value isn't in filter
        /// </summary>
        NotIn
    }
}
