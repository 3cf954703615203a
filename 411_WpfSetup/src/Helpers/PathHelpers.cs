namespace WpfSetup.Helpers
{
    public static class PathHelpers
    {
        /// <summary>Quotes a path so it stays one argument on a service executable's command line.</summary>
        public static string Escape(this string path) => "\"" + path + "\"";
    }
}
