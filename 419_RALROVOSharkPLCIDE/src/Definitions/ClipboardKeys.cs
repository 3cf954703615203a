/*
 * Holds one shared clipboard key string used by copy and paste.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
public static class ClipboardKeys
	{
		public const string Common = "{04EA63E6-98D0-4D06-96F6-8E98FD0923B2}";
	}
}
