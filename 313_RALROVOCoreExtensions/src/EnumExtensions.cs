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
			// A name not defined in T returns false with default(T) instead of throwing.
			if (Enum.IsDefined(typeof(T), value) == false)
			{
				enumValue = default(T);
				return false;
			}

			enumValue = (T)Enum.Parse(typeof(T), value, ignoreCase);
			return true;
		}

		public static bool TryParse(Type enumType, string value, bool ignoreCase, out object enumValue)
		{
			if (Enum.IsDefined(enumType, value) == false)
			{
				enumValue = null;
				return false;
			}

			enumValue = Enum.Parse(enumType, value, ignoreCase);
			return true;
		}

	}
}
