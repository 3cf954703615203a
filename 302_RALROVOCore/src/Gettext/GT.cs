namespace RALROVO.Core.Gettext
{
    /// <summary>
    /// Marks user-facing texts for translation (gettext style: GT._("text")). No message catalog
    /// came with the source, so a text is its own translation.
    /// </summary>
    public static class GT
    {
        public static string _(string msgid) => msgid;

        /// <summary>
        /// The singular text for n == 1, else the plural one (the English plural rule).
        /// </summary>
        public static string _(string msgid, string msgidPlural, long n) => n == 1 ? msgid : msgidPlural;
    }
}
