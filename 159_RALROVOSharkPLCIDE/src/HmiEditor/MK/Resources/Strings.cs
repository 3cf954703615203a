/*
 * User-interface texts for the HMI editor dialogs. Each property passes its English text to GT._
 * on every read and stores nothing.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Resources
{
    using RALROVO.Core.Gettext;

    public static class Strings
    {
        public static string ValueColon => GT._("Value:");
        public static string IconColon => GT._("Icon:");
        public static string ColorColon => GT._("Color:");
        public static string TypeColon => GT._("Type:");
        public static string TextColon => GT._("Text:");
        public static string ImageColon => GT._("Image:");
        public static string Add => GT._("Add");
        /// <summary>
        /// The underscore stays in the text. In WPF labels an underscore makes the next letter the
        /// access key, here Alt+R.
        /// </summary>
        public static string Remove => GT._("_Remove");
        public static string MoveUp => GT._("Move Up");
        public static string MoveDown => GT._("Move Down");
        public static string From => GT._("From");
        public static string To => GT._("To");
        public static string Color => GT._("Color");
        public static string Value => GT._("Value");
    }
}
