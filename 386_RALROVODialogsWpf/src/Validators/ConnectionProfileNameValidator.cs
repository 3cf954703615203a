using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using RALROVO.Dialogs.Wpf.Resources;

namespace RALROVO.Dialogs.Wpf.Validators
{
    /// <summary>
    /// The ValidationRule for the Name of the ConnectionProfile.
    /// </summary>
    public class ConnectionProfileNameValidator
        : ValidationRule
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ConnectionProfileNameValidator class.
        /// </summary>
        /// <param name="connectionProfiles">The connection profiles for validation name</param>
        public ConnectionProfileNameValidator(IEnumerable<ConnectionProfile> connectionProfiles)
        {
            // The names are copied when the validator is constructed. Profiles added or renamed
            // later are not seen by this instance.
            m_InvalidNames = new List<string>();
            foreach (var connectionProfile in connectionProfiles)
                m_InvalidNames.Add(connectionProfile.Name);
        }

        #endregion

        #region ValidationRule Members

        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
        /// </returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null and "" are rejected with the empty-name message. Whitespace-only names are not,
            // so "  " passes this check.
            if (value == null || value.ToString() == string.Empty)
                return new ValidationResult(false, ConnectionProfilesNameValidator.NameShouldNotBeEmpty);

            // A null collection passed to the constructor throws in the foreach before this point,
            // so this check never skips anything.
            if (m_InvalidNames != null)
            {
                string valueString = value.ToString();
                // Names are compared with ordinal, case-sensitive string equality, so "Work" and
                // "work" are treated as different profiles.
                foreach (var invalidName in m_InvalidNames)
                    if (valueString == invalidName)
                        return new ValidationResult(false, ConnectionProfilesNameValidator.EnteredNameIsAlreadyUsed);
            }

            // A valid result carries no error content.
            return new ValidationResult(true, null);
        }

        #endregion

        #region Member Data

        #region Private

        private List<string> m_InvalidNames;
        #endregion

        #endregion
    }
}
