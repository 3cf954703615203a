namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Logic operator for JSON serialization properites
    /// </summary>
    public enum RequestConditionOperatorLogicV3
    {

        /// <summary>
        /// logic operator 'and'
        /// </summary>
        And,
        /// <summary>
        /// logic operator 'or'
        /// </summary>
        Or,
        /// <summary>
        /// logic operator 'not'
        /// </summary>
        Not
    }
}
