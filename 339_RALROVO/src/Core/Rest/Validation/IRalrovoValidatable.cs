namespace RALROVO.Core.Rest.Validation
{
    /// <summary>
    /// Interface to implements by each validatable object.
    /// </summary>
    public interface IRalrovoValidatable
    {
        /// <summary>
        /// Method to register required validations to validation context.
        /// </summary>
        /// <param name="ctx"></param>
        void RegisterValidators(RalrovoValidationContext ctx);

        /// <summary>
        /// Method to launch validations.
        /// </summary>
        /// <param name="ctx"></param>
        void Validate(RalrovoValidationContext ctx);
    }
}
