/*
 * String helpers that normalize slashes in URI fragments; each returns an empty string for null or
 * empty input (for Join, a null or empty array).
 */
namespace RALROVO.Core.Rest.Utils
{
    using System;
    using System.Linq;
    using System.Text;

    public static class UriTools
    {
        public const char SlashChar = '/';
        public const string SlashString = "/";

        public static string AddTrailingSlash(string uriPart)
        {
            if (!string.IsNullOrEmpty(uriPart))
            {
                // Adds a slash only when one is not already there: "api" becomes "api/", while
                // "api/" is returned as is.
                if (!uriPart.EndsWith(UriTools.SlashString))
                {
                    return uriPart + UriTools.SlashString;
                }
                else
                {
                    return uriPart;
                }
            }

            return string.Empty;
        }

        public static string RemoveTrailingSlash(string uriPart)
        {
            if (!string.IsNullOrEmpty(uriPart))
            {
                // TrimEnd removes every trailing slash, not just one, so "api//" becomes "api".
                return uriPart.TrimEnd(UriTools.SlashChar);
            }

            return string.Empty;
        }

        public static string Join(params string[] uriParts)
        {
            if (uriParts != null && uriParts.Length > 0)
            {
                var buffer = new StringBuilder();

                for (int i = 0; i < uriParts.Length; i++)
                {
                    // Each part loses its slashes at both ends before a single slash goes between
                    // parts: ("a/", "/b/", "c") gives "a/b/c", and a leading slash on the first
                    // part is dropped too.
                    buffer.Append(uriParts[i].Trim(UriTools.SlashChar));
                    if (i < uriParts.Length - 1)
                    {
                        buffer.Append(UriTools.SlashChar);
                    }
                }

                return buffer.ToString();
            }

            return string.Empty;
        }

    }
}
