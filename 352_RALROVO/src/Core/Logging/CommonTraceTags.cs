/*
 * General trace tags distinguishing normal output from debug output.
 */
namespace RALROVO.Core.Logging
{
    public static class CommonTraceTags
    {
        public const string Normal = "normal";
        public const string Debug = "debug";
    }
}
