using System;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Password requirements (default none). Multiple requirements can be ORed and create super set.
    /// </summary>
    [Flags]
    public enum AmPasswordAuthPolicyRequirements
    {
        /// <summary>
        /// Password must fit the rule DigitRegex ("^.*[0-9]+.*$").
        /// </summary>
        MustContainAtLeastOneNumber = 1 << 0,

        /// <summary>
        /// Password must fit the rule LowercaseLetterRegex ("^.*[a-z]+.*$").
        /// </summary>
        MustContainAtLeastOneLowercaseLetter = 1 << 1,

        /// <summary>
        /// Password must fit the rule ("^.*[A-Z]+.*$").
        /// </summary>
        MustContainAtLeastOneUppercaseLetter = 1 << 2,

        /// <summary>
        /// Password must fit the rule SpecialCharRegex ("^.*[^0-9a-zA-Z]+.*$")
        /// </summary>
        MustContainAtLeastOneSpecialCharacter = 1 << 3,

        /// <summary>
        /// Password must fit the rule PartOfItemRegex ("""^((.{1,3})|((.+)(\3))|((.+)(\4)))$""")
        /// </summary>
        MustNotContainPartOfLoginOrFirstnameOrSurname = 1 << 4,

        // the DS2 requirement the domain wrapper client 350 reads (new password differs from the
        // old one); no DS3 contract part sets it
        DifferentOldNew = 1 << 5,
    }
}
