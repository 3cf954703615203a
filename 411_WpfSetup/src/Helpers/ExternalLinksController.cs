using System.Collections.Generic;

namespace WpfSetup.Helpers
{
    public class ExternalLink
    {
        public string Key { get; set; }
        public string Link { get; set; }
    }

    /// <summary>
    /// The web links the main window's link buttons open, by key. Their keys and targets came with
    /// the main window's XAML, which is missing, so none are known and the link buttons stay disabled.
    /// </summary>
    public static class ExternalLinksController
    {
        public static readonly List<ExternalLink> Links = new List<ExternalLink>();
    }
}
