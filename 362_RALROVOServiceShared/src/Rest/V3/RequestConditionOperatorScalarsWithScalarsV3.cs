namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Filter for getting properties
    /// </summary>
    public enum RequestConditionOperatorScalarsWithScalarsV3
    {
        /// <summary>
        /// all values of instance are in the list
        /// </summary>
        ContainsAll,
        /// <summary>
        /// some value of instance is in the list
        /// </summary>
        ContainsAny,
        /// <summary>
        /// set of values of instance is exactly the list
        /// </summary>
        ContainsExactSet
    }
}
