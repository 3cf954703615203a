/*
 * Exports to MEF a validator for the ConnectionName property of items keyed
 * "terminalAssignedDevice". The validator is a platform-sensitive lambda that receives target,
 * value, platform and device but reads only the string value. It rejects a null or empty value,
 * then checks each char's Unicode category. It returns an error for the first char in a forbidden
 * category and OK otherwise.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.Core.Gettext;
using System.Globalization;
using RALROVO.SharkPLC.IDE.Definitions;


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Definitions.View
{
    static class PropertyGridRulesTerminalAssignedDevice
    {
        /// <summary>
        /// The Export contract type and the metadata (Item, "terminalAssignedDevice") are what tie
        /// this static field to the property grid.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(Item), "terminalAssignedDevice")]
        static readonly PropertyValueValidatorBase m_ConnectionName
            = new DeployPlatformSensitivePropertyValueValidator<string>(TerminalAssignedDeviceProperties.ConnectionNameProperty,
                                                         new Func<Object, String, DeployPlatformRegistration, Item, ValidationResult>
                                                         ((target, value, platform, device)
                                                         =>
                                                         {
                                                             // Null and empty fail here, so the loop never runs
                                                             // on a zero-length string; whitespace-only text is
                                                             // caught later by the SpaceSeparator case.
                                                             if (String.IsNullOrEmpty(value))
                                                                 return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueEmptyOrMissing);


                                                             // Walks UTF-16 code units, not code points: each
                                                             // half of a surrogate pair reports
                                                             // UnicodeCategory.Surrogate, which matches no case
                                                             // and is accepted.
                                                             for (int i = 0; i < value.Length; i++)
                                                             {
                                                                 // Categories with no case fall through and are
                                                                 // allowed, for example ConnectorPunctuation ('_'),
                                                                 // DashPunctuation ('-'), OtherSymbol and Format.
                                                                 // Example: "Plc_1" passes, "Plc 1" fails at the
                                                                 // space, and "a.b" fails at '.'.
                                                                 switch (Char.GetUnicodeCategory(value[i]))
                                                                 {
                                                                     // Letters, combining marks and all three number
                                                                     // categories are accepted; break only leaves the
                                                                     // switch, and the loop moves to the next char.
                                                                     case UnicodeCategory.UppercaseLetter:
                                                                     case UnicodeCategory.LowercaseLetter:
                                                                     case UnicodeCategory.TitlecaseLetter:
                                                                     case UnicodeCategory.ModifierLetter:
                                                                     case UnicodeCategory.OtherLetter:
                                                                     case UnicodeCategory.NonSpacingMark:
                                                                     case UnicodeCategory.SpacingCombiningMark:
                                                                     case UnicodeCategory.EnclosingMark:
                                                                     case UnicodeCategory.DecimalDigitNumber:
                                                                     case UnicodeCategory.LetterNumber:
                                                                     case UnicodeCategory.OtherNumber:
                                                                         break;
                                                                     // OtherPunctuation includes characters such as '.',
                                                                     // '!', '@' and '/'.
                                                                     case UnicodeCategory.OtherPunctuation:
                                                                         return ValidationResult.CreateError(SH.Format("Name cannot contain '{0}'", value[i]));
                                                                     // CurrencySymbol, for example '$'.
                                                                     case UnicodeCategory.CurrencySymbol:
                                                                         return ValidationResult.CreateError(SH.Format("Name cannot contain '{0}'", value[i]));
                                                                     // Chars with no assigned Unicode category.
                                                                     case UnicodeCategory.OtherNotAssigned:
                                                                         return ValidationResult.CreateError(SH.Format("Name cannot contain weird characters '{0}'", value[i]));
                                                                     // Covers the ordinary space and the no-break space;
                                                                     // tab and newline are Control and are handled by the
                                                                     // next case instead.
                                                                     case UnicodeCategory.SpaceSeparator:
                                                                         return ValidationResult.CreateError(SH.Format("Name cannot contain spaces '{0}'", value[i]));
                                                                     case UnicodeCategory.Control:
                                                                         return ValidationResult.CreateError(SH.Format("Name cannot contain control characters '{0}'", value[i]));
                                                                     // ModifierSymbol, for example '^' or '`'.
                                                                     case UnicodeCategory.ModifierSymbol:
                                                                         return ValidationResult.CreateError(SH.Format("Name cannot contain modifier characters '{0}'", value[i]));
                                                                     // MathSymbol, for example '+', '<', '=', '|' or '~'.
                                                                     case UnicodeCategory.MathSymbol:
                                                                         return ValidationResult.CreateError(SH.Format("Name cannot contain mathematical symbols '{0}'", value[i]));
                                                                     // Opening and closing brackets such as '(' , ')',
                                                                     // '[' and ']'.
                                                                     case UnicodeCategory.OpenPunctuation:
                                                                     case UnicodeCategory.ClosePunctuation:
                                                                         return ValidationResult.CreateError(SH.Format("Name cannot contain '{0}'", value[i]));
                                                                 }
                                                             }

                                                             // Reached only when every char fell into an accepted
                                                             // or an unlisted category.
                                                             return ValidationResult.OK;
                                                         }), true);//Validate on change
    }
}
