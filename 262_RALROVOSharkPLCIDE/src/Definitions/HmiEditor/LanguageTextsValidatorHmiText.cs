/*
 * Checks HMI text entries against LCD length limits after the base LanguageTextsValidator checks
 * pass. The validation targets are first turned into HmiTextMenuEntry objects. Gadgets are mapped
 * through HmiTextTemplateManager, and otherwise only menu entries are kept. The allowed and
 * overlap limits come from the first entry. Each entry then formats the candidate text as the LCD
 * would show it, and the longest result is measured. A too-long error is reported before an
 * overlap error, and null means the text is accepted. A single shared instance is reached through
 * Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    using Resources = RALROVO.SharkPLC.IDE.HmiEditor.Resources;

    public class LanguageTextsValidatorHmiText : LanguageTextsValidator
    {
        /// <summary>
        /// Lazy builds the instance on first access to Current and hands the same one to every
        /// caller.
        /// </summary>
        private static readonly Lazy<LanguageTextsValidatorHmiText> m_Current = new Lazy<LanguageTextsValidatorHmiText>(() => new LanguageTextsValidatorHmiText());

        /// <summary>
        ///     Singleton like access point for the current is a simple instance
        /// </summary>
        public static LanguageTextsValidatorHmiText Current
        {
            get { return m_Current.Value; }
        }

        /// <summary>
        ///     Validates that the  given languageTexts are supported.
        /// </summary>
        /// <param name="languageTexts"></param>
        /// <param name="validationTargets">Array of hmi text gadgets</param>
        /// <returns></returns>
        public override LanguageTextErrorInfo Validate(IEnumerable<LanguageText> languageTexts, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase changedProperty, object[] validationTargets)
        {
            // A base-class error is returned as is, and the LCD checks run only when the base
            // accepts the texts.
            var returnValue = base.Validate(languageTexts, changedProperty, validationTargets);
            if(returnValue != null)
                return returnValue;

            HmiTextMenuEntry[] targets;
            // The gadget mapping is used only when every target is a gadget. A mixed array keeps
            // just its menu entries, and an empty array yields an empty target list.
            if(validationTargets.All(t => t is IHmiTextGadget))
                targets = validationTargets.OfType<IHmiTextGadget>().Select(gadget => HmiTextTemplateManager.Current.GetEntryFromGadget(gadget)).ToArray();
            else
                targets = validationTargets.OfType<HmiTextMenuEntry>().ToArray();

            int maxAllowedLength, maxOverlapLength;
            // The first entry's limits are applied to every target. With no targets, null is
            // passed to GetMaxAllowedLenghts.
            HmiTextTemplateManager.GetMaxAllowedLenghts(targets.FirstOrDefault(), out maxAllowedLength, out maxOverlapLength);
            var currentLanguageTextLength = 0;
            var longestLanguageText = GetLongestLanguageText(languageTexts, out currentLanguageTextLength);

            // Only the longest language text is formatted through the entries, and the error names
            // that text's language.
            var longestFullTextInformation = GetLongestFullTextLength(targets, GetText(longestLanguageText), changedProperty);

            // Worked example with allowed 20 and overlap 16: a formatted text of 22 characters is
            // too long, one of 18 overlaps, and one of 15 passes.
            if(longestFullTextInformation.Item1.Length > maxAllowedLength)
                return LanguageTextErrorInfo.CreateLanguageTextTooLong(new LanguageText(longestLanguageText.Language, longestFullTextInformation.Item1), maxAllowedLength, Resources.Strings.FormatForLcd);

            if(longestFullTextInformation.Item1.Length > maxOverlapLength)
                return LanguageTextErrorInfo.CreateLanguageTextOverlap(new LanguageText(longestLanguageText.Language, longestFullTextInformation.Item1), maxOverlapLength, Resources.Strings.FormatForLcd);

            return null;
        }

        public override LanguageTextErrorInfo Validate(object value, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase changedProperty, object[] validationTargets)
        {
            var returnValue = base.Validate(value, changedProperty, validationTargets);
            if(returnValue != null)
                return returnValue;

            var targets = validationTargets.All(t => t is IHmiTextGadget)
                ? validationTargets.OfType<IHmiTextGadget>().Select(gadget => HmiTextTemplateManager.Current.GetEntryFromGadget(gadget)).ToArray()
                : validationTargets.OfType<HmiTextMenuEntry>().ToArray();
            int maxAllowedLength, maxOverlapLength;
            HmiTextTemplateManager.GetMaxAllowedLenghts(targets.FirstOrDefault(), out maxAllowedLength, out maxOverlapLength);

            // Alarm acknowledge and alarm memory reset texts are measured as raw text, not through
            // gadget formatting. The error carries an empty language.
            if(changedProperty.Equals(HmiTextGadgetProperties.ActionAlarmAcknowledge) || changedProperty.Equals(HmiTextGadgetProperties.ActionAlarmMemoryReset))
            {
                if(GetText(value).Length > maxAllowedLength)
                    return LanguageTextErrorInfo.CreateLanguageTextTooLong(new LanguageText(string.Empty, GetText(value)), maxAllowedLength, Resources.Strings.FormatForLcd);
                
                if(GetText(value).Length > maxOverlapLength)
                    return LanguageTextErrorInfo.CreateLanguageTextOverlap( new LanguageText(string.Empty, GetText(value)), maxOverlapLength, Resources.Strings.FormatForLcd);
                
                return null;
            }

            // All other properties are measured after each target gadget has formatted the value
            // into its LCD text.
            var longestFullTextInformation = GetLongestFullTextLength(targets, value, changedProperty);

            if(longestFullTextInformation.Item1.Length > maxAllowedLength)
                return LanguageTextErrorInfo.CreateLanguageTextTooLong(new LanguageText(string.Empty, longestFullTextInformation.Item1), maxAllowedLength, Resources.Strings.FormatForLcd);

            if(longestFullTextInformation.Item1.Length > maxOverlapLength)
                return LanguageTextErrorInfo.CreateLanguageTextOverlap(new LanguageText(string.Empty, longestFullTextInformation.Item1), maxOverlapLength, Resources.Strings.FormatForLcd);

            return null;
        }

        /// <summary>
        ///     Get the longest full text based on the gadget targets given.
        /// </summary>
        /// <param name="targets"></param>
        /// <param name="value"></param>
        /// <param name="changedProperty"></param>
        /// <returns></returns>
        private static Tuple<string, string> GetLongestFullTextLength(HmiTextMenuEntry[] targets, object value, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase changedProperty )
        {
            // Item1 carries the longest LCD text; Item2 is returned empty.
            var longestFullText = string.Empty;
            var longestLcdText = string.Empty;

            if(targets != null)
            {
                // Texts are sorted by length, and ties keep their target order because
                // OrderByDescending is stable. A null or empty target list gives an empty string,
                // which measures as length 0.
                longestLcdText = (targets.Select(t => GetLongestTextForLcd(t, value, changedProperty))
                                          .OrderByDescending(text => text.Length).FirstOrDefault()) ?? string.Empty;
            }

            return new Tuple<string, string>(longestLcdText, longestFullText);
        }

        /// <summary>
        ///     Get the text that has the longest visible length for the Lcd if passed through the provided template entry.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        /// <param name="changedProperty"></param>
        /// <returns></returns>
        private static string GetLongestTextForLcd(HmiTextMenuEntry target, object value, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase changedProperty)
        {
            if(target != null)
            {
                var gadget = target.Gadget;
                if(gadget != null)
                {
                    // The gadget builds its LCD string with the changed property replaced by the
                    // new value.
                    var lcdText = gadget.GetUpdatedLcdFormatString(changedProperty, value);
                    // Openable gadgets show a trailing ">" that counts toward the limit, so
                    // "Speed" is measured as "Speed>" with six characters.
                    if(target.HasOpenableGadget)
                        lcdText += ">";

                    return lcdText;
                }
            }

            // A null entry or an entry without a gadget contributes an empty text of length 0.
            return string.Empty;
        }
    }
}
