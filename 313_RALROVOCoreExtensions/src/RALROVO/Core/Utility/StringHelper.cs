/*
 * Null-tolerant wrappers over string.Intern: null passes through, and any other string returns the
 * interned instance.
 */
namespace RALROVO.Core.Utility
{
	public static class StringHelper
	{
		public static string Intern(string value)
		{
			if( value == null )
			{
				return null;
			}

			return string.Intern( value );
		}

		public static string InternSafe(this string value)
		{
			return Intern( value );
		}
	}
}
