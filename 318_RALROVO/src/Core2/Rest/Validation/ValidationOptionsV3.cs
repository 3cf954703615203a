using RALROVO.Core2.Rest.Utils;

namespace RALROVO.Core2.Rest.Validation
{
    /// <summary>
    /// Options read by RequestV3 and ServerCredentialsV3 through the validation context; a null
    /// CredentialsOptions means no method is disallowed.
    /// </summary>
    public class ValidationOptionsV3
    {
        public bool ValidateCredentials;
        public CredentialsValidationOptions CredentialsOptions;

        /// <summary>
        /// Pokud je payload request objektu null (napr. requesty, ktere nemusi mit data, ale stanou se mit pri aplikaci filtru), bude to z nej API to interne vytvaret.
        /// </summary>
        public bool CreateDefaultRequestIfNull;
    }
}
