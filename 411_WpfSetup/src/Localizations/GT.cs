namespace WpfSetup.Localizations
{
    /// <summary>Text translation by message id; no catalogue ships with the installer, so the id is the text.</summary>
    public static class GT
    {
        public static string _(string text) => text;
    }
}
