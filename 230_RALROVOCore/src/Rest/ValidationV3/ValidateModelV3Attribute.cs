/*
 * An action-filter attribute that holds a ValidationOptionsV3 set of switches and exposes them as
 * attribute properties, so a usage such as [ValidateModelV3(ValidateCredentials = false)] can
 * change the defaults.
 */
using RALROVO.Core.Rest.Validation;
using RALROVO.Core2.Rest;
using Microsoft.AspNetCore.Mvc.Filters;

namespace RALROVO.Core.Rest.ValidationV3
{
    public class ValidateModelV3Attribute : ActionFilterAttribute
    {
#pragma warning disable SA1310 // Field names should not contain underscore

        /// <summary>
        /// Only the constructor reads this, so changing it affects attributes created afterwards,
        /// not existing ones.
        /// </summary>
        public static bool Credentials_IgnorePasswordMethodIfTokenExists = false;

#pragma warning restore SA1310 // Field names should not contain underscore

        private ValidationOptionsV3 m_Options;

        public bool ValidateCredentials { get => m_Options.ValidateCredentials; set => m_Options.ValidateCredentials = value; }

        /// <summary>
        /// Maps to DisallowPasswordMethod; IgnoreTokenCredentials likewise maps to
        /// DisallowTokenMethod.
        /// </summary>
        public bool IgnorePasswordCredentials { get => m_Options.CredentialsOptions.DisallowPasswordMethod; set => m_Options.CredentialsOptions.DisallowPasswordMethod = value; }

        public bool IgnoreTokenCredentials { get => m_Options.CredentialsOptions.DisallowTokenMethod; set => m_Options.CredentialsOptions.DisallowTokenMethod = value; }

        public bool CreateDefaultRequestIfNull { get => m_Options.CreateDefaultRequestIfNull; set => m_Options.CreateDefaultRequestIfNull = value; }

        public ValidateModelV3Attribute()
        {
            // By default, credentials are validated, both credential methods are allowed, and a
            // missing request is created. Named attribute arguments are applied after this
            // constructor, so they override these defaults.
            m_Options = new ValidationOptionsV3()
            {
                ValidateCredentials = true,
                CredentialsOptions = new CredentialsValidationOptions()
                {
                    DisallowPasswordMethod = false,
                    DisallowTokenMethod = false,
                    IgnorePasswordMethodIfTokenExists = Credentials_IgnorePasswordMethodIfTokenExists
                },
                CreateDefaultRequestIfNull = true,
            };
        }
    }
}
