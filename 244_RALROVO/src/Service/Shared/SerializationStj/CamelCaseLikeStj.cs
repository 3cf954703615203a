using System;
using System.Text.Json;

namespace RALROVO.Service.Shared.SerializationStj
{
    //
    // With System.Text.Json we have only two options:
    // * JsonNamingPolicy.CamelCase
    // * preserve
    //
    // So, we replicate Newtonsoft.Json's PropertyNamingStrategy CamelCaseStrategy behavior with this claas
    //

    public static class CamelCaseLikeStj
    {
        /// <summary>
        /// Names that are empty or start with a non-uppercase character are returned unchanged.
        /// </summary>
        public static string ConvertName(string name)
        {
            if (string.IsNullOrEmpty(name) || !char.IsUpper(name[0]))
                return name;

            var chars = name.ToCharArray();
            FixCasing(chars);

            return new string(chars);
        }

        /// <summary>
        /// Lowercases the leading run of capitals but keeps the capital that starts the next word:
        /// "URLValue" becomes "urlValue", "ID" becomes "id", and "Name" becomes "name".
        /// </summary>
        private static void FixCasing(Span<char> chars)
        {
            for (var i = 0; i < chars.Length; i++)
            {
                // Only the first capital is lowered when the second character is not uppercase.
                if (i == 1 && !char.IsUpper(chars[i]))
                    break;

                var hasNext = (i + 1 < chars.Length);
                // The next character is not a capital, so the current one starts a new word and
                // stays upper, unless a space follows.
                if (i > 0 && hasNext && !char.IsUpper(chars[i + 1]))
                {
                    // if the next character is a space, which is not considered uppercase 
                    // (otherwise we wouldn't be here...)
                    // we want to ensure that the following:
                    // 'FOO bar' is rewritten as 'foo bar', and not as 'foO bar'
                    // The code was written in such a way that the first word in uppercase
                    // ends when if finds an uppercase letter followed by a lowercase letter.
                    // now a ' ' (space, (char)32) is considered not upper
                    // but in that case we still want our current character to become lowercase
                    if (chars[i + 1] == ' ')
                        chars[i] = char.ToLowerInvariant(chars[i]);

                    break;
                }

                chars[i] = char.ToLowerInvariant(chars[i]);
            }
        }
    }
}
