/*
 * Settings that a validation context carries in Options, read by the V3 request and credentials
 * validators.
 */
using RALROVO.Core2.Rest;

namespace RALROVO.Core.Rest.Validation
{
    public class ValidationOptionsV3
    {
        public bool ValidateCredentials;
        public CredentialsValidationOptions CredentialsOptions;
        public bool CreateDefaultRequestIfNull;
    }
}
