/*
 * Converts between one string holding several translations, such as "[en]Hello[de]Hallo", and a
 * sequence of language/text pairs, and checks such pairs for errors. LanguageTextsParser splits
 * and joins the string. LanguageTextsValidator runs its checks in a fixed order, either on the
 * pairs directly or on a value that is first reduced to one string and parsed. Each failed check
 * becomes a LanguageTextErrorInfo that holds the offending pair and builds a translated message.
 * The validator is reached through one shared, lazily created instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// One translation; an empty Language marks a plain text that had no language tag.
    /// </summary>
    public struct LanguageText
    {
        public readonly string Language;

        public readonly string Text;

        public LanguageText(string language, string text)
        {
            this.Language= language;
            this.Text = text;
        }
    }


    public static class LanguageTextsParser
    {
        /// <summary>
        /// Yields one pair per matched "[language]text" run, lazily, so the regex runs again on
        /// every enumeration. Some inputs come back as a single pair with an empty language and the
        /// unchanged input: null, blank, two characters or shorter, not starting with '[' plus a
        /// letter, or without any match. For example, "Hello" gives ("", "Hello").
        /// </summary>
        public static IEnumerable<LanguageText> ParseLanguageTextsString(string languageTextsString)
        {
            // The length test makes sure index 1 exists before it is read.
            if (!string.IsNullOrWhiteSpace(languageTextsString) && languageTextsString.Length > 2 && languageTextsString[0] == '[' && char.IsLetter(languageTextsString[1]))
            {
                MatchCollection matches = m_MatchLanguageText.Matches(languageTextsString);
                if (matches.Count > 0)
                {
                    // Parts of the input that do not fit the pattern are skipped. In
                    // "[en][de]Hallo" the "[en]" tag has no text after it, so only ("de", "Hallo")
                    // is returned.
                    for (int i = 0; i < matches.Count; i++)
                    {
                        yield return new LanguageText(matches[i].Groups["language"].Value, matches[i].Groups["text"].Value);
                    }

                    // Stops here so the fallback pair below is produced only when nothing matched.
                    yield break;
                }
            }

            yield return new LanguageText(string.Empty, languageTextsString);
        }

        /// <summary>
        /// Inverse of ParseLanguageTextsString. A null or empty sequence gives null, and a single
        /// pair gives its text alone, or "[lang]text" if it has a language. With two or more pairs,
        /// each is written as "[lang]text" in order, even one with an empty language; for example
        /// ("en","Hi"),("de","Hallo") gives "[en]Hi[de]Hallo".
        /// </summary>
        public static string CombineLanguageTextsToString(IEnumerable<LanguageText> languageTexts)
        {
            if (languageTexts == null)
            {
                return null;
            }

            using (IEnumerator<LanguageText> enumerator = languageTexts.GetEnumerator())
            {
                // nothing? no string!
                if (!enumerator.MoveNext())
                {
                    return null;
                }

                LanguageText cur = enumerator.Current;

                // only one language text - no language name to generate
                if (!enumerator.MoveNext())
                {
                    return string.IsNullOrEmpty(cur.Language) ? cur.Text : string.Format("[{0}]{1}", cur.Language, cur.Text);
                }

                // Current is now the second pair. The capacity is estimated from the first two
                // texts plus room for two short tags, and is never below 32.
                StringBuilder sb = new StringBuilder(Math.Max(cur.Text.Length + enumerator.Current.Text.Length + 6, 32));
                sb.AppendFormat("[{0}]{1}", cur.Language, cur.Text);
                // The do/while first appends the second pair, already fetched by MoveNext, then
                // continues with every later one.
                do
                {
                    sb.AppendFormat("[{0}]{1}", enumerator.Current.Language, enumerator.Current.Text);
                }
                while (enumerator.MoveNext());

                return sb.ToString();
            }
        }

        /// <summary>
        /// Captures the tag name between brackets as "language" and one or more following
        /// characters up to the next '[' as "text", ignoring case. It is static and compiled, so it
        /// is built once and shared by all calls.
        /// </summary>
        private static readonly Regex m_MatchLanguageText = new Regex(@"(\[(?<language>[a-z^\]]+)\](?<text>[^\[]+))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }





    /// <summary>
    /// Immutable record of one validation failure. The factory methods fill only the fields their
    /// ErrorType uses, and GetErrorMessage reads them back.
    /// </summary>
    public class LanguageTextErrorInfo
    {
        public enum ErrorTypeEnum
        {
            LanguageCannotBeEmpty,

            DuplicateLanguage,

            IllegalCharacter,

            LanguageTextTooLong,

            LanguageTextOverlap
        }

        public enum ErrorPropertyEnum
        {
            Language,

            Text
        }

        public readonly ErrorTypeEnum ErrorType;

        /// <summary>
        /// Every factory sets this, so GetErrorMessage can read Item.Value.
        /// </summary>
        public readonly LanguageText? Item;

        public readonly char? IllegalChar;

        public readonly ErrorPropertyEnum? ErrorProperty;

        /// <summary>
        /// Limit used by the two length error types; the message reports Text.Length minus this
        /// value as the excess.
        /// </summary>
        public readonly int? MaxLanguageTextLength;

        private readonly string m_ErrorContext;

        public string ErrorContext
        {
            get { return m_ErrorContext ?? string.Empty; }
        }

        /// <summary>
        /// Only LanguageTextOverlap is a warning; every other type counts as an error through the
        /// default branch.
        /// </summary>
        public bool IsWarning
        {
            get
            {
                switch (ErrorType)
                {
                    default:
                        return false;
                    case ErrorTypeEnum.LanguageTextOverlap:
                        return true;
                }
            }
        }

        /// <summary>
        /// Private, so instances come only from the Create factories, each of which pairs an error
        /// type with its fields.
        /// </summary>
        private LanguageTextErrorInfo(ErrorTypeEnum errorType, LanguageText? item, char? illegalChar = null, ErrorPropertyEnum? errorProperty = null, int? maxLanguageTextLength = null, string context = null)
        {
            ErrorType = errorType;
            Item = item;
            IllegalChar = illegalChar;
            ErrorProperty = errorProperty;
            MaxLanguageTextLength = maxLanguageTextLength;
            m_ErrorContext = context;
        }

        public static LanguageTextErrorInfo CreateLanguageCannotBeEmpty(LanguageText item)
        {
            return new LanguageTextErrorInfo(ErrorTypeEnum.LanguageCannotBeEmpty, item);
        }

        public static LanguageTextErrorInfo CreateDuplicateLanguage(LanguageText item)
        {
            return new LanguageTextErrorInfo(ErrorTypeEnum.DuplicateLanguage, item);
        }

        public static LanguageTextErrorInfo CreateIllegalCharacter(LanguageText item, char illegalChar, ErrorPropertyEnum errorIsInLanguage)
        {
            return new LanguageTextErrorInfo(ErrorTypeEnum.IllegalCharacter, item, illegalChar, errorIsInLanguage);
        }

        public static LanguageTextErrorInfo CreateLanguageTextTooLong(LanguageText item, int maxLanguageTextLength, string context)
        {
            return new LanguageTextErrorInfo(ErrorTypeEnum.LanguageTextTooLong, item, null, null, maxLanguageTextLength, context);
        }

        public static LanguageTextErrorInfo CreateLanguageTextOverlap(LanguageText item, int maxLanguageTextLength, string context)
        {
            return new LanguageTextErrorInfo(ErrorTypeEnum.LanguageTextOverlap, item, null, null, maxLanguageTextLength, context);
        }

        /// <summary>
        /// Returns a translated message. For the length types the excess is computed here, e.g. a
        /// 25-character text with a limit of 20 reports 5 characters.
        /// </summary>
        public string GetErrorMessage()
        {
            switch (ErrorType)
            {
                case ErrorTypeEnum.LanguageCannotBeEmpty:
                    return RALROVO.Core.Gettext.GT._("Language can not be empty");

                case ErrorTypeEnum.DuplicateLanguage:
                    return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("Duplicate language: \"{0}\""), Item.Value.Language);

                // An IllegalCharacter record without ErrorProperty cannot be formatted and falls
                // through to the exception below.
                case ErrorTypeEnum.IllegalCharacter:
                    if (ErrorProperty != null)
                    {
                        switch (ErrorProperty.Value)
                        {
                            case ErrorPropertyEnum.Language:
                                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("Illegal character \"{0}\" in language \"{1}\""), IllegalChar, Item.Value.Language);

                            case ErrorPropertyEnum.Text:
                                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("Illegal character \"{0}\" in text \"{1}\" for language \"{2}\""), IllegalChar, Item.Value.Text, Item.Value.Language);
                        }
                    }

                    throw new Exception("Error in unknown property: " + ErrorProperty.ToString());

                case ErrorTypeEnum.LanguageTextTooLong:
                    return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("\"{0}\" - Text length for \"{1}\" exceeds error limit of {2}, by {3} characters)"), Item.Value.Text, ErrorContext, MaxLanguageTextLength, Item.Value.Text.Length - MaxLanguageTextLength);

                case ErrorTypeEnum.LanguageTextOverlap:
                    return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("\"{0}\" - Text length for \"{1}\" exceeds warning limit of {2}, by {3} characters)"), Item.Value.Text, ErrorContext, MaxLanguageTextLength, Item.Value.Text.Length - MaxLanguageTextLength);

                default:
                    throw new Exception("Unknown error type: " + ErrorType.ToString());
            }
        }
    }

    /// <summary>
    /// Checks sets of LanguageText pairs. The constructor is protected and the methods are virtual
    /// so subclasses can replace single checks, while Current hands out a base instance.
    /// </summary>
    public class LanguageTextsValidator
    {
        /// <summary>
        /// Square brackets delimit language tags in the combined string, so a bracket inside a
        /// language or text would change how the string parses back.
        /// </summary>
        protected static readonly char[] IllegalChars = new[] { '[', ']' };

        public static LanguageTextsValidator Current
        {
            get { return m_Current.Value; }
        }

        protected LanguageTextsValidator()
        {
        }

        /// <summary>
        /// Zero or one pair may lack a language, since that is the plain untagged form. With two or
        /// more pairs, the first pair whose Language is null or empty is reported.
        /// </summary>
        public virtual LanguageTextErrorInfo FindEmptyLanguage(IEnumerable<LanguageText> languageTexts)
        {
            if (languageTexts == null || languageTexts.Count() <= 1)
            {
                return null;
            }

            // The cast to LanguageText? lets FirstOrDefault return null for "none found" rather
            // than a default struct.
            LanguageText? first = languageTexts.Where(lt => string.IsNullOrEmpty(lt.Language)).Select(lt => (LanguageText?)lt).FirstOrDefault();

            return first == null ? null : LanguageTextErrorInfo.CreateLanguageCannotBeEmpty(first.Value);
        }

        /// <summary>
        /// Languages are compared case-insensitively in the current culture. The second pair of the
        /// first repeated language is reported, e.g. "[en]A[EN]B" reports ("EN", "B").
        /// </summary>
        public virtual LanguageTextErrorInfo FindDuplicateLanguage(IEnumerable<LanguageText> languageTexts)
        {
            if (languageTexts == null || languageTexts.Count() <= 1)
            {
                return null;
            }

            IGrouping<string, LanguageText> firstGroup = languageTexts.GroupBy(sm => sm.Language, StringComparer.CurrentCultureIgnoreCase).Where(g => g.Count() > 1).FirstOrDefault();

            return firstGroup == null ? null : LanguageTextErrorInfo.CreateDuplicateLanguage(firstGroup.Skip(1).First());
        }

        /// <summary>
        /// Checks '[' before ']', and for each character checks languages before texts. So a '[' in
        /// any text is reported ahead of a ']' in a language, and only the first finding is
        /// returned.
        /// </summary>
        public virtual LanguageTextErrorInfo FindIllegalChar(IEnumerable<LanguageText> languageTexts)
        {
            if (languageTexts == null)
            {
                return null;
            }

            foreach (char currentIllegalChar in IllegalChars)
            {
                // A null languageTexts is answered above, as in the other checks.
                LanguageText? firstLanguage = languageTexts.Where(lt => lt.Language != null && lt.Language.Contains(currentIllegalChar)).Select(lt => (LanguageText?)lt).FirstOrDefault();
                if (firstLanguage != null)
                {
                    return LanguageTextErrorInfo.CreateIllegalCharacter(firstLanguage.Value, currentIllegalChar, LanguageTextErrorInfo.ErrorPropertyEnum.Language);
                }

                LanguageText? firstText = languageTexts.Where(lt => lt.Text != null && lt.Text.Contains(currentIllegalChar)).Select(lt => (LanguageText?)lt).FirstOrDefault();
                if (firstText != null)
                {
                    return LanguageTextErrorInfo.CreateIllegalCharacter(firstText.Value, currentIllegalChar, LanguageTextErrorInfo.ErrorPropertyEnum.Text);
                }
            }

            return null;
            
        }

        /// <summary>
        /// Parses the string and returns the longest text; a null text counts as length zero and
        /// gives "" rather than null. OrderByDescending is stable, so among equal lengths the
        /// earliest pair wins, e.g. "[en]Stop[de]Halt" gives "Stop".
        /// </summary>
        public virtual string GetLongestLanguagedString(string unparsedString)
        {
            IEnumerable<LanguageText> parsedLanuageTexts = LanguageTextsParser.ParseLanguageTextsString(unparsedString);

            if (parsedLanuageTexts == null || parsedLanuageTexts.Count() == 0)
            {
                return "";
            }
            
            LanguageText longestLanguageText = parsedLanuageTexts.OrderByDescending(langText => (langText.Text ?? string.Empty).Length).First();

            return longestLanguageText.Text ?? ""; 
        }

        /// <summary>
        /// Returns the longest pair and its position in col. A null col gives a default pair with
        /// index -1. An empty col also gives a default pair, and IndexOf then finds nothing, so
        /// index is -1 as well.
        /// </summary>
        public virtual LanguageText GetLongestLanguageText(IEnumerable<LanguageText> col, out int index)
        {
            index = -1;
            if (col == null)
            {
                return default(LanguageText);
            }

            // The sequence is materialised once so the sort and IndexOf see the same items.
            List<LanguageText> languageTextList = col.ToList();
            
            LanguageText longestLanguageText = languageTextList.OrderByDescending(lText => (lText.Text ?? String.Empty).Length).FirstOrDefault();
            // IndexOf uses the struct's field-wise equality and returns the first pair equal to
            // the chosen one. Because the sort is stable, that is the chosen pair itself.
            index = languageTextList.IndexOf(longestLanguageText);
            return longestLanguageText;
        }

        /// <summary>
        /// Runs the checks in the order empty language, duplicate language, illegal character, and
        /// returns the first failure or null. Each check enumerates the sequence again, so a lazily
        /// parsed input is parsed again each time.
        /// </summary>
        public virtual LanguageTextErrorInfo Validate(IEnumerable<LanguageText> languageTexts, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase changedProperty, object[] validationTargets)
        {
            LanguageTextErrorInfo errorInfo;

            
            errorInfo = FindEmptyLanguage(languageTexts);
            if (errorInfo != null)
            {
                return errorInfo;
            }

            errorInfo = FindDuplicateLanguage(languageTexts);
            if (errorInfo != null)
            {
                return errorInfo;
            }

            errorInfo = FindIllegalChar(languageTexts);
            if (errorInfo != null)
            {
                return errorInfo;
            }
            return null;
            
        }

        
        /// <summary>
        /// Reduces value to one string with GetText, parses it and runs the same three checks in
        /// the same order. A value GetText cannot handle becomes null, which parses to a single
        /// untagged pair and so passes every check.
        /// </summary>
        public virtual LanguageTextErrorInfo Validate(object value, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase changedProperty, object[] validationTargets)
        {
            IEnumerable<LanguageText> languageTexts = LanguageTextsParser.ParseLanguageTextsString(GetText(value));
            LanguageTextErrorInfo errorInfo = FindEmptyLanguage(languageTexts);
            if (errorInfo != null)
            {
                return errorInfo;
            }

            errorInfo = FindDuplicateLanguage(languageTexts);
            if (errorInfo != null)
            {
                return errorInfo;
            }

            errorInfo = FindIllegalChar(languageTexts);
            if (errorInfo != null)
            {
                return errorInfo;
            }

            return null;
        }

        /// <summary>
        /// Maps each supported value kind to one string: a string as is, a StateMappings through
        /// its GetLongestText, a LanguageText to its Text, and a sequence of pairs to the text of
        /// its longest pair. Anything else gives null.
        /// </summary>
        protected virtual string GetText(object val)
        {
            if (val == null)
            {
                return null;
            }

            if (val is string)
            {
                return val as string;
            }

            if (val is LibraryModel.StateMappings)
            {
                return (val as LibraryModel.StateMappings).GetLongestText();
            }

            // This is tested before the sequence case. The boxed struct is unboxed with a cast,
            // because "as" cannot target a non-nullable struct.
            if (val is LanguageText)
            {
                return ((LanguageText)val).Text;
            }

            if (val is IEnumerable<LanguageText>)
            {
                // An empty sequence yields a default pair, and the recursive call returns its
                // Text, which is null.
                return GetText((val as IEnumerable<LanguageText>).OrderByDescending(lText => lText.Text.Length).FirstOrDefault());
            }

            return null;
        }

        /// <summary>
        /// A Lazy&lt;T&gt; built from a factory is thread-safe by default, so concurrent first
        /// reads of Current still create a single instance.
        /// </summary>
        private static readonly Lazy<LanguageTextsValidator> m_Current = new Lazy<LanguageTextsValidator>(() => new LanguageTextsValidator());

    }
}
