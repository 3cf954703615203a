using System;

namespace RALROVO.Domain2.Shared.Extensions
{
    /// <summary>
    /// String and byte helpers used across the shared code.
    /// </summary>
    public static class GeneralExtensions
    {
        /// <summary>
        /// this method will return the same word with first letter as a upper letter
        /// 2018.19.07 : create
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FirstLetterToUpper(this string str)
        {
            // Null and empty strings are returned unchanged and never throw.
            if (string.IsNullOrEmpty(str))
                return str;
            // Characters with no case, such as digits, also enter this branch. ToUpper leaves them
            // unchanged, so only the string is rebuilt. Example: "name" becomes "Name".
            if (!Char.IsUpper(str[0]))
            {
                if (str.Length > 1)
                    return char.ToUpper(str[0]) + str.Substring(1);
                else
                    return char.ToUpper(str[0]).ToString();
            }
            // A string that already starts uppercase is returned as the same instance.
            return str;
        }

        /// <summary>
        /// this method will return the same word with first letter as a lower letter
        /// 2018.19.07 : create
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FirstLetterToLower(this string str)
        {
            // Null and empty strings are returned unchanged and never throw.
            if (string.IsNullOrEmpty(str))
                return str;
            // Example: "Name" becomes "name". Uncased first characters pass through unchanged.
            if (!Char.IsLower(str[0]))
            {
                if (str.Length > 1)
                    return char.ToLower(str[0]) + str.Substring(1);
                else
                    return char.ToLower(str[0]).ToString();
            }
            return str;
        }

        /// <summary>
        /// this method will convert a b64 string to normalized format
        /// 2018.09.15 : create
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static string ToBase64StringUrlNormalized(this byte[] b)
        {
            // Each replacement maps one distinct character to a different one that standard Base64
            // never produces, so the result can be reversed by swapping ':' to '/', '_' to '=' and
            // '-' to '+'. Only then will Convert.FromBase64String accept it.
            return Convert.ToBase64String(b).Replace('+', '-').Replace('=', '_').Replace('/', ':');
        }
    }
}
