/*
 * Localized labels, each looked up through the gettext translation call every time it is read.
 */
using System;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Solution.Resources
{
    public static class Strings
    {
        public static string Index => GT._("Index");
        public static string UserFriendlyName => GT._("User Friedly Name");
    }
}
