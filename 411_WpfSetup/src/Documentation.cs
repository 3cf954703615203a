/*
 * Model for the documentation window. It lists the PDF files in the help folder, sorted by path,
 * and uses one command to open them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using WpfSetup.Commands.Document;
using WpfSetup.Model.Documentation;

namespace WpfSetup
{
    /// <summary>The documentation window's model: the PDF manuals in the help folder, each opened by OpenDocument.</summary>
    public class Documentation
    {
        public List<DocumentationItem> Items { get; }

        public ICommand OpenDocumentCommand { get; }

        public Documentation()
        {
            string folder = StaticPaths.HelpFilesDirectoryPath;
            // A missing help folder gives an empty list, not an exception.
            Items = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.pdf").OrderBy(f => f)
                    .Select(f => new DocumentationItem { Title = Path.GetFileNameWithoutExtension(f), FileName = Path.GetFileNameWithoutExtension(f) })
                    .ToList()
                : new List<DocumentationItem>();
            OpenDocumentCommand = new OpenDocument(null);
        }
    }
}
