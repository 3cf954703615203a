namespace RALROVO.Core.Rest.Validation
{
    /// <summary>
    /// Allows REST API request/response objects
    /// to be validated using a fluent syntax.
    /// </summary>
    public interface IRalrovoValidatable
    {
        /// <summary>
        /// Registers field validators with the given context.
        /// </summary>
        /// <param name="ctx">validation context</param>
        void RegisterValidators(RalrovoValidationContext ctx);

        /// <summary>
        /// Validates objects by checking if fields satisfy
        /// the constraints that were registered with the RegisterValidators(RalrovoValidationContext ctx).
        /// </summary>
        /// <param name="ctx">validation context to check</param>
        void Validate(RalrovoValidationContext ctx);
    }
}
