/*
 * Interns strings in the runtime pool and passes null through; InternSafe lets this be called on a
 * null reference.
 */
using System;

namespace RALROVO.Core.Utility
{
	public static class StringHelper
	{
		public static string Intern(string value)
		{
			if (value == null)
				return null;
			return String.Intern(value);
		}
		public static string InternSafe(this string value)
		{
			return StringHelper.Intern(value);
		}
	}
}
