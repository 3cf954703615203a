/*
 * Picks the display string for the current UI culture from a dictionary of names keyed by language
 * or culture. An exact match is returned at once. Otherwise every entry is scored with
 * GetRelatedness and the first entry with the highest score wins. An empty dictionary yields an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Markup;

namespace RALROVO.Controls.Wpf
{
    internal static class NameDictionaryHelper
    {
        public static string GetDisplayName(System.Windows.Media.LanguageSpecificStringDictionary nameDictionary)
        {
            XmlLanguage currentLanguage = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
            string result;
            if (nameDictionary.TryGetValue(currentLanguage, out result))
            {
                return result;
            }
            // Starting at -1 means that even an entry scoring 0 beats the start value. When
            // nothing is related, the first entry enumerated is returned.
            int bestRelatedness = -1;
            string bestMatch = string.Empty;
            foreach (KeyValuePair<XmlLanguage, string> keyValuePair in nameDictionary)
            {
                int relatedness = GetRelatedness(keyValuePair.Key, currentLanguage);
                // The comparison is strict, so on equal scores the earlier entry in enumeration
                // order is kept.
                if (relatedness > bestRelatedness)
                {
                    bestRelatedness = relatedness;
                    bestMatch = keyValuePair.Value;
                }
            }
            return bestMatch;
        }

        public static string GetDisplayName(IDictionary<CultureInfo, string> nameDictionary)
        {
            string result;
            if (nameDictionary.TryGetValue(CultureInfo.CurrentUICulture, out result))
            {
                return result;
            }
            int bestRelatedness = -1;
            string bestMatch = string.Empty;
            XmlLanguage currentLanguage = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
            foreach (KeyValuePair<CultureInfo, string> keyValuePair in nameDictionary)
            {
                // Each CultureInfo key is converted through its IETF tag, so it can be scored the
                // same way as the XmlLanguage overload.
                int relatedness = GetRelatedness(XmlLanguage.GetLanguage(keyValuePair.Key.IetfLanguageTag), currentLanguage);
                if (relatedness > bestRelatedness)
                {
                    bestRelatedness = relatedness;
                    bestMatch = keyValuePair.Value;
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Scores 2 for a parent or same-language match and 1 for a sibling match. Scores 0 for no
        /// relation, or when a tag cannot be resolved to a culture, which raises ArgumentException.
        /// </summary>
        private static int GetRelatedness(XmlLanguage keyLang, XmlLanguage userLang)
        {
            try
            {
                CultureInfo keyCulture = CultureInfo.GetCultureInfoByIetfLanguageTag(keyLang.IetfLanguageTag);
                CultureInfo userCulture = CultureInfo.GetCultureInfoByIetfLanguageTag(userLang.IetfLanguageTag);
                if (!userCulture.IsNeutralCulture)
                {
                    // A specific user culture is replaced by its parent. For example, "en-US"
                    // becomes "en", and that is compared with the key's culture.
                    userCulture = userCulture.Parent;
                }
                // A score of 2 needs one of two cases. Either the key is a parent tag of the
                // user's tag, such as key "en" with user "en-US", or the key culture equals the
                // user's neutral culture.
                if (IsPrefixOf(keyLang.IetfLanguageTag, userLang.IetfLanguageTag) || userCulture.Equals(keyCulture))
                {
                    return 2;
                }
                // A score of 1 also has two cases. In one, the user tag minus its last subtag
                // prefixes the key: user "en-US" trims to "en", which prefixes key "en-GB". In the
                // other, the key culture's parent equals the user's neutral culture.
                if (IsPrefixOf(TrimSuffix(userLang.IetfLanguageTag), keyLang.IetfLanguageTag) || userCulture.Equals(keyCulture.Parent))
                {
                    return 1;
                }
            }
            catch (ArgumentException)
            {
            }
            return 0;
        }

        private static string TrimSuffix(string tag)
        {
            // For example, "zh-Hans-CN" trims to "zh-Hans". A tag with no hyphen, or with one only
            // at index 0, is returned unchanged.
            int index = tag.LastIndexOf('-');
            if (index > 0)
            {
                return tag.Substring(0, index);
            }
            return tag;
        }

        private static bool IsPrefixOf(string prefix, string tag)
        {
            // The prefix must be strictly shorter than the tag and end on a '-' boundary, using an
            // ordinal comparison. So "en" prefixes "en-US", but not "eng" and not "en" itself.
            return prefix.Length < tag.Length && tag[prefix.Length] == '-' && string.CompareOrdinal(prefix, 0, tag, 0, prefix.Length) == 0;
        }
    }
}
