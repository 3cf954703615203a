/*
 * Keeps one shared boxed true and one shared boxed false, and Box returns one of them instead of
 * boxing again.
 */
namespace RALROVO.Controls.Wpf
{
	public static class BooleanBoxes
	{
		public static readonly object TrueBox = true;
		public static readonly object FalseBox = false;

		internal static object Box(bool value)
		{
			if (value)
				return TrueBox;
			else
				return FalseBox;
		}
	}
}
