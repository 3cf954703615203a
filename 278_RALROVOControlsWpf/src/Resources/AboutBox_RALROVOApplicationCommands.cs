namespace RALROVO.Controls.Wpf.Resources
{
    /// <summary>The about box's texts (from Strings).</summary>
    public static class AboutBox
    {
        public static string About { get { return Strings.AboutBox_About; } }
    }

    /// <summary>The texts of RALROVOApplicationCommands' commands (from Strings where it has them).</summary>
    public static class RALROVOApplicationCommands
    {
        public static string Open { get { return Strings._Open; } }
        public static string Save { get { return Strings._Save; } }
        public static string SaveAs { get { return Strings._SaveAs; } }
        public static string Copy { get { return RALROVO.Core.Gettext.GT._("_Copy"); } }
        public static string Cut { get { return RALROVO.Core.Gettext.GT._("Cu_t"); } }
        public static string Paste { get { return RALROVO.Core.Gettext.GT._("_Paste"); } }
    }
}
