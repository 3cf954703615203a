/*
 * Exposes UI label strings as properties whose getters pass fixed English text to GT._ on every
 * read, without caching.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Resources.StringResources
{
    public static class Strings
    {
        public static string ShowContextMenu => GT._("Show Context Menu");

        public static string ShowRibbonMenu => GT._("Show Ribbon Menu");

        public static string HideRibbonMenu => GT._("Hide Ribbon Menu");

        public static string of => GT._("of");

    }
}
