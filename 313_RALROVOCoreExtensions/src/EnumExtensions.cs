/*
 * Parses enum names generically; the TryParse variants check the name first and return false
 * instead of letting Enum.Parse throw.
 */
using System;

namespace RALROVO.Core.Extensions
{
	public static class EnumExtensions
	{
		public static T Parse<T>(string value, bool ignoreCase = false)
		{
			return (T)Enum.Parse(typeof(T), value, ignoreCase);
		}

		public static bool TryParse<T>(string value, bool ignoreCase, out T enumValue)
		{
			if (IsDefinedName(typeof(T), value, ignoreCase) == false)
			{
				enumValue = default(T);
				return false;
			}

			enumValue = (T)Enum.Parse(typeof(T), value, ignoreCase);
			return true;
		}

		public static bool TryParse(Type enumType, string value, bool ignoreCase, out object enumValue)
		{
			if (IsDefinedName(enumType, value, ignoreCase) == false)
			{
				enumValue = null;
				return false;
			}

			enumValue = Enum.Parse(enumType, value, ignoreCase);
			return true;
		}

		/// <summary>
		/// Enum.IsDefined matches names case-sensitively, so the pass over GetNames runs only when
		/// ignoreCase is set; numeric text such as "1" matches no name and is rejected here,
		/// although Enum.Parse would accept it.
		/// </summary>
		private static bool IsDefinedName(Type enumType, string value, bool ignoreCase)
		{
			if (Enum.IsDefined(enumType, value))
				return true;
			if (ignoreCase == false)
				return false;
			foreach (string name in Enum.GetNames(enumType))
			{
				if (string.Equals(name, value, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

	}
}
