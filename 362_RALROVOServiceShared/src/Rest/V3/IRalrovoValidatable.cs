using System.Text.Json;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Represents object for validation requiront attributes or methods
    /// </summary>
    public interface IRalrovoValidatable
    {
        /// <summary>
        /// Method for classes, which use some attribute for validation
        /// </summary>
        /// <param name="ctx">Validation context</param>
        void RegisterValidators(RalrovoValidationContext ctx);

        /// <summary>
        /// Method which defines own validations
        /// </summary>
        /// <param name="ctx">Validation context</param>
        void Validate(RalrovoValidationContext ctx);

    }
}
