/*
 * Exposes localized UI labels as static properties, each calling the Gettext lookup on every read,
 * so the text follows the current translation.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Enocean.Resources
{
    public static class Strings
    {
        #region General

        public static string Ok { get { return RALROVO.Core.Gettext.GT._("Ok"); } }
        public static string Cancel { get { return RALROVO.Core.Gettext.GT._("Cancel"); } }

        #endregion
    }
}
