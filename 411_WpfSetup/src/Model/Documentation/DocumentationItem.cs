namespace WpfSetup.Model.Documentation
{
    /// <summary>One document of the documentation window: its title and the PDF's file name (without .pdf).</summary>
    public class DocumentationItem
    {
        public string Title { get; set; }

        public string FileName { get; set; }
    }
}
