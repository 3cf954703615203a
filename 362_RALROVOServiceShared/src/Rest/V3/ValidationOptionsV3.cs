/*
 * Validation settings: a credential check with its options, and CreateDefaultRequestIfNull, false
 * by default.
 */
namespace RALROVO.Service.Shared.Rest.V3
{
    public class ValidationOptionsV3
    {
        public bool ValidateCredentials;
        public CredentialsValidationOptions CredentialsOptions;
        public bool CreateDefaultRequestIfNull = false;
    }
}
