namespace WpfSetup.Model
{
    /// <summary>Priorities of the select elements that start in the application's folder.</summary>
    public static class SelectStarters
    {
        public const int ApplicationDirectory = 1;
    }
}
