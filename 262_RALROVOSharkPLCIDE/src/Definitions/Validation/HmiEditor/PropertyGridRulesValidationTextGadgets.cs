/*
 * Declares the property validators of the HMI text gadgets. Each one is a static field bound to
 * one gadget property and exported through MEF, with metadata naming its gadget types, its
 * validator group and, for some, a deploy-platform category. Simple value rules are inline
 * lambdas. Link rules come from factories that pair a Type predicate with a DataTypeSection
 * predicate, so dialog items, offset data and HMI links of one gadget accept the same kinds of
 * variable. LCD text rules rebuild the gadget's visible line, pass it through TextPrevalidation
 * for terminal capabilities and character normalization, then through TextLengthValidation for
 * width.
 */
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor
{
    /// <summary>
    /// Holds only static readonly fields and private or public static helpers. The fields are
    /// created once, during type initialization, and the Export attribute on each validator field
    /// lets MEF collect it under PropertyValueValidatorBase. One field can serve several gadget
    /// classes because it carries one PropertyValueValidatorMetadata attribute per gadget type.
    /// Platform-sensitive validators mostly come in pairs: one for the LCD category with
    /// FilteringModes.Allow and one for the non-LCD category with FilteringModes.Deny, calling the
    /// same helper with a different ignoreOpenable flag.
    /// </summary>
    public static class PropertyGridRulesValidationTextGadgets
    {

        /// <summary>
        /// Platforms specific category for display name for LCD
        /// </summary>
        public const string LcdDisplayPlatformsSpecificCategory = "RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.LcdDisplayPlatformSpecificValidators";
        /// <summary>
        /// Platforms specific category for TPG ST type validation for LCD
        /// </summary>
        public const string LcdDisplayTpgStTypeValidationCategory = "RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.LcdDisplayTpgStTypeValidators";
        /// <summary>
        /// Platforms specific category for display name for non LCD platforms
        /// </summary>
        public const string NonLcdDisplayPlatformsSpecificCategory = "RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.NonLcdDisplayPlatformSpecificValidators";
        /// <summary>
        /// Validator group key for offset data targets
        /// </summary>
        public const string OffsetDataValidatorKey = "RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.OffsetDataTarget";

        #region Description

        /// <summary>
        /// Format text whose {0} placeholder takes a variable name.
        /// </summary>
        private static readonly String InvalidVariableTypeForProperty = GT._("Invalid type of variable '{0}' for property.");

        /// <summary>
        /// Prebuilt error shared by the dialog-item filters and most HMI-link checks below, so the
        /// same instance is handed out for every type mismatch. The lambdas read it only when they
        /// run, so where it sits among the static initializers does not affect them.
        /// </summary>
        private static readonly ValidationResult m_InvalidVariableTypeError = ValidationResult.CreateError(GT._("Invalid variable type"));
        /// <summary>
        /// Shared error returned by m_StateMappings_Empty when the state mapping list is null or
        /// has no entries.
        /// </summary>
        private static readonly ValidationResult m_EmptyOrMissing = ValidationResult.CreateError(GT._("Value is empty or missing"));

        #endregion // Description

        #region PIN

        /// <summary>
        /// Validates the Pin of a LoginGadget: it must be present, exactly four characters long and
        /// made only of characters that Char.IsNumber accepts. The checks run in that order and the
        /// first failure decides the message. For example, "12a4" passes the length test and fails
        /// at index 2, while "123" fails on length before any character is inspected.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(LoginGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<String> m_PinValidator = new ValidatorImplementation<string>(HmiTextGadgetProperties.Pin,
                                                                                        (target, value) =>
                                                                                        {
                                                                                            // Null, empty and whitespace-only strings are
                                                                                            // rejected first, so the later Length and indexer
                                                                                            // access never see null.
                                                                                            if (String.IsNullOrWhiteSpace(value))
                                                                                            {
                                                                                                return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueEmptyOrMissing);
                                                                                            }
                                                                                            // Length is counted in UTF-16 chars, so a five-digit
                                                                                            // value such as "12345" stops here.
                                                                                            if (value.Length != 4)
                                                                                            {
                                                                                                return ValidationResult.CreateError(GT._("PIN has to be exactly 4 numbers long"));
                                                                                            }

                                                                                            // The loop returns on the first character that is
                                                                                            // not numeric, so at most one character error is
                                                                                            // reported.
                                                                                            for (Int32 charPos = 0; charPos < value.Length; charPos++)
                                                                                            {
                                                                                                if (!Char.IsNumber(value[charPos]))
                                                                                                {
                                                                                                    return ValidationResult.CreateError(GT._("Only \"0\" to \"9\" characters are allowed."));
                                                                                                }
                                                                                            }

                                                                                            return ValidationResult.OK;
                                                                                        },
                                                                                        false);

        #endregion PIN

        #region Timeout
        /// <summary>
        /// Validates the LoginGadget Timeout. A negative span is an error; otherwise any non-zero
        /// seconds component gives a warning, matching the message about export. TimeSpan.Seconds
        /// is the 0 to 59 component, so 5 min 30 s (TotalSeconds 330, Seconds 30) warns, 1 h 0 min
        /// 0 s passes, and 2 min 0.4 s also passes because its Seconds is 0.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(LoginGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<TimeSpan> m_Timeoutvalidator = new ValidatorImplementation<TimeSpan>(HmiTextGadgetProperties.Timeout,
                                                                                        (target, value) =>
                                                                                        {
                                                                                            // TotalSeconds is tested first, so a negative span
                                                                                            // such as -90 s gets the negative-value error and
                                                                                            // never reaches the truncation warning (its Seconds
                                                                                            // would be -30).
                                                                                            if (value.TotalSeconds < 0)
                                                                                            {
                                                                                                return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
                                                                                            }
                                                                                            // Only the seconds component triggers the warning;
                                                                                            // whole minutes and hours pass untouched.
                                                                                            if (value.Seconds > 0)
                                                                                            {
                                                                                                return ValidationResult.CreateWarning(GT._("Seconds will be truncated during export."));
                                                                                            }

                                                                                            return ValidationResult.OK;

                                                                                        },
                                                                                        false);
        #endregion Timeout

        #region FormattingString_Analog

        /// <summary>
        /// Checks the FormattingString of analog indicator, analog setter and RealTPGGadget gadgets
        /// whatever the platform. Null or empty is accepted; otherwise only '#', '.' and ',' may
        /// appear, with at most one decimal mark, and more than five '#' only warns. Examples:
        /// "##.###" counts 5 and passes, "###,###" counts 6 and warns, "#.#,#" fails on the second
        /// mark, and "0.00" fails on its first character.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<String> m_FormattingString_Analog = new ValidatorImplementation<string>(HmiTextGadgetProperties.FormattingString,
                                                                                               (target, value) =>
                                                                                               {
                                                                                                   if (!String.IsNullOrEmpty(value))
                                                                                                   {
                                                                                                       // Set by the first '.' or ','. The two marks count
                                                                                                       // as the same kind, so both "#.#.#" and "#.#,#"
                                                                                                       // fail.
                                                                                                       Boolean decimalMarkAlreadyProcessed = false;
                                                                                                       // Counts every '#', before and after the decimal
                                                                                                       // mark alike, so the limit of five applies to the
                                                                                                       // whole pattern rather than to the fraction part.
                                                                                                       Int32 decimalPlaces = 0;

                                                                                                       foreach (var character in value)
                                                                                                       {
                                                                                                           switch (character)
                                                                                                           {
                                                                                                               // Each '#' adds one place, wherever it stands in the
                                                                                                               // pattern.
                                                                                                               case '#':
                                                                                                                   ++decimalPlaces;
                                                                                                                   break;
                                                                                                               // Both '.' and ',' fall into one case, so either can
                                                                                                               // act as the single decimal mark.
                                                                                                               case '.':
                                                                                                               case ',':
                                                                                                                   if (decimalMarkAlreadyProcessed)
                                                                                                                   {
                                                                                                                       return ValidationResult.CreateError(GT._("More than one decimal mark is not allowed."));
                                                                                                                   }
                                                                                                                   else
                                                                                                                   {
                                                                                                                       decimalMarkAlreadyProcessed = true;
                                                                                                                   }
                                                                                                                   break;
                                                                                                               // Any other character, spaces and digits included,
                                                                                                               // ends the scan with an error immediately.
                                                                                                               default:
                                                                                                                   return ValidationResult.CreateError(GT._("Only \"#\", \".\" and \",\" characters are allowed."));
                                                                                                           }
                                                                                                       }

                                                                                                       // Evaluated only after the whole string passed the
                                                                                                       // character scan, so a structural error always wins
                                                                                                       // over the place-count warning.
                                                                                                       var validationError = decimalPlaces > 5 ?
                                                                                                                                 ValidationResult.CreateWarning(SH.Format(HmiTemplateValidationErrors.TooManyNumericalPlaces, 5)) :
                                                                                                                                 null;

                                                                                                       return validationError ?? ValidationResult.OK;
                                                                                                   }

                                                                                                   return ValidationResult.OK;
                                                                                               },
                                                                                               false);


        #endregion FormattingString_Analog

        #region Template
        /// <summary>
        /// Requires the Template link of an HmiTemplateGadget to point at an existing template. A
        /// null link, a link whose Template is null, and a template flagged IsDeleted all produce
        /// the AssignedTemplateDoesntExist error.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof (HmiTemplateGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<TemplateLink> m_TemplateLinkValidation = new ValidatorImplementation<TemplateLink>(HmiTextGadgetProperties.Template,
                                                                                              (target, value) => value != null && value.Template != null && !value.Template.IsDeleted ?
                                                                                                              ValidationResult.OK :
                                                                                                              ValidationResult.CreateError(HmiTemplateValidationErrors.AssignedTemplateDoesntExist),
                                                                                              false);
        #endregion Template

        #region DisplayNameLcd StaticTextGadgets specific platforms

        /// <summary>
        /// LCD-category half of the DisplayNameLcd pair for static text, template and login
        /// gadgets. It delegates to DisplayNameLcdValidation_StaticTextGadgets with ignoreOpenable
        /// false, so TextLengthValidation adds one character for gadgets that IsOpenableGadget
        /// reports as openable.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(StaticTextGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(HmiTemplateGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(LoginGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_StaticTextGadgets_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) => DisplayNameLcdValidation_StaticTextGadgets(target, value, platform, device, false), true);

        /// <summary>
        /// Non-LCD-category counterpart with FilteringModes.Deny. It is identical except that
        /// ignoreOpenable is true, so the bare normalized text length is measured without the
        /// openable surcharge.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(StaticTextGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(HmiTemplateGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(LoginGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_StaticTextGadgets_NonLcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) => DisplayNameLcdValidation_StaticTextGadgets(target, value, platform, device, true), true);

        #endregion DisplayNameLcd StaticTextGadgets specific platforms

        #region DisplayNameLcd AlarmStatus specific platforms

        /// <summary>
        /// DisplayNameLcd check for alarm status and alarm point gadgets in the LCD category. The
        /// counted length is the normalized text, plus one when AutomatedSpaces is on, plus two
        /// further characters. For example, "Alarm1" with automated spaces counts 6 + 1 + 2 = 9,
        /// and an openable gadget adds one more in TextLengthValidation.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AlarmPointGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_AlarmStatusGadget_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) =>
                                                                          {
                                                                              // Without a platform or a device there are no
                                                                              // terminal capabilities to compare against, so the
                                                                              // text is accepted.
                                                                              if (platform == null || device == null)
                                                                              {
                                                                                  return ValidationResult.OK;
                                                                              }

                                                                              // The out value argument overwrites the lambda's own
                                                                              // value parameter with the normalized text, so every
                                                                              // later length figure is measured on what the LCD
                                                                              // will show rather than on what was typed. When the
                                                                              // terminal has no LCD, value becomes null.
                                                                              var toRet = TextPrevalidation(TerminalProperties.HwCapabilities.Get(device), platform, value, out string capsKey, out value, out var lcdLength, out var maxLcdLength);
                                                                              // Covers three exits: an unsupported LCD (value
                                                                              // null, result OK), an empty text with nothing to
                                                                              // measure, and an error from prevalidation. An
                                                                              // invalid-character warning alone does not stop the
                                                                              // length check; it travels on in toRet.
                                                                              if (string.IsNullOrEmpty(value) || toRet.Level >= ValidationResult.Levels.Error)
                                                                              {
                                                                                  return toRet;
                                                                              }

                                                                              // Starts from the normalized length, not the length
                                                                              // of the original input.
                                                                              Int32 totalTextLength = value.Length;
                                                                              if (HmiTextGadgetProperties.AutomatedSpaces.Get(target))
                                                                              {
                                                                                  ++totalTextLength;
                                                                              }

                                                                              // Two extra characters are counted in this
                                                                              // LCD-category variant only; the non-LCD variant
                                                                              // below leaves them out.
                                                                              totalTextLength += 2;

                                                                              // toRet carries any invalid-character warning into
                                                                              // TextLengthValidation, which keeps it unless the
                                                                              // length produces an error.
                                                                              return TextLengthValidation(target, totalTextLength, lcdLength, maxLcdLength, toRet, false);
                                                                          }, true);

        /// <summary>
        /// Non-LCD-category counterpart of the alarm DisplayNameLcd check. It takes the same steps
        /// but adds no two extra characters and passes ignoreOpenable true, so "Alarm1" with
        /// automated spaces counts 7.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AlarmPointGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_AlarmStatusGadget_NonLcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) =>
                                                                          {
                                                                              if (platform == null || device == null)
                                                                              {
                                                                                  return ValidationResult.OK;
                                                                              }

                                                                              var toRet = TextPrevalidation(TerminalProperties.HwCapabilities.Get(device), platform, value, out string capsKey, out value, out var lcdLength, out var maxLcdLength);
                                                                              if (string.IsNullOrEmpty(value) || toRet.Level >= ValidationResult.Levels.Error)
                                                                              {
                                                                                  return toRet;
                                                                              }

                                                                              // Same base count as the LCD variant: the normalized
                                                                              // length plus one for automated spaces.
                                                                              Int32 totalTextLength = value.Length;
                                                                              if (HmiTextGadgetProperties.AutomatedSpaces.Get(target))
                                                                              {
                                                                                  ++totalTextLength;
                                                                              }

                                                                              return TextLengthValidation(target, totalTextLength, lcdLength, maxLcdLength, toRet, true);
                                                                          }, true);

        #endregion AlarmStatus specific platforms

        #region AnalogGadgets specific platforms

        /// <summary>
        /// DisplayNameLcd check for analog gadgets in the LCD category. The LCD line combines name,
        /// formatted number and unit, so DisplayNameRelated_AnalogGadgets rebuilds that line with
        /// the edited name in place of the stored one and measures the result.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_AnalogGadgets_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) => DisplayNameRelated_AnalogGadgets(target, value, platform, device, HmiTextGadgetProperties.DisplayNameLcd, false), true);

        /// <summary>
        /// Non-LCD-category twin of the analog DisplayNameLcd check. With ignoreOpenable true, no
        /// character is added for openable gadgets.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_AnalogGadgets_NonLcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) => DisplayNameRelated_AnalogGadgets(target, value, platform, device, HmiTextGadgetProperties.DisplayNameLcd, true), true);
        #endregion AnalogGadgets specific platforms

        #region FormattingString_AnalogGadgets specific platforms

        /// <summary>
        /// Runs the same combined-line length check when FormattingString is edited.
        /// m_FormattingString_Analog separately checks the pattern's characters, without regard to
        /// platform.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_FormattingString_AnalogGadgets_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.FormattingString,
                                                                          (target, value, platform, device) => DisplayNameRelated_AnalogGadgets(target, value, platform, device, HmiTextGadgetProperties.FormattingString, false), true);

        /// <summary>
        /// Non-LCD-category twin of the FormattingString line check, passing ignoreOpenable true.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_FormattingString_AnalogGadgets_NonLcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.FormattingString,
                                                                          (target, value, platform, device) => DisplayNameRelated_AnalogGadgets(target, value, platform, device, HmiTextGadgetProperties.FormattingString, true), true);
        #endregion FormattingString_AnalogGadgets specific platforms

        #region Unit_AnalogGadgets specific platforms

        /// <summary>
        /// Runs the combined-line check when Unit is edited, so a longer unit can push an otherwise
        /// valid name and format past the display width.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_Unit_AnalogGadgets_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.Unit,
                                                                          (target, value, platform, device) => DisplayNameRelated_AnalogGadgets(target, value, platform, device, HmiTextGadgetProperties.Unit, false), true);

        /// <summary>
        /// Non-LCD-category twin of the Unit line check, passing ignoreOpenable true.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_Unit_AnalogGadgets_NonLcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.Unit,
                                                                          (target, value, platform, device) => DisplayNameRelated_AnalogGadgets(target, value, platform, device, HmiTextGadgetProperties.Unit, true), true);
        #endregion Unit_AnalogGadgets specific platforms

        #region DisplayNameLcd_DigitalGadgets

        /// <summary>
        /// DisplayNameLcd check for digital indicator, digital setter and IntTPGGadget gadgets in
        /// the LCD category. The measured line is the name, an optional space and the longest state
        /// text, assembled by DisplayNameRelated_DigitalGadgets.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_DigitalGadgets_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) => DisplayNameRelated_DigitalGadgets(target, value, platform, device, HmiTextGadgetProperties.DisplayNameLcd, false), true);

        /// <summary>
        /// Non-LCD-category twin of the digital DisplayNameLcd check, passing ignoreOpenable true.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_DigitalGadgets_NonLcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) => DisplayNameRelated_DigitalGadgets(target, value, platform, device, HmiTextGadgetProperties.DisplayNameLcd, true), true);
        #endregion DisplayNameLcd_DigitalGadgets

        #region StatesMapping_DigitalGadgets

        /// <summary>
        /// Runs the digital line check when StatesMapping changes. The mapping list is reduced to
        /// its longest text before the call; a null list becomes a null text, which
        /// DisplayNameRelated_DigitalGadgets accepts without measuring.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<StateMappings> m_StatesMapping_DigitalGadgets_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<StateMappings>(HmiTextGadgetProperties.StatesMapping,
                                                                          (target, value, platform, device) => DisplayNameRelated_DigitalGadgets(target, value == null ? null : value.GetLongestText(), platform, device, HmiTextGadgetProperties.StatesMapping, false), true);

        /// <summary>
        /// Non-LCD-category twin of the StatesMapping line check, passing ignoreOpenable true.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<StateMappings> m_StatesMapping_DigitalGadgets_NonLcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<StateMappings>(HmiTextGadgetProperties.StatesMapping,
                                                                          (target, value, platform, device) => DisplayNameRelated_DigitalGadgets(target, value == null ? null : value.GetLongestText(), platform, device, HmiTextGadgetProperties.StatesMapping, true), true);
        #endregion StatesMapping_DigitalGadgets

        #region DisplayNameLcd_BoolTpgGadget

        /// <summary>
        /// DisplayNameLcd check for BoolTPGGadget in the LCD category. The measured line is the
        /// name, an optional space and a state text chosen by DisplayNameRelated_BoolTpg.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_BoolTpgGadget_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) => DisplayNameRelated_BoolTpg(target, value, platform, device, HmiTextGadgetProperties.DisplayNameLcd, false), true);

        /// <summary>
        /// Non-LCD-category twin for the BoolTPGGadget name, passing ignoreOpenable true.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_DisplayNameLcd_BoolTpgGadget_NonDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.DisplayNameLcd,
                                                                          (target, value, platform, device) => DisplayNameRelated_BoolTpg(target, value, platform, device, HmiTextGadgetProperties.DisplayNameLcd, true), true);
        #endregion DisplayNameLcd_BoolTpgGadget

        #region TrueText_BoolTpgGadget

        /// <summary>
        /// Runs the BoolTPGGadget line check when TrueText is edited; the edited text becomes the
        /// state part of the measured line.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_TrueText_BoolTpgGadget_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.TrueText,
                                                                          (target, value, platform, device) => DisplayNameRelated_BoolTpg(target, value, platform, device, HmiTextGadgetProperties.TrueText, false), true);

        /// <summary>
        /// Non-LCD-category twin of the TrueText line check, passing ignoreOpenable true.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_TrueText_BoolTpgGadget_NonDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.TrueText,
                                                                          (target, value, platform, device) => DisplayNameRelated_BoolTpg(target, value, platform, device, HmiTextGadgetProperties.TrueText, true), true);
        #endregion TrueText_BoolTpgGadget

        #region FalseText_BoolTpgGadget

        /// <summary>
        /// Runs the BoolTPGGadget line check when FalseText is edited, with the edited text as the
        /// state part.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(LcdDisplayPlatformsSpecificCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_FalseText_BoolTpgGadget_LcdDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.FalseText,
                                                                          (target, value, platform, device) => DisplayNameRelated_BoolTpg(target, value, platform, device, HmiTextGadgetProperties.FalseText, false), true);

        /// <summary>
        /// Non-LCD-category twin of the FalseText line check, passing ignoreOpenable true.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [DeployPlatformValidatorCategory(NonLcdDisplayPlatformsSpecificCategory, FilteringModes.Deny)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<String> m_FalseText_BoolTpgGadget_NonDisplayPlatforms =
                new DeployPlatformSensitivePropertyValueValidator<String>(HmiTextGadgetProperties.FalseText,
                                                                          (target, value, platform, device) => DisplayNameRelated_BoolTpg(target, value, platform, device, HmiTextGadgetProperties.FalseText, true), true);

        #endregion FalseText_BoolTpgGadget

        #region Analog Gadget Link - SelectVariableDialog

        /// <summary>
        /// Filters the variables offered in the select-variable dialog for the Link of analog
        /// indicator and setter gadgets. Its group key, LinkDialogTargetFilter, sets it apart from
        /// the DefaultValidatorGroup checks. Both overloads of AnalogGadgetPredicate are passed,
        /// one for each kind of type information a dialog item can carry.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_AnalogGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                             CreateDefaultLinkDialogPredicate(AnalogGadgetPredicate, AnalogGadgetPredicate),
                                                                                                                                                             false);

        /// <summary>
        /// Builds a dialog-item validator from two predicates: typePredicate for items exposing an
        /// ST Type and typeSectionPredicate for items exposing a DataTypeSection. The returned
        /// lambda tests three wrapper interfaces in a fixed order and uses only the first that
        /// matches; if that branch's type is null or fails, later branches are not tried. A null
        /// item, or one matching none of the interfaces, gets m_InvalidVariableTypeError.
        /// </summary>
        private static System.Func<object, IDialogItemWrapper, ValidationResult> CreateDefaultLinkDialogPredicate(Func<Type, Boolean> typePredicate,
                                                                                                                   Func<DataTypeSection, Boolean> typeSectionPredicate)
        {
            return (target, dialogItem) =>
                   {
                       // Data source variables expose a DataTypeSection instead of an ST Type, so
                       // the section predicate is used here.
                       if (dialogItem is IDialogItemWrapperWithDataSourceVariable dataSourceVariableItem)
                       {
                           // A null section skips the predicate and falls through to the
                           // invalid-type error.
                           DataTypeSection type = dataSourceVariableItem.Type;

                           if (type != null &&
                               typeSectionPredicate(type))
                           {
                               return ValidationResult.OK;
                           }
                       }
                       else if (dialogItem is IDialogItemWrapperWithLibraryElement libraryElementItem)
                       {
                           // Library elements are judged by their ST Type through typePredicate.
                           Type type = libraryElementItem.Type;

                           if (type != null &&
                               typePredicate(type))
                           {
                               return ValidationResult.OK;
                           }
                       }
                       else if (dialogItem is IDialogItemWrapperWithVariableModel variableModelItem)
                       {
                           // Variable-model items use the same Type predicate as library elements.
                           Type type = variableModelItem.Type;

                           if (type != null &&
                               typePredicate(type))
                           {
                               return ValidationResult.OK;
                           }
                       }

                       // Reached on a failed predicate, a null type, or an item of none of the
                       // expected wrapper kinds.
                       return m_InvalidVariableTypeError;
                   };
        }

        /// <summary>
        /// Same three-way dispatch as CreateDefaultLinkDialogPredicate, but returns a bool so
        /// callers can combine it with other tests, as the HmiTemplateGadget dialog filters do
        /// before returning their own error. As in the factory, only the first matching wrapper
        /// interface is consulted, and a null item yields false.
        /// </summary>
        private static bool EvaluateIDialogItemVariableTypePredicate(IDialogItemWrapper dialogItem,
                                                                     Func<Type, Boolean> typePredicate,
                                                                     Func<DataTypeSection, Boolean> typeSectionPredicate)
        {
            // The order of the is-tests decides the branch when a wrapper implements more than one
            // of these interfaces.
            if (dialogItem is IDialogItemWrapperWithDataSourceVariable dataSourceVariableItem)
            {
                DataTypeSection type = dataSourceVariableItem.Type;

                if (type != null &&
                    typeSectionPredicate(type))
                {
                    return true;
                }
            }
            else if (dialogItem is IDialogItemWrapperWithLibraryElement libraryElementItem)
            {
                Type type = libraryElementItem.Type;

                if (type != null &&
                    typePredicate(type))
                {
                    return true;
                }
            }
            else if (dialogItem is IDialogItemWrapperWithVariableModel variableModelItem)
            {
                Type type = variableModelItem.Type;

                if (type != null &&
                    typePredicate(type))
                {
                    return true;
                }
            }

            return false;
        }

        #region Analog Gadget Types Evaluation

        /// <summary>
        /// Accepts the ST types that an analog gadget can show: bool, integer, real or enumerated.
        /// The type is first passed through BackendHelpers.GetTypeBaseType, so the tests apply to
        /// the type returned there rather than to the declared one.
        /// </summary>
        public static bool AnalogGadgetPredicate(Type type)
        {
            // The parameter is reassigned, so every test below sees the resolved type.
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsBoolVariableType() ||
                   type.IsIntegerVariableType() ||
                   type.IsRealVariableType() ||
                   type.IsEnumeratedType();
        }

        /// <summary>
        /// DataTypeSection counterpart of the analog predicate, used for data source variables,
        /// offset data and HMI links with a section. Other sections pass only when they resolve to
        /// a bool, integer or real elementary kind; a section without an elementary kind returns
        /// false.
        /// </summary>
        public static bool AnalogGadgetPredicate(DataTypeSection typeSection)
        {
            if (typeSection.IsEnumType())
            {
                // Always enum
                return true;
            }

            // A failed TryGetElementaryTypeKind means the section is not elementary, which ends in
            // false.
            if (typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind kind))
            {
                return kind.IsBoolKind() ||
                       kind.IsIntegerKind() ||
                       kind.IsRealKind();
            }

            return false;
        }

        #endregion Analog Gadget Types Evaluation

        #endregion Analog Gadget Link - SelectVariableDialog

        #region Digital Gadget Link - SelectVariableDialog

        /// <summary>
        /// Dialog filter for the Link of digital indicator and setter gadgets.
        /// DigitalGadgetPredicate differs from the analog predicate only in leaving out real types.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_DigitalGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                              CreateDefaultLinkDialogPredicate(DigitalGadgetPredicate, DigitalGadgetPredicate),
                                                                                                                                                              false);
        #region Digital Gadget Types Evaluation

        /// <summary>
        /// Accepts bool, integer and enumerated types after GetTypeBaseType resolution. Real types
        /// are rejected, so a real-typed variable that passes AnalogGadgetPredicate fails here.
        /// </summary>
        public static bool DigitalGadgetPredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsBoolVariableType() ||
                   type.IsIntegerVariableType() ||
                   type.IsEnumeratedType();
        }

        /// <summary>
        /// Section form of the digital predicate: enum sections pass, elementary sections pass when
        /// their kind is bool or integer, and all others fail.
        /// </summary>
        public static bool DigitalGadgetPredicate(DataTypeSection typeSection)
        {
            if (typeSection.IsEnumType())
            {
                // Always enum
                return true;
            }

            if (typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind kind))
            {
                return kind.IsBoolKind() ||
                       kind.IsIntegerKind();
            }

            return false;
        }

        #endregion Digital Gadget Types Evaluation

        #endregion Digital Gadget Link - SelectVariableDialog

        #region BoolTPG Gadget Link - SelectVariableDialog

        /// <summary>
        /// Dialog filter for the BoolTPGGadget Link: an item passes only when its type or its
        /// section satisfies the IsBoolTPG extension.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_BoolTpgGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                                CreateDefaultLinkDialogPredicate(BoolTPGPredicate, BoolTPGPredicate),
                                                                                                                                                                false);
        #region BoolTpg Gadget Types Evaluation

        /// <summary>
        /// Delegates wholly to IsBoolTPG on the declared type, with no GetTypeBaseType step, unlike
        /// the analog and digital predicates.
        /// </summary>
        public static bool BoolTPGPredicate(Type type)
        {
            return type.IsBoolTPG();
        }

        /// <summary>
        /// Section overload, delegating to the IsBoolTPG extension for sections.
        /// </summary>
        public static bool BoolTPGPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsBoolTPG();
        }

        #endregion BoolTpg Gadget Types Evaluation

        #endregion BoolTPG Gadget Link - SelectVariableDialog

        #region IntTPG Gadget Link - SelectVariableDialog

        /// <summary>
        /// Dialog filter for the IntTPGGadget Link, built on the IsIntTPG checks.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_IntTpgGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                                CreateDefaultLinkDialogPredicate(IntTPGPredicate, IntTPGPredicate),
                                                                                                                                                                false);
        #region IntTpg Gadget Types Evaluation

        /// <summary>
        /// No GetTypeBaseType step: the declared type itself must satisfy IsIntTPG.
        /// </summary>
        public static bool IntTPGPredicate(Type type)
        {
            return type.IsIntTPG();
        }

        /// <summary>
        /// Section overload, delegating to IsIntTPG for sections.
        /// </summary>
        public static bool IntTPGPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsIntTPG();
        }

        #endregion IntTpg Gadget Types Evaluation

        #endregion IntTPG Gadget Link - SelectVariableDialog

        #region RealTPG Gadget Link - SelectVariableDialog

        /// <summary>
        /// Dialog filter for the RealTPGGadget Link; both predicates behind it call IsDoubleTPG.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_RealTpgGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                                 CreateDefaultLinkDialogPredicate(RealTPGPredicate, RealTPGPredicate),
                                                                                                                                                                 false);
        #region RealTpg Gadget Types Evaluation

        /// <summary>
        /// Declared type is tested directly with IsDoubleTPG.
        /// </summary>
        public static bool RealTPGPredicate(Type type)
        {
            return type.IsDoubleTPG();
        }

        public static bool RealTPGPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsDoubleTPG();
        }

        #endregion RealTpg Gadget Types Evaluation

        #endregion RealTPG Gadget Link - SelectVariableDialog

        #region HmiTemplateGadget Link - SelectVariableDialog

        /// <summary>
        /// Type-independent dialog filter for the HmiTemplateGadget Link, applied whatever template
        /// is assigned. It accepts program wrappers, wrappers of controller or dataSource items,
        /// and variables whose type is a non-TPG function block; everything else gets the
        /// invalid-type error. The template-specific filter below narrows this by template type.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(HmiTemplateGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_HmiTemplateGadgetDialogItemValidator_Invariant = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                                        (target, value) =>
                                                                                                                                                                        {
                                                                                                                                                                            // Program wrappers, with or without a data source,
                                                                                                                                                                            // are accepted without inspecting any variable type.
                                                                                                                                                                            if (value is DataSourceProgramWrapper || value is ProgramWrapper)
                                                                                                                                                                            {
                                                                                                                                                                                return ValidationResult.OK;
                                                                                                                                                                            }

                                                                                                                                                                            // An item wrapper is decided here alone: if its item
                                                                                                                                                                            // is neither a controller nor a dataSource item, the
                                                                                                                                                                            // function-block test below is not attempted.
                                                                                                                                                                            if (value is IDialogItemWrapperWithItem itemItem)
                                                                                                                                                                            {
                                                                                                                                                                                return itemItem.Item.IsAnyItemOf("controller", "dataSource") ?
                                                                                                                                                                                       ValidationResult.OK :
                                                                                                                                                                                       m_InvalidVariableTypeError;
                                                                                                                                                                            }

                                                                                                                                                                            // Both lambdas require a function block
                                                                                                                                                                            // (FunctionBlockType or FBSection) and exclude TPG
                                                                                                                                                                            // blocks, so a TPG instance fails although it is a
                                                                                                                                                                            // function block.
                                                                                                                                                                            if (EvaluateIDialogItemVariableTypePredicate(value,
                                                                                                                                                                                                                         type => type is FunctionBlockType && !type.IsTPG(),
                                                                                                                                                                                                                         typeSection => typeSection is FBSection && !typeSection.IsTPG()))
                                                                                                                                                                            {
                                                                                                                                                                                return ValidationResult.OK;
                                                                                                                                                                            }

                                                                                                                                                                            return m_InvalidVariableTypeError;
                                                                                                                                                                        },
                                                                                                                                                                        false);

        /// <summary>
        /// Template-specific dialog filter for HmiTemplateGadget: it reads the gadget's Template
        /// and accepts only the link kind that template type expects. With no template link, no
        /// template, or a template type outside the three handled ones, every item is accepted,
        /// leaving those cases to m_TemplateLinkValidation and the invariant filter.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(HmiTemplateGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_HmiTemplateGadgetDialogItemValidator_TemplateSpecific = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                                                (target, value) =>
                                                                                                                                                                                {
                                                                                                                                                                                    // The target is the gadget; its current Template
                                                                                                                                                                                    // value selects the branch below.
                                                                                                                                                                                    TemplateLink templateLink = HmiTextGadgetProperties.Template.Get(target);
                                                                                                                                                                                    if (templateLink == null)
                                                                                                                                                                                    {
                                                                                                                                                                                        return ValidationResult.OK;
                                                                                                                                                                                    }

                                                                                                                                                                                    IHmiTemplate template = templateLink.Template;
                                                                                                                                                                                    if (template == null)
                                                                                                                                                                                    {
                                                                                                                                                                                        return ValidationResult.OK;
                                                                                                                                                                                    }

                                                                                                                                                                                    // Each handled case returns OK on a match and
                                                                                                                                                                                    // otherwise breaks out to the shared invalid-type
                                                                                                                                                                                    // error after the switch.
                                                                                                                                                                                    switch (template.TemplateType)
                                                                                                                                                                                    {
                                                                                                                                                                                        // Function-block data source templates: only non-TPG
                                                                                                                                                                                        // function block variables pass.
                                                                                                                                                                                        case HmiTemplateType.CustomWithFbDataSourceValues:
                                                                                                                                                                                            if (EvaluateIDialogItemVariableTypePredicate(value,
                                                                                                                                                                                                                                         type => type is FunctionBlockType && !type.IsTPG(),
                                                                                                                                                                                                                                         typeSection => typeSection is FBSection && !typeSection.IsTPG()))
                                                                                                                                                                                            {
                                                                                                                                                                                                return ValidationResult.OK;
                                                                                                                                                                                            }
                                                                                                                                                                                            break;
                                                                                                                                                                                        // Program data source templates: only program
                                                                                                                                                                                        // wrappers pass.
                                                                                                                                                                                        case HmiTemplateType.CustomWithProgramDataSourceValue:
                                                                                                                                                                                            if (value is DataSourceProgramWrapper || value is ProgramWrapper)
                                                                                                                                                                                            {
                                                                                                                                                                                                return ValidationResult.OK;
                                                                                                                                                                                            }
                                                                                                                                                                                            break;
                                                                                                                                                                                        // Plain custom templates: only wrappers of
                                                                                                                                                                                        // controller or dataSource items pass, so a program
                                                                                                                                                                                        // wrapper accepted by the invariant filter still
                                                                                                                                                                                        // fails here.
                                                                                                                                                                                        case HmiTemplateType.Custom:
                                                                                                                                                                                            if (value is IDialogItemWrapperWithItem itemItem &&
                                                                                                                                                                                                itemItem.Item.IsAnyItemOf("controller", "dataSource"))
                                                                                                                                                                                            {
                                                                                                                                                                                                return ValidationResult.OK;
                                                                                                                                                                                            }
                                                                                                                                                                                            break;
                                                                                                                                                                                        // Template types not listed above are accepted
                                                                                                                                                                                        // without checks.
                                                                                                                                                                                        default:
                                                                                                                                                                                            return ValidationResult.OK;
                                                                                                                                                                                    }

                                                                                                                                                                                    return m_InvalidVariableTypeError;
                                                                                                                                                                                },
                                                                                                                                                                                true);

        #endregion HmiTemplateGadget Link - SelectVariableDialog

        #region AlarmStatus & AlarmPoint Link - SelectVariableDialog

        /// <summary>
        /// Dialog filter for the AlarmStatusGadget Link: only items whose type or section satisfies
        /// IsAlarm pass.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_AlarmGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                             CreateDefaultLinkDialogPredicate(AlarmPredicate, AlarmPredicate),
                                                                                                                                                             false);

        /// <summary>
        /// Both Alarm overloads delegate to the IsAlarm extension without base-type resolution.
        /// </summary>
        public static bool AlarmPredicate(Type type)
        {
            return type.IsAlarm();
        }

        public static bool AlarmPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsAlarm();
        }


        /// <summary>
        /// Dialog filter for the AlarmPointGadget Link, based on IsAlarmPoint for types and
        /// sections.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmPointGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_AlarmPointGadgetDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.Link,
                                                                                                                                                                  CreateDefaultLinkDialogPredicate(AlarmPointPredicate, AlarmPointPredicate),
                                                                                                                                                                  false);

        /// <summary>
        /// Declared type is tested directly, with no GetTypeBaseType step.
        /// </summary>
        public static bool AlarmPointPredicate(Type type)
        {
            return type.IsAlarmPoint();
        }

        public static bool AlarmPointPredicate(DataTypeSection typeSection)
        {
            return typeSection.IsAlarmPoint();
        }


        /// <summary>
        /// Dialog filter for the AlarmStatusVariable property of AlarmStatusGadget; it accepts
        /// integer variables through AlarmStatusVariablePredicate.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_AlarmGadgetAlarmStatusVariableDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.AlarmStatusVariable,
                                                                                                                                                                               CreateDefaultLinkDialogPredicate(AlarmStatusVariablePredicate, AlarmStatusVariablePredicate),
                                                                                                                                                                               false);

        /// <summary>
        /// Accepts only integer types, after GetTypeBaseType resolution.
        /// </summary>
        public static bool AlarmStatusVariablePredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsIntegerVariableType();
        }

        /// <summary>
        /// Section form: enum sections pass, and so do elementary integer sections. The
        /// short-circuit &amp;&amp; reads kind only when TryGetElementaryTypeKind succeeded.
        /// </summary>
        public static bool AlarmStatusVariablePredicate(DataTypeSection typeSection)
        {
            return typeSection.IsEnumType() ||
                   (typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind kind) && kind.IsIntegerKind());
        }


        /// <summary>
        /// Dialog filter for the ResetVariable of AlarmStatusGadget; only bool variables pass.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_AlarmGadgetResetVariableDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.ResetVariable,
                                                                                                                                                                            CreateDefaultLinkDialogPredicate(ResetVariablePredicate, ResetVariablePredicate),
                                                                                                                                                                            false);

        /// <summary>
        /// Bool only, after base-type resolution. The section overload below requires an elementary
        /// bool kind, so enum sections fail there.
        /// </summary>
        public static bool ResetVariablePredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsBoolVariableType();
        }

        /// <summary>
        /// A non-elementary section ends in false through the &amp;&amp; short circuit.
        /// </summary>
        public static bool ResetVariablePredicate(DataTypeSection typeSection)
        {
            return typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind kind) && kind.IsBoolKind();
        }



        /// <summary>
        /// Dialog filter for the AcknowledgeVariable of AlarmStatusGadget, with the same bool-only
        /// rule as the reset variable.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_AlarmGadgetAcknowledgeVariableDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.AcknowledgeVariable,
                                                                                                                                                                                  CreateDefaultLinkDialogPredicate(AcknowledgeVariablePredicate, AcknowledgeVariablePredicate),
                                                                                                                                                                                  false);

        /// <summary>
        /// Same bool-only rule as ResetVariablePredicate, after GetTypeBaseType.
        /// </summary>
        public static bool AcknowledgeVariablePredicate(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            return type.IsBoolVariableType();
        }

        public static bool AcknowledgeVariablePredicate(DataTypeSection typeSection)
        {
            return typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind kind) && kind.IsBoolKind();
        }


        #endregion AlarmStatus & AlarmPoint Link - SelectVariableDialog

        #region SystemDateTime Link - SelectVariableDialog

        /// <summary>
        /// Dialog filter for SystemDateTimeConnection of the system date-time indicator and setter
        /// gadgets. No type test is made: the item must be a wrapper of a controller or dataSource
        /// item, so variable and program wrappers are rejected.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(SystemDateTimeIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        [PropertyValueValidatorMetadata(typeof(SystemDateTimeSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter")]
        private static readonly ValidatorImplementation<IDialogItemWrapper> m_SystemDateTimeGadgetConnectionDialogItemValidator = new ValidatorImplementation<IDialogItemWrapper>(HmiTextGadgetProperties.SystemDateTimeConnection,
                                                                                                                                                                                  (target, value) => (value is IDialogItemWrapperWithItem itemItem &&
                                                                                                                                                                                                      itemItem.Item.IsAnyItemOf("controller", "dataSource")) ?
                                                                                                                                                                                                     ValidationResult.OK :
                                                                                                                                                                                                     m_InvalidVariableTypeError,
                                                                                                                                                                                  false);

        #endregion SystemDateTime Link - SelectVariableDialog

        #region Analog Gadget Link - OffsetData

        #region Analog Gadget OffsetData Predicate

        /// <summary>
        /// Builds the offset-data link validator from a section predicate only, as HmiOffsetData is
        /// judged through its TypeSection. Missing or incorrect data is reported before the type is
        /// read; a null value becomes Ignored only when ignoreEmptyLink is true, and each use in
        /// this class leaves it false. A correct link whose section is null or fails the predicate
        /// gets an invalid-type error naming the section's full identifier, or null without a
        /// section.
        /// </summary>
        private static System.Func<object, HmiOffsetData, ValidationResult> CreateDefaultOffsetDataValidator(Func<DataTypeSection, bool> typeSectionPredicate,
                                                                                                             Boolean ignoreEmptyLink = false)
        {
            return (target, value) =>
                   {
                       // The null test must come first: thanks to the short-circuit ||, IsCorrect
                       // is read only on a non-null value.
                       if ((value == null) || (!value.IsCorrect))
                       {
                           if ((value == null) && ignoreEmptyLink)
                           {
                               return ValidationResult.Ignored;
                           }

                           // The value itself, possibly null, is handed to the error builder.
                           return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(value);
                       }

                       DataTypeSection type = value.TypeSection;

                       if (type != null && typeSectionPredicate(type))
                       {
                           return ValidationResult.OK;
                       }

                       // The ?. operator passes null to the error builder when the correct link
                       // has no section.
                       return HmiTemplateValidationErrors.CreateInvalidVariableTypeError(type?.GetFullNameIdentifier());
                   };
        }
        /// <summary>
        /// Builds an offset-data validator step for step like CreateDefaultOffsetDataValidator:
        /// null or incorrect data first, then the section predicate, with the same Ignored,
        /// invalid-offset and invalid-type outcomes.
        /// </summary>
        private static System.Func<object, HmiOffsetData, ValidationResult> EvaluateOffsetDataTypePredicate(Func<DataTypeSection, bool> typeSectionPredicate,
                                                                                                            Boolean ignoreEmptyLink = false)
        {
            return (target, value) =>
                   {
                       if ((value == null) || (!value.IsCorrect))
                       {
                           if ((value == null) && ignoreEmptyLink)
                           {
                               return ValidationResult.Ignored;
                           }

                           return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(value);
                       }

                       DataTypeSection type = value.TypeSection;

                       if (type != null && typeSectionPredicate(type))
                       {
                           return ValidationResult.OK;
                       }

                       return HmiTemplateValidationErrors.CreateInvalidVariableTypeError(type?.GetFullNameIdentifier());
                   };
        }

        #endregion Analog Gadget OffsetData Predicate

        #region Analog Gadget Base OffsetData

        /// <summary>
        /// Offset-data link check for analog indicator and setter gadgets, registered under
        /// OffsetDataValidatorKey rather than the default group; it applies AnalogGadgetPredicate
        /// to the section of the offset data.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_AnalogGadgetOffsetDataValidator = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                     CreateDefaultOffsetDataValidator(AnalogGadgetPredicate),
                                                                                                                                                     false);

        /// <summary>
        /// Second offset-data validator on the same Link. Once the type is analog-compatible, it
        /// hands Min, Max and Step to the shared offset-type helper together with that type. A
        /// missing or unsuitable type is Ignored here; m_AnalogGadgetOffsetDataValidator reports
        /// it.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_AnalogGadgetOffsetDataValidator_MinMaxStep = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                                  (target, value) =>
                                                                                                                                                                  {
                                                                                                                                                                      // The null-conditional access lets a missing link
                                                                                                                                                                      // fall through to Ignored instead of throwing;
                                                                                                                                                                      // unlike the base validator, IsCorrect is not
                                                                                                                                                                      // tested.
                                                                                                                                                                      DataTypeSection type = value?.TypeSection;

                                                                                                                                                                      // Boolean return only invalid type
                                                                                                                                                                      if ((type != null) && AnalogGadgetPredicate(type))
                                                                                                                                                                      {
                                                                                                                                                                          // Sections of elementary bool kind stop here with
                                                                                                                                                                          // Ignored.
                                                                                                                                                                          if (type.TryGetElementaryTypeKind(out ElementaryType.Kind kind) && kind.IsBoolKind())
                                                                                                                                                                          {
                                                                                                                                                                              return ValidationResult.Ignored;
                                                                                                                                                                          }

                                                                                                                                                                          // The helper receives the target, the resolved
                                                                                                                                                                          // section and the three property definitions rather
                                                                                                                                                                          // than their values.
                                                                                                                                                                          return HmiTemplateValidationHelpers.MinMaxStepOffsetTypeValidationImplementation(target,
                                                                                                                                                                                                                                                           type,
                                                                                                                                                                                                                                                           HmiTextGadgetProperties.Min,
                                                                                                                                                                                                                                                           HmiTextGadgetProperties.Max,
                                                                                                                                                                                                                                                           HmiTextGadgetProperties.Step);
                                                                                                                                                                      }

                                                                                                                                                                      // Unsuitable or missing types end here, without
                                                                                                                                                                      // adding a second error next to the base
                                                                                                                                                                      // validator's.
                                                                                                                                                                      return ValidationResult.Ignored;
                                                                                                                                                                  },
                                                                                                                                                                  true);

        #endregion Analog Gadget Base OffsetData

        #region Digital Gadget Link - OffsetData

        #region Digital Gadget OffsetData Predicate

        #endregion Digital Gadget OffsetData Predicate

        #region Digital Gadget Base OffsetData

        /// <summary>
        /// Offset-data link check for digital indicator and setter gadgets, using
        /// DigitalGadgetPredicate.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_DigitalGadgetOffsetDataValidator = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                     CreateDefaultOffsetDataValidator(DigitalGadgetPredicate),
                                                                                                                                                     false);
        /// <summary>
        /// Passes the gadget's StatesMapping and the linked offset-data type to
        /// StateMappingsTypeRangesValidationImplementation. This runs only when the type passes
        /// DigitalGadgetPredicate and at least one mapping exists; a missing link, an unsuitable
        /// type or an empty list gives Ignored, and the type case is reported by the base validator
        /// above.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_DigitalGadgetOffsetDataValidator_StatesMapping = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                                   (target, value) =>
                                                                                                                                                                   {
                                                                                                                                                                       DataTypeSection type = value?.TypeSection;

                                                                                                                                                                       if ((type != null) && DigitalGadgetPredicate(type))
                                                                                                                                                                       {
                                                                                                                                                                           // Reads the stored mappings of the target, because
                                                                                                                                                                           // this validator is attached to Link rather than to
                                                                                                                                                                           // StatesMapping.
                                                                                                                                                                           StateMappings stateMapping = HmiTextGadgetProperties.StatesMapping.Get(target);

                                                                                                                                                                           if (stateMapping != null && stateMapping.Count > 0)
                                                                                                                                                                           {
                                                                                                                                                                               return HmiTemplateValidationHelpers.StateMappingsTypeRangesValidationImplementation(stateMapping, type);
                                                                                                                                                                           }
                                                                                                                                                                       }

                                                                                                                                                                       return ValidationResult.Ignored;
                                                                                                                                                                   },
                                                                                                                                                                   true);
        #endregion Digital Gadget Base OffsetData


        #endregion Digital Gadget Link - OffsetData

        #region BoolTpgGadget Link - OffsetData

        #region BoolTpgGadget OffsetData Predicate

        #endregion BoolTpgGadget OffsetData Predicate

        #region BoolTpgGadget Base OffsetData

        /// <summary>
        /// Offset-data link check for BoolTPGGadget: the section must satisfy IsBoolTPG.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_BoolTpgGadgetOffsetDataValidator = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                      CreateDefaultOffsetDataValidator(BoolTPGPredicate),
                                                                                                                                                      false);
        #endregion BoolTpgGadget Base OffsetData


        #endregion BoolTpgGadget Link - OffsetData

        #region IntTpgGadget Link - OffsetData

        #region IntTpgGadget OffsetData Predicate

        #endregion IntTpgGadget OffsetData Predicate

        #region IntTpgGadget Base OffsetData

        /// <summary>
        /// Offset-data link check for IntTPGGadget: the section must satisfy IsIntTPG.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_IntTpgGadgetOffsetDataValidator = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                     CreateDefaultOffsetDataValidator(IntTPGPredicate),
                                                                                                                                                     false);
        #endregion IntTpgGadget Base OffsetData


        #endregion IntTpgGadget Link - OffsetData

        #region RealTpgGadget Link - OffsetData

        #region RealTpgGadget OffsetData Predicate

        #endregion RealTpgGadget OffsetData Predicate

        #region RealTpgGadget Base OffsetData

        /// <summary>
        /// Offset-data link check for RealTPGGadget: the section must satisfy IsDoubleTPG.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_RealTpgGadgetOffsetDataValidator = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                      CreateDefaultOffsetDataValidator(RealTPGPredicate),
                                                                                                                                                      false);
        #endregion RealTpgGadget Base OffsetData


        #endregion RealTpgGadget Link - OffsetData

        #region Tpg Gadgets TpgValueLinks

        /// <summary>
        /// Validates the TpgValueLinkProperty list of the three TPG gadgets: at least one entry
        /// must be non-null and IsCorrect. For example, [null, incorrect] fails with
        /// UnableToWriteTPGInnerLinks, [incorrect, correct] passes, and a null or empty list fails.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<IEnumerable<HmiOffsetData>> m_TpgValueOffsetDataValidator = new ValidatorImplementation<IEnumerable<HmiOffsetData>>(HmiTextGadgetProperties.TpgValueLinkProperty,
                                                                                                                                                                       (target, values) => values == null || !values.Any(v => v != null && v.IsCorrect) ?
                                                                                                                                                                                           ValidationResult.CreateError(HmiTemplateValidationErrors.UnableToWriteTPGInnerLinks) :
                                                                                                                                                                                           ValidationResult.OK,
                                                                                                                                                                       false);

        #endregion Tpg Gadgets TpgValueLinks

        #region Tpg Gadgets TpgOutputLinks

        /// <summary>
        /// Applies the same at-least-one-correct rule to TpgOutputLinkProperty of the three TPG
        /// gadgets.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<IEnumerable<HmiOffsetData>> m_TpgOutputOffsetDataValidator = new ValidatorImplementation<IEnumerable<HmiOffsetData>>(HmiTextGadgetProperties.TpgOutputLinkProperty,
                                                                                                                                                                           (target, values) => values == null || !values.Any(v => v != null && v.IsCorrect) ?
                                                                                                                                                                                               ValidationResult.CreateError(HmiTemplateValidationErrors.UnableToWriteTPGInnerLinks) :
                                                                                                                                                                                               ValidationResult.OK,
                                                                                                                                                                           false);

        #endregion Tpg Gadgets TpgOutputLinks

        #region Bool/Int/RealTpg Gadgets Link - OffsetData Lcd

        /// <summary>
        /// TPG link check in its own category, LcdDisplayTpgStTypeValidationCategory: a correct
        /// offset-data link must have a section for which TpgLcdMenuExportPartBase.TryGetTPGStType
        /// succeeds. The lambda reads neither platform nor device.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, OffsetDataValidatorKey)]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, OffsetDataValidatorKey)]
        [DeployPlatformValidatorCategory(LcdDisplayTpgStTypeValidationCategory, FilteringModes.Allow)]
        private static readonly DeployPlatformSensitivePropertyValueValidator<HmiOffsetData> m_TpgStTypeOffsetDataValidator = new DeployPlatformSensitivePropertyValueValidator<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                                                           (target, value, platform, device) =>
                                                                                                                                                                                           {
                                                                                                                                                                                               // Missing or incorrect data is accepted here; the
                                                                                                                                                                                               // offset-data validators keyed on the same Link
                                                                                                                                                                                               // report those cases.
                                                                                                                                                                                               if (value == null || !value.IsCorrect)
                                                                                                                                                                                               {
                                                                                                                                                                                                   return ValidationResult.OK;
                                                                                                                                                                                               }

                                                                                                                                                                                               DataTypeSection type = value.TypeSection;
                                                                                                                                                                                               // The discard drops the resolved type; only whether
                                                                                                                                                                                               // one exists matters.
                                                                                                                                                                                               if (!TpgLcdMenuExportPartBase.TryGetTPGStType(type, out _))
                                                                                                                                                                                               {
                                                                                                                                                                                                   return HmiTemplateValidationErrors.CreateInvalidVariableTypeError(type?.GetFullNameIdentifier());
                                                                                                                                                                                               }

                                                                                                                                                                                               return ValidationResult.OK;
                                                                                                                                                                                           },
                                                                                                                                                                                           false);

        #endregion Bool/Int/RealTpg Gadgets Link - OffsetData Lcd

        #region AlarmStatus Gadget Link - OffsetData

        #region AlarmStatus Gadget OffsetData Predicate

        #endregion AlarmStatus Gadget OffsetData Predicate

        #region AlarmStatus Gadget Base OffsetData

        // Link
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_AlarmGadgetOffsetDataValidator = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.Link,
                                                                                                                                                     CreateDefaultOffsetDataValidator(AlarmPredicate),
                                                                                                                                                     false);

        // Reset Variable
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_AlarmGadgetResetVariableOffsetDataValidator = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.ResetVariable,
                                                                                                                                                              CreateDefaultOffsetDataValidator(ResetVariablePredicate),
                                                                                                                                                              false);

        // Acknowledge Variable
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, OffsetDataValidatorKey)]
        private static readonly ValidatorImplementation<HmiOffsetData> m_AlarmGadgetAcknowledgeVariableOffsetDataValidator = new ValidatorImplementation<HmiOffsetData>(HmiTextGadgetProperties.AcknowledgeVariable,
                                                                                                                                                                       CreateDefaultOffsetDataValidator(AcknowledgeVariablePredicate),
                                                                                                                                                                       false);

        #endregion AlarmStatus Gadget Base OffsetData

        #endregion AlarmStatus Gadget Link - OffsetData

        #endregion Analog Gadget Link - OffsetData

        #region Analog Gadget Link - HmiLink

        #region Analog Gadget Link Predicate

        /// <summary>
        /// Builds an HmiLinkBase validator from a Type predicate and a section predicate. It first
        /// asks LinkHelpers for a DataTypeSection and accepts on a match; if there is no section or
        /// it fails, it asks for a variable Type and tries the Type predicate. Either source
        /// passing is enough. All validators built here keep ignoreEmptyLink false, so a null link
        /// ends in m_InvalidVariableTypeError.
        /// </summary>
        private static System.Func<object, HmiLinkBase, ValidationResult> CreateDefaultLinkValidator(Func<Type, Boolean> stTypePredicate,
                                                                                                     Func<DataTypeSection, Boolean> typeSectionPredicate,
                                                                                                     Boolean ignoreEmptyLink = false)
        {
            return (target, value) =>
                   {
                       // The extra null test covers a lookup that reports success yet yields no
                       // section.
                       if (LinkHelpers.TryGetTypeSection(value, out DataTypeSection typeSection) && typeSection != null)
                       {
                           if (typeSectionPredicate(typeSection))
                           {
                               return ValidationResult.OK;
                           }
                       }

                       // Reached both when there was no section and when the section failed, so a
                       // link whose section fails but whose Type passes is still OK.
                       if (LinkHelpers.TryGetVariableType(value, out Type type) && type != null)
                       {
                           if (stTypePredicate(type))
                           {
                               return ValidationResult.OK;
                           }
                       }

                       // Ignored is returned only for a null link and only when ignoreEmptyLink
                       // was set; a non-null link that fails both predicates is always an error.
                       return ignoreEmptyLink && value == null ?
                                              ValidationResult.Ignored :
                                              m_InvalidVariableTypeError;
                   };
        }

        #endregion Analog Gadget Link Predicate

        #region Analog Gadget Base Link

        /// <summary>
        /// HMI-link check of the analog Link in the default group, built on both
        /// AnalogGadgetPredicate overloads so links with a section and links with a Type are judged
        /// alike.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_AnalogGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.Link,
                                                                                                                                                 CreateDefaultLinkValidator(AnalogGadgetPredicate, AnalogGadgetPredicate),
                                                                                                                                                 false);

        #endregion Analog Gadget Base Link

        #region Digital Gadget Link - HmiLink

        #region Digital Gadget Link Predicate

        #endregion Digital Gadget Link Predicate

        #region Digital Gadget Base Link

        /// <summary>
        /// HMI-link check of the digital Link, using the bool, integer and enum predicates.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_DigitalGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.Link,
                                                                                                                                                 CreateDefaultLinkValidator(DigitalGadgetPredicate, DigitalGadgetPredicate),
                                                                                                                                                 false);

        #endregion Digital Gadget Base Link

        #endregion Digital Gadget Link - HmiLink

        #region BoolTpg Gadget Link - HmiLink

        #region BoolTpg Gadget Link Predicate

        #endregion BoolTpg Gadget Link Predicate

        #region BoolTpg Gadget Base Link

        /// <summary>
        /// HMI-link check of the BoolTPGGadget Link; both predicates defer to IsBoolTPG.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(BoolTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_BoolTpgGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.Link,
                                                                                                                                                CreateDefaultLinkValidator(BoolTPGPredicate, BoolTPGPredicate),
                                                                                                                                                false);

        #endregion BoolTpg Gadget Base Link

        #endregion BoolTpg Gadget Link - HmiLink

        #region IntTpg Gadget Link - HmiLink

        #region IntTpg Gadget Link Predicate

        #endregion IntTpg Gadget Link Predicate

        #region IntTpg Gadget Base Link

        /// <summary>
        /// HMI-link check of the IntTPGGadget Link; both predicates defer to IsIntTPG.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_IntTpgGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.Link,
                                                                                                                                                CreateDefaultLinkValidator(IntTPGPredicate, IntTPGPredicate),
                                                                                                                                                false);

        #endregion IntTpg Gadget Base Link

        #endregion IntTpg Gadget Link - HmiLink

        #region RealTpg Gadget Link - HmiLink

        #region RealTpg Gadget Link Predicate

        #endregion RealTpg Gadget Link Predicate

        #region RealTpg Gadget Base Link

        /// <summary>
        /// HMI-link check of the RealTPGGadget Link; both predicates defer to IsDoubleTPG.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_RealTpgGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.Link,
                                                                                                                                                 CreateDefaultLinkValidator(RealTPGPredicate, RealTPGPredicate),
                                                                                                                                                 false);

        #endregion RealTpg Gadget Base Link

        #endregion RealTpg Gadget Link - HmiLink

        #region HmiTemplateGadget Link - HmiLink

        /// <summary>
        /// Type-independent HMI-link rule for HmiTemplateGadget. Null is accepted, program links
        /// pass, chain-type device links are judged by their inner link, and other device links
        /// pass. Remaining links must resolve to a non-TPG function block. The template-specific
        /// validator below adds the rules of the assigned template type.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(HmiTemplateGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_HmiTemplateGadgetHmiLinkValidator_Invariant = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.Link,
                                                                                                                                                             (target, value) =>
                                                                                                                                                             {
                                                                                                                                                                 // An empty link passes this rule.
                                                                                                                                                                 if (value == null)
                                                                                                                                                                 {
                                                                                                                                                                     return ValidationResult.OK;
                                                                                                                                                                 }

                                                                                                                                                                 // A DeviceLink that is also a chain link is replaced
                                                                                                                                                                 // by its inner link so the checks below see that
                                                                                                                                                                 // link; a plain DeviceLink is accepted outright.
                                                                                                                                                                 if (value is DeviceLink)
                                                                                                                                                                 {
                                                                                                                                                                     if (value is IHmiChainLink link)
                                                                                                                                                                     {
                                                                                                                                                                         value = link.InnerLink;
                                                                                                                                                                     }
                                                                                                                                                                     else
                                                                                                                                                                     {
                                                                                                                                                                         return ValidationResult.OK;
                                                                                                                                                                     }
                                                                                                                                                                 }

                                                                                                                                                                 // Tested after unwrapping, so a chain whose inner
                                                                                                                                                                 // link is a program link passes here as well.
                                                                                                                                                                 if (value is IHmiProgramLink)
                                                                                                                                                                 {
                                                                                                                                                                     return ValidationResult.OK;
                                                                                                                                                                 }

                                                                                                                                                                 // The section path and the Type path exclude each
                                                                                                                                                                 // other: if a section is found but is not a non-TPG
                                                                                                                                                                 // FBSection, the variable Type is never consulted.
                                                                                                                                                                 if (LinkHelpers.TryGetTypeSection(value, out DataTypeSection typeSection))
                                                                                                                                                                 {
                                                                                                                                                                     if (typeSection is FBSection && !typeSection.IsTPG())
                                                                                                                                                                     {
                                                                                                                                                                         return ValidationResult.OK;
                                                                                                                                                                     }
                                                                                                                                                                 }
                                                                                                                                                                 else if (LinkHelpers.TryGetVariableType(value, out Type type))
                                                                                                                                                                 {
                                                                                                                                                                     if (type is FunctionBlockType && !type.IsTPG())
                                                                                                                                                                     {
                                                                                                                                                                         return ValidationResult.OK;
                                                                                                                                                                     }
                                                                                                                                                                 }

                                                                                                                                                                 // Reached by links whose section or Type is not a
                                                                                                                                                                 // non-TPG function block, or that yield neither.
                                                                                                                                                                 return m_InvalidVariableTypeError;
                                                                                                                                                             },
                                                                                                                                                             false);

        /// <summary>
        /// HMI-link rule that depends on the assigned template's type. A null link, a missing
        /// template link or template, and an unhandled template type are accepted. Each handled
        /// case returns directly, so there is no shared fall-through error as in the dialog filter.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(HmiTemplateGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_HmiTemplateGadgetHmiLinkValidator_TemplateSpecific = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.Link,
                                                                                                                                                                      (target, value) =>
                                                                                                                                                                      {
                                                                                                                                                                          if (value == null)
                                                                                                                                                                          {
                                                                                                                                                                              return ValidationResult.OK;
                                                                                                                                                                          }

                                                                                                                                                                          // The gadget's current Template selects the branch
                                                                                                                                                                          // below.
                                                                                                                                                                          TemplateLink templateLink = HmiTextGadgetProperties.Template.Get(target);
                                                                                                                                                                          if (templateLink == null)
                                                                                                                                                                          {
                                                                                                                                                                              return ValidationResult.OK;
                                                                                                                                                                          }

                                                                                                                                                                          IHmiTemplate template = templateLink.Template;
                                                                                                                                                                          if (template == null)
                                                                                                                                                                          {
                                                                                                                                                                              return ValidationResult.OK;
                                                                                                                                                                          }

                                                                                                                                                                          switch (template.TemplateType)
                                                                                                                                                                          {
                                                                                                                                                                              // Function-block data source templates: the same
                                                                                                                                                                              // section-then-Type test as the invariant rule, but
                                                                                                                                                                              // chain links are not unwrapped first.
                                                                                                                                                                              case HmiTemplateType.CustomWithFbDataSourceValues:
                                                                                                                                                                                  if (LinkHelpers.TryGetTypeSection(value, out DataTypeSection typeSection))
                                                                                                                                                                                  {
                                                                                                                                                                                      if ((typeSection is FBSection && !typeSection.IsTPG()))
                                                                                                                                                                                      {
                                                                                                                                                                                          return ValidationResult.OK;
                                                                                                                                                                                      }
                                                                                                                                                                                  }
                                                                                                                                                                                  else if (LinkHelpers.TryGetVariableType(value, out Type type))
                                                                                                                                                                                  {
                                                                                                                                                                                      if (type is FunctionBlockType && !type.IsTPG())
                                                                                                                                                                                      {
                                                                                                                                                                                          return ValidationResult.OK;
                                                                                                                                                                                      }
                                                                                                                                                                                  }

                                                                                                                                                                                  return m_InvalidVariableTypeError;
                                                                                                                                                                              // Program data source templates: a program link
                                                                                                                                                                              // passes on its own or as the inner link of a chain
                                                                                                                                                                              // link; a chain with any other inner link fails.
                                                                                                                                                                              case HmiTemplateType.CustomWithProgramDataSourceValue:
                                                                                                                                                                                  if (value is IHmiProgramLink)
                                                                                                                                                                                  {
                                                                                                                                                                                      return ValidationResult.OK;
                                                                                                                                                                                  }
                                                                                                                                                                                  if (value is IHmiChainLink chainLink2 && chainLink2.InnerLink is IHmiProgramLink)
                                                                                                                                                                                  {
                                                                                                                                                                                      return ValidationResult.OK;
                                                                                                                                                                                  }

                                                                                                                                                                                  return m_InvalidVariableTypeError;
                                                                                                                                                                              // Custom templates: only a DeviceLink that is not a
                                                                                                                                                                              // chain link passes, so a chain link fails here even
                                                                                                                                                                              // when the invariant rule accepted it through its
                                                                                                                                                                              // inner link.
                                                                                                                                                                              case HmiTemplateType.Custom:
                                                                                                                                                                                  if ((value as DeviceLink) != null && !(value is IHmiChainLink))
                                                                                                                                                                                  {
                                                                                                                                                                                      return ValidationResult.OK;
                                                                                                                                                                                  }

                                                                                                                                                                                  return m_InvalidVariableTypeError;
                                                                                                                                                                              // Other template types are accepted without checks.
                                                                                                                                                                              default:
                                                                                                                                                                                  return ValidationResult.OK;
                                                                                                                                                                          }
                                                                                                                                                                      },
                                                                                                                                                                      true);

        #endregion HmiTemplateGadget Link - HmiLink

        #region AlarmStatus Gadget Link - HmiLink

        #region AlarmStatus Gadget Link Predicate

        // Link
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_AlarmGadgetHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.Link,
                                                                                                                                                CreateDefaultLinkValidator(AlarmPredicate, AlarmPredicate),
                                                                                                                                                false);

        // Alarm Status Variable
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_AlarmGadgetAlarmStatusVariableHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.AlarmStatusVariable,
                                                                                                                                                                   CreateDefaultLinkValidator(AlarmStatusVariablePredicate, AlarmStatusVariablePredicate),
                                                                                                                                                                   false);

        // Reset Variable 
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_AlarmGadgetResetVariableHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.ResetVariable,
                                                                                                                                                          CreateDefaultLinkValidator(ResetVariablePredicate, ResetVariablePredicate),
                                                                                                                                                          false);
        // Acknowledge Variable
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AlarmStatusGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_AlarmGadgetAcknowledgeVariableHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.AcknowledgeVariable,
                                                                                                                                                                 CreateDefaultLinkValidator(AcknowledgeVariablePredicate, AcknowledgeVariablePredicate),
                                                                                                                                                                 false);

        #endregion AlarmStatus Gadget Link Predicate

        #region AlarmStatus Gadget Base Link

        #endregion AlarmStatus Gadget Base Link

        #endregion AlarmStatus Gadget Link - HmiLink

        #region SystemDateTime Gadget Link - HmiLink

        /// <summary>
        /// Connection rule for SystemDateTimeIndicatorGadget. The conditional operator binds last,
        /// so the whole || chain is its condition: the link is rejected when it is null, not a
        /// DeviceLink, a chain link with no inner link, or a template link. For example, a
        /// DeviceLink chain with a non-null inner link that is not itself a template link is OK.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(SystemDateTimeIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<HmiLinkBase> m_SystemDateTimeGadgetConnectionHmiLinkValidator = new ValidatorImplementation<HmiLinkBase>(HmiTextGadgetProperties.SystemDateTimeConnection,
                                                                                                                                                               (target, value) => value == null ||
                                                                                                                                                                                  (!(value is DeviceLink) ||
                                                                                                                                                                                   value is IHmiChainLink chainLink && chainLink.InnerLink == null) ||
                                                                                                                                                                                  value is IHmiTemplateLink ?
                                                                                                                                                                                      ValidationResult.CreateError(DeviceLinkValidationErrors.EntryHasToBeOfTypeControllerVariable) :
                                                                                                                                                                                      ValidationResult.OK,
                                                                                                                                                                               false);

        #endregion SystemDateTime Gadget Link - HmiLink

        #endregion Analog Gadget Link - HmiLink

        #region StateMappings TpgGadgets

        #region StateMappings TpgGadgets

        /// <summary>
        /// Requires at least one state mapping for digital indicator, digital setter and
        /// IntTPGGadget gadgets; null and an empty list both return the shared m_EmptyOrMissing
        /// error.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<StateMappings> m_StateMappings_Empty = new ValidatorImplementation<StateMappings>(HmiTextGadgetProperties.StatesMapping,
                                                                                                                                          (target, value) => value == null || value.Count == 0 ?
                                                                                                                                                             m_EmptyOrMissing :
                                                                                                                                                             ValidationResult.OK,
                                                                                                                                          true);

        /// <summary>
        /// Checks each state text against the terminal's LCD character set through
        /// TextPrevalidation. The loop stops at the first error and otherwise keeps the most severe
        /// result. Lengths are not checked here; the StatesMapping validators that call
        /// DisplayNameRelated_DigitalGadgets measure the combined line.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly DeployPlatformSensitivePropertyValueValidator<StateMappings> m_StateMappings_Texts = new DeployPlatformSensitivePropertyValueValidator<StateMappings>(HmiTextGadgetProperties.StatesMapping,
                                                                                                                                                                                        (target, value, platform, device) =>
                                                                                                                                                                                        {
                                                                                                                                                                                            // Starts at OK so any warning found in the loop
                                                                                                                                                                                            // raises it.
                                                                                                                                                                                            ValidationResult toRet = ValidationResult.OK;

                                                                                                                                                                                            // Without mappings, a platform or a device, the
                                                                                                                                                                                            // result stays OK.
                                                                                                                                                                                            if (value != null && value.Count > 0 && platform != null && device != null)
                                                                                                                                                                                            {
                                                                                                                                                                                                // The capabilities are fetched once and reused for
                                                                                                                                                                                                // every mapping.
                                                                                                                                                                                                var caps = TerminalProperties.HwCapabilities.Get(device);

                                                                                                                                                                                                foreach (var stateMapping in value)
                                                                                                                                                                                                {
                                                                                                                                                                                                    // The normalized text and the widths from the out
                                                                                                                                                                                                    // arguments are not used here; only the returned
                                                                                                                                                                                                    // result counts.
                                                                                                                                                                                                    var validation = PropertyGridRulesValidationTextGadgets.TextPrevalidation(caps, platform, stateMapping.Text, out string capsKey, out string normalizedText, out int lcdLength, out int maxLcdLength);
                                                                                                                                                                                                    // The first error ends the scan, so later mappings
                                                                                                                                                                                                    // are not inspected.
                                                                                                                                                                                                    if (validation.Level >= ValidationResult.Levels.Error)
                                                                                                                                                                                                    {
                                                                                                                                                                                                        return validation;
                                                                                                                                                                                                    }

                                                                                                                                                                                                    // The strict comparison keeps the first result of a
                                                                                                                                                                                                    // given level, so with two invalid texts the warning
                                                                                                                                                                                                    // names the first.
                                                                                                                                                                                                    if (validation.Level > toRet.Level)
                                                                                                                                                                                                    {
                                                                                                                                                                                                        toRet = validation;
                                                                                                                                                                                                    }
                                                                                                                                                                                                }
                                                                                                                                                                                            }

                                                                                                                                                                                            return toRet;
                                                                                                                                                                                        },
                                                                                                                                                                                        true);

        /// <summary>
        /// Passes the mappings and the gadget's current Link to
        /// StateMappingsTypeRangesValidationImplementation. Without mappings it returns OK and
        /// leaves the empty case to m_StateMappings_Empty.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DigitalIndicatorGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(DigitalSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(IntTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<StateMappings> m_StateMappings_Values = new ValidatorImplementation<StateMappings>(HmiTextGadgetProperties.StatesMapping,
                                                                                                                                           (target, value) =>
                                                                                                                                           {
                                                                                                                                               // An empty or null list skips the range check.
                                                                                                                                               if (value != null && value.Count > 0)
                                                                                                                                               {
                                                                                                                                                   var link = HmiTextGadgetProperties.Link.Get(target);

                                                                                                                                                   return HmiTemplateValidationHelpers.StateMappingsTypeRangesValidationImplementation(value, link);
                                                                                                                                               }

                                                                                                                                               return ValidationResult.OK;
                                                                                                                                           },
                                                                                                                                           true);

        #endregion StateMappings TpgGadgets

        #region Min/Step/Max TpgGadgets

        /// <summary>
        /// Step validator for AnalogSetterGadget and RealTPGGadget: a negative step is an error,
        /// and otherwise the shared Min/Max/Step helper decides. A null step skips the sign test,
        /// because a lifted comparison with null is false, and goes straight to the helper.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<Double?> m_Step = new ValidatorImplementation<Double?>(HmiTextGadgetProperties.Step,
                                                                                                               (target, value) =>
                                                                                                               {
                                                                                                                   if (value < 0)
                                                                                                                   {
                                                                                                                       return ValidationResult.CreateError(HmiTemplateValidationErrors.ValueCantBeNegative);
                                                                                                                   }

                                                                                                                   // Arguments are the target, the new value, the
                                                                                                                   // property being edited, the Link, then Min, Max and
                                                                                                                   // Step; m_Min and m_Max make the same call with
                                                                                                                   // their own property as the edited one.
                                                                                                                   return HmiTemplateValidationHelpers.MinMaxStepValidationImplementation(target,
                                                                                                                                                                                          value,
                                                                                                                                                                                          HmiTextGadgetProperties.Step,
                                                                                                                                                                                          HmiTextGadgetProperties.Link,
                                                                                                                                                                                          HmiTextGadgetProperties.Min,
                                                                                                                                                                                          HmiTextGadgetProperties.Max,
                                                                                                                                                                                          HmiTextGadgetProperties.Step,
                                                                                                                                                                                          true);
                                                                                                               },
                                                                                                               true);

        /// <summary>
        /// Min validator: the same shared helper call, with Min as the edited property and no sign
        /// restriction of its own.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<Double?> m_Min = new ValidatorImplementation<Double?>(HmiTextGadgetProperties.Min,
                                                                                                              (target, value) => HmiTemplateValidationHelpers.MinMaxStepValidationImplementation(target,
                                                                                                                                                                                         value,
                                                                                                                                                                                         HmiTextGadgetProperties.Min,
                                                                                                                                                                                         HmiTextGadgetProperties.Link,
                                                                                                                                                                                         HmiTextGadgetProperties.Min,
                                                                                                                                                                                         HmiTextGadgetProperties.Max,
                                                                                                                                                                                         HmiTextGadgetProperties.Step,
                                                                                                                                                                                         true),
                                                                                                              true);

        /// <summary>
        /// Max validator: the same shared helper call, with Max as the edited property.
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(AnalogSetterGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        [PropertyValueValidatorMetadata(typeof(RealTPGGadget), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        private static readonly ValidatorImplementation<Double?> m_Max = new ValidatorImplementation<Double?>(HmiTextGadgetProperties.Max,
                                                                                                              (target, value) => HmiTemplateValidationHelpers.MinMaxStepValidationImplementation(target,
                                                                                                                                                                                           value,
                                                                                                                                                                                           HmiTextGadgetProperties.Max,
                                                                                                                                                                                           HmiTextGadgetProperties.Link,
                                                                                                                                                                                           HmiTextGadgetProperties.Min,
                                                                                                                                                                                           HmiTextGadgetProperties.Max,
                                                                                                                                                                                           HmiTextGadgetProperties.Step,
                                                                                                                                                                                           true),
                                                                                                              true);

        #endregion Min/Step/Max TpgGadgets

        #region Utils

        /// <summary>
        /// Length check for DisplayNameLcd of static text, template and login gadgets.
        /// Prevalidation normalizes the text and reads the LCD widths, then the normalized length
        /// goes to TextLengthValidation. For example, on a line of 16 visible and 20 maximum
        /// characters, a non-openable 18-character name warns about overlap and a 21-character name
        /// is an error.
        /// </summary>
        private static ValidationResult DisplayNameLcdValidation_StaticTextGadgets(object target, string value, DeployPlatformRegistration platform, RALROVO.ApplicationModel.Infrastructure.Document.Item device, bool ignoreOpenable)
        {
            // A missing platform or device means there are no capabilities to compare against.
            if (platform == null || device == null)
            {
                return ValidationResult.OK;
            }

            // The value parameter is reused for the normalized text; a null result means the
            // terminal has no LCD.
            var toRet = TextPrevalidation(TerminalProperties.HwCapabilities.Get(device), platform, value, out string capsKey, out value, out var lcdLength, out var maxLcdLength);
            // A prevalidation error is returned before measuring; an invalid-character warning
            // continues and is passed along.
            if (string.IsNullOrEmpty(value) || toRet.Level >= ValidationResult.Levels.Error)
            {
                return toRet;
            }

            return TextLengthValidation(target, value.Length, lcdLength, maxLcdLength, toRet, ignoreOpenable);
        }

        /// <summary>
        /// Rebuilds the full LCD line of an analog gadget to check its length when DisplayNameLcd,
        /// FormattingString or Unit changes. For each of the three, changedProperty decides whether
        /// the incoming newText or the target's stored value is used, so the check sees the line as
        /// it would be after the edit. HmiTemplateExportHelpers.CombineFormattingString builds the
        /// line, with AutomatedSpaces passed in, and the normalized result is measured.
        /// </summary>
        private static ValidationResult DisplayNameRelated_AnalogGadgets(Object target, String newText, DeployPlatformRegistration platform, RALROVO.ApplicationModel.Infrastructure.Document.Item device, PropertyDefinitionBase changedProperty, Boolean ignoreOpenable)
        {
            // An empty new value skips the check, so clearing any of the three parts is accepted
            // here.
            if (platform == null || device == null || String.IsNullOrEmpty(newText))
            {
                return ValidationResult.OK;
            }

            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get(device);

            String displayName;
            // changedProperty is compared by Equals with each definition; when it matches none of
            // the three, all parts come from the target.
            if (changedProperty.Equals(HmiTextGadgetProperties.DisplayNameLcd))
            {
                displayName = newText;
            }
            else
            {
                displayName = HmiTextGadgetProperties.DisplayNameLcd.Get(target);
            }

            String formattingString;
            if (changedProperty.Equals(HmiTextGadgetProperties.FormattingString))
            {
                formattingString = newText;
            }
            else
            {
                formattingString = HmiTextGadgetProperties.FormattingString.Get(target);
            }

            String unit;
            if (changedProperty.Equals(HmiTextGadgetProperties.Unit))
            {
                unit = newText;
            }
            else
            {
                unit = HmiTextGadgetProperties.Unit.Get(target);
            }

            // Passed to the combiner, which decides where the automated spaces go.
            Boolean autoSpaces = HmiTextGadgetProperties.AutomatedSpaces.Get(target);

            String text = HmiTemplateExportHelpers.CombineFormattingString(displayName, formattingString, unit, autoSpaces);
            var toRet = TextPrevalidation(caps, platform, text, out string capsKey, out text, out var lcdLength, out var maxLcdLength);
            // The normalized combined line replaces text, so its length is measured rather than
            // the raw input's.
            if (string.IsNullOrEmpty(text) || toRet.Level >= ValidationResult.Levels.Error)
            {
                return toRet;
            }

            return TextLengthValidation(target, text.Length, lcdLength, maxLcdLength, toRet, ignoreOpenable);
        }

        /// <summary>
        /// Digital counterpart: the LCD line is DisplayNameLcd, one space when AutomatedSpaces is
        /// set, and the longest state text. The edited value replaces the stored one, and edits of
        /// the name and of the mapping list both arrive here. For example, name "Pump" with
        /// automated spaces and longest state "RUNNING" gives "Pump RUNNING", 12 characters before
        /// normalization.
        /// </summary>
        private static ValidationResult DisplayNameRelated_DigitalGadgets(Object target, String newText, DeployPlatformRegistration platform, RALROVO.ApplicationModel.Infrastructure.Document.Item device, PropertyDefinitionBase changedProperty, Boolean ignoreOpenable)
        {
            if (platform == null || device == null || String.IsNullOrEmpty(newText))
            {
                return ValidationResult.OK;
            }

            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get(device);

            String displayName;
            if (changedProperty.Equals(HmiTextGadgetProperties.DisplayNameLcd))
            {
                displayName = newText;
            }
            else
            {
                displayName = HmiTextGadgetProperties.DisplayNameLcd.Get(target);
            }

            // A stored null name becomes an empty string, so the interpolation below yields just
            // the space and the state text.
            displayName = displayName ?? String.Empty;

            String longestText;
            if (changedProperty.Equals(HmiTextGadgetProperties.StatesMapping))
            {
                longestText = newText ?? String.Empty;
            }
            else
            {
                // When the name was edited, the state part comes from the stored mappings; no
                // mappings give an empty state part.
                StateMappings stateMappings = HmiTextGadgetProperties.StatesMapping.Get(target);

                if (stateMappings != null)
                {
                    longestText = stateMappings.GetLongestText();
                }
                else
                {
                    longestText = String.Empty;
                }
            }

            Boolean autoSpace = HmiTextGadgetProperties.AutomatedSpaces.Get(target);
            // BoolTPGGadget lines are built the same way: name, optional single space, state text.
            String text = $"{displayName}{(autoSpace ? " " : String.Empty)}{longestText}";
            var toRet = TextPrevalidation(caps, platform, text, out string capsKey, out text, out var lcdLength, out var maxLcdLength);
            if (string.IsNullOrEmpty(text) || toRet.Level >= ValidationResult.Levels.Error)
            {
                return toRet;
            }

            return TextLengthValidation(target, text.Length, lcdLength, maxLcdLength, toRet, ignoreOpenable);
        }

        /// <summary>
        /// BoolTPGGadget line check: DisplayNameLcd, an optional space and a state text. When
        /// TrueText or FalseText is the edited property, the new text alone becomes the state part;
        /// otherwise the longer of the stored TrueText and FalseText is used. Unlike the analog and
        /// digital versions, only a null newText skips the check, so an empty string is still
        /// measured.
        /// </summary>
        private static ValidationResult DisplayNameRelated_BoolTpg(Object target, String newText, DeployPlatformRegistration platform, RALROVO.ApplicationModel.Infrastructure.Document.Item device, PropertyDefinitionBase changedProperty, Boolean ignoreOpenable)
        {
            if (platform == null || device == null || newText == null)
            {
                return ValidationResult.OK;
            }

            ControllerHwCapabilities caps = TerminalProperties.HwCapabilities.Get(device);

            String displayName;
            if (changedProperty.Equals(HmiTextGadgetProperties.DisplayNameLcd))
            {
                displayName = newText;
            }
            else
            {
                // A stored null name becomes empty here; an edited name is used exactly as given.
                displayName = HmiTextGadgetProperties.DisplayNameLcd.Get(target) ?? String.Empty;
            }

            String longestText;
            if (changedProperty.Equals(HmiTextGadgetProperties.TrueText))
            {
                longestText = newText;
            }
            else if (changedProperty.Equals(HmiTextGadgetProperties.FalseText))
            {
                longestText = newText;
            }
            else
            {
                // Null stored texts become empty strings so their lengths can be compared.
                String trueText = HmiTextGadgetProperties.TrueText.Get(target) ?? String.Empty;
                String falseText = HmiTextGadgetProperties.FalseText.Get(target) ?? String.Empty;

                // The strict > means a tie selects falseText, which is the same length, so the
                // count is unaffected.
                if (trueText.Length > falseText.Length)
                {
                    longestText = trueText;
                }
                else
                {
                    longestText = falseText;
                }
            }

            Boolean autoSpace = HmiTextGadgetProperties.AutomatedSpaces.Get(target);
            String text = $"{displayName}{(autoSpace ? " " : String.Empty)}{longestText}";
            var toRet = TextPrevalidation(caps, platform, text, out string capsKey, out text, out var lcdLength, out var maxLcdLength);
            if (string.IsNullOrEmpty(text) || toRet.Level >= ValidationResult.Levels.Error)
            {
                return toRet;
            }

            return TextLengthValidation(target, text.Length, lcdLength, maxLcdLength, toRet, ignoreOpenable);
        }

        #endregion Utils

        #endregion StateMappings TpgGadgets

        #region Utils

        /// <summary>
        /// First step of every LCD text check in this class. It resolves the capability key for the
        /// deploy platform and returns OK, with null text and zero widths, when the terminal
        /// reports no LCD. Otherwise it normalizes the text to the terminal's character set and
        /// reads the visible and maximum character counts. registration.Platform is dereferenced,
        /// so registration must not be null; each caller checks platform and device first.
        /// </summary>
        private static ValidationResult TextPrevalidation(ControllerHwCapabilities termCaps, DeployPlatformRegistration registration, String value, out String capsKey, out String normalizedText, out Int32 lcdLength, out Int32 maxLcdLength)
        {
            // The out parameters get defaults before any early return, so an unsupported LCD
            // leaves normalizedText null and both widths 0, which callers read as nothing to
            // check.
            maxLcdLength = 0;
            lcdLength = 0;
            normalizedText = null;

            // The key is the prefix of the three capability names read below: .available,
            // .maxchars and .chars.
            capsKey = DeployPlatformsManager.Current.GetCapsKey(registration.Platform, DeployPlatformsHmiEditor.LCDPlatform);
            // A missing capability reads as 0, so a terminal that does not declare it counts as
            // having no LCD.
            if (termCaps.TryGetValue($"{capsKey}.available", 0) == 0)
            {
                // HMI LCD isn't supported
                return ValidationResult.OK;
            }

            // The normalizer is built on each call from the capabilities and the same key.
            var charactersNormalization = new HmiTextNormalizer(termCaps, capsKey);
            ValidationResult toRet = ValidationResult.OK;
            if (charactersNormalization == null)
            {
                normalizedText = value;
            }
            else
            {
                bool hasInvalidChars;
                // Invalid characters do not fail validation; they are reported as a warning that
                // shows both the normalized text and the original value.
                normalizedText = charactersNormalization.Normalize(value, out hasInvalidChars);
                if (hasInvalidChars)
                {
                    toRet = ValidationResult.CreateWarning(SH.Format(HmiTemplateValidationErrors.InvalidCharactersInText, normalizedText, value));
                }
            }

            // Missing widths read as 0. A maxLcdLength of 0 later turns the length check off in
            // TextLengthValidation, while an lcdLength of 0 makes any non-empty text exceed the
            // line.
            maxLcdLength = termCaps.TryGetValue($"{capsKey}.maxchars", 0);
            lcdLength = termCaps.TryGetValue($"{capsKey}.chars", 0);

            return toRet;
        }

        /// <summary>
        /// Decides whether a gadget counts as openable, which costs one extra character in
        /// TextLengthValidation. Objects that are not IHmiTextGadget never qualify, gadgets marked
        /// IAlwaysOpenableTextGadget always do, and the others qualify when their menu entry in the
        /// template manager has child entries.
        /// </summary>
        private static bool IsOpenableGadget(object target)
        {
            if (!(target is IHmiTextGadget gadget))
            {
                return false;
            }

            // Tested after the IHmiTextGadget check, so the marker counts only on text gadgets.
            if (target is IAlwaysOpenableTextGadget)
            {
                return true;
            }

            // A gadget without a menu entry in HmiTextTemplateManager.Current is not openable.
            HmiTextMenuEntry entry = HmiTextTemplateManager.Current.GetEntryFromGadget(gadget);
            if (entry == null)
            {
                return false;
            }

            return entry.Children.Count > 0;
        }

        /// <summary>
        /// Compares the measured length with the visible width lcdLength and the hard limit
        /// maxLcdLength. An overflow of up to maxLcdLength - lcdLength characters only warns;
        /// beyond that it is an error. For example, with widths 16 and 20, an openable total of 19
        /// gives 3 + 1 = 4, not above 4, so a warning built with 0, 16, 20; a total of 20 gives 5
        /// and an error built with 0, 20, 25.
        /// </summary>
        private static ValidationResult TextLengthValidation(object target, Int32 totalTextLength, Int32 lcdLength, Int32 maxLcdLength, ValidationResult validationResult, Boolean ignoreOpenable)
        {
            // Negative when the text is shorter than the visible line, zero when it exactly fills
            // it.
            Int32 exceedingChars = totalTextLength - lcdLength;
            // The openable surcharge applies only when the text already fills the line, so a
            // 16-character text on a 16-character line becomes 1 over when the gadget is openable.
            if (!ignoreOpenable && exceedingChars >= 0 && IsOpenableGadget(target))
            {
                ++exceedingChars;
            }

            // Nothing is checked when the terminal reports no maximum, so a zero maxLcdLength
            // accepts any length.
            if (exceedingChars > 0 && maxLcdLength > 0)
            {
                // The headroom between visible and maximum width decides whether the overflow is
                // an error or a warning.
                if (exceedingChars > (maxLcdLength - lcdLength))
                {
                    // An error replaces any incoming warning, such as one about invalid
                    // characters.
                    validationResult = RangeValidationResult.Create(ValidationResult.Levels.Error, "Text is too long", 0, maxLcdLength, maxLcdLength + exceedingChars);
                }
                else if (validationResult.Level < ValidationResult.Levels.Warning)
                {
                    // Replaces only a result below Warning, so an invalid-character warning that
                    // is already present is kept instead of the overlap warning.
                    validationResult = RangeValidationResult.Create(ValidationResult.Levels.Warning, "Text will overlap", 0, lcdLength, lcdLength + exceedingChars);
                }
            }

            return validationResult;
        }

        #endregion Utils
    }
}
