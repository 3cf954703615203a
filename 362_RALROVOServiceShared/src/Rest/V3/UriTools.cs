using System;
using System.Text;


namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Some common helpers for work with URIs
    /// </summary>
    public static class UriTools
    {
        public const string SlashString = "/";
        public const char SlashChar = '/';

        /// <summary>
        /// Add trailing slash if it does not exist.
        /// </summary>
        public static string AddTrailingSlash(string uriPart)
        {
            if (!String.IsNullOrEmpty(uriPart))
            {
                // Only one slash is added when needed, so "a" becomes "a/" and "a/" is unchanged.
                // Null gives an empty string.
                return uriPart.EndsWith(SlashString) ? uriPart : uriPart + SlashString;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Remove all trailing slashes.
        /// </summary>
        public static string RemoveTrailingSlash(string uriPart)
        {
            if (!String.IsNullOrEmpty(uriPart))
            {
                // All trailing slashes go, so "a//" becomes "a".
                return uriPart.TrimEnd(SlashChar);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Join parts separated by slash, not append trailing or ending slahes.
        /// </summary>        
        public static string Join(params string[] uriParts)
        {
            if (uriParts == null || uriParts.Length == 0)
            {
                return string.Empty;
            }

            var ret = new StringBuilder();
            for (int i = 0; i < uriParts.Length; i++)
            {
                // Slashes on both ends of each part are removed, so ("/a/", "b/") joins as "a/b".
                // An empty part leaves a double slash, and a null part throws.
                ret.Append(uriParts[i].Trim(SlashChar));
                if (i < uriParts.Length - 1)
                {
                    ret.Append(SlashChar);
                }
            }
            return ret.ToString();
        }
    }
}
