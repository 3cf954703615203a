/*
 * Small string helpers for building URI paths from parts, with single slashes between them.
 */
using System;
using System.Text;

namespace RALROVO.Core.Rest.Utils
{
    public static class UriTools
    {
        public const char SlashChar = '/';
        public const string SlashString = "/";

        public static string AddTrailingSlash(string uriPart)
        {
            if (!string.IsNullOrEmpty(uriPart))
            {
                return uriPart.EndsWith(SlashString) ? uriPart : uriPart + SlashString;
            }
            return string.Empty;
        }

        public static string RemoveTrailingSlash(string uriPart)
        {
            if (!string.IsNullOrEmpty(uriPart))
            {
                // Removes every trailing slash, so "a//" becomes "a" and "/" becomes an empty
                // string.
                return uriPart.TrimEnd(SlashChar);
            }
            return string.Empty;
        }

        public static string Join(params string[] uriParts)
        {
            if (uriParts == null || uriParts.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder collector = new StringBuilder();
            for (int i = 0; i < uriParts.Length; i++)
            {
                // Each part loses its leading and trailing slashes, so Join("base/", "/api/",
                // "v1") gives "base/api/v1". An empty part still adds a separator, giving "a//b",
                // and a null part throws NullReferenceException.
                collector.Append(uriParts[i].Trim(SlashChar));
                if (i < uriParts.Length - 1)
                {
                    collector.Append(SlashChar);
                }
            }
            return collector.ToString();
        }
    }
}
