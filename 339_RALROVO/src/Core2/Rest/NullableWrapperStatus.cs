namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Indicate whether the value is null, or has value, of the value is missing
    /// </summary>
    public enum NullableWrapperStatus
    {
        /// <summary>
        /// Value is missing in mutable object in partial request
        /// </summary>
        Missing = 0,

        /// <summary>
        /// Value is explicit null
        /// </summary>
        Null = 1,

        /// <summary>
        /// Value is set and should be used
        /// </summary>
        Value
    }
}
