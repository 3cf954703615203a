/*
 * Localized UI labels for the internal-bus editors, each produced by the gettext _ function.
 */
using System;
using RALROVO.Core;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.UPLCInternalBus.Resources
{
    public static class Strings
    {
        /// <summary>
        /// Each label is expression-bodied, so every read calls _ again and the text follows the
        /// language active at that moment rather than a cached value.
        /// </summary>
        public static string Ok => _("OK");
        public static string Cancel => _("Cancel");
        public static string PropertyName => _("Property:");
        public static string ShiftValue => _("Shift");
        public static string AddProperty => _("Add");
        public static string DelProperty => _("Delete");
        public static string Channel => _("Channel");
        public static string Register => _("Register");
        public static string Offset => _("Offset");
        public static string ByteCount => _("Byte count");
        public static string Argument1 => _("Arg1");
        public static string Argument2 => _("Arg2");
        public static string ReadOnly => _("Read Only");
    }
}
