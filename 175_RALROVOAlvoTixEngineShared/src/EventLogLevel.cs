/*
 * Log severity levels as integer constants: Debug0 is 1, Error is 9 and None is 10.
 */
namespace RALROVO.AlvoTix.Engine.Shared
{
	public class EventLogLevel
	{
		public const int			Debug0								=1;
		public const int			Debug								=2;
		public const int			Info								=4;
		public const int			Warning								=6;
		public const int			Error								=9;
		public const int			None								=10;
	}
}
