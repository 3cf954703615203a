/*
 * The class has no members, so an instance holds no state.
 */
namespace RALROVO.Core.Rest.Validation {
    public class RalrovoValidationContext {
    }
}
