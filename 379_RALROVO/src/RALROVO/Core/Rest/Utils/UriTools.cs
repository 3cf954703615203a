/*
 * String helpers that build URI paths with a single slash between parts.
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
			return string.IsNullOrEmpty(uriPart) ?
				string.Empty :
				(!uriPart.EndsWith(SlashString) ?
						uriPart + SlashChar :
						uriPart);
		}

		/// <summary>
		/// Removes every trailing slash, so a/// becomes a; null gives an empty string.
		/// </summary>
		public static string RemoveTrailingSlash(string uriPart)
		{
			return string.IsNullOrEmpty(uriPart) ?
				string.Empty :
				uriPart.TrimEnd(SlashChar);
		}

		public static string Join(params string[] uriParts)
		{
			if (uriParts == null || uriParts.Length == 0)
				return string.Empty;

			var sb = new StringBuilder();
			for (var i = 0; i < uriParts.Length; ++i)
			{
				sb.Append(uriParts[i].Trim(SlashChar));

				if (i < uriParts.Length - 1)
					sb.Append(SlashChar);
			}
			return sb.ToString();
		}
	}
}
