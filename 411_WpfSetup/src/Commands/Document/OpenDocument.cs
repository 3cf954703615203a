/*
 * Command that opens the PDF help document for a documentation item. Execute takes the item from
 * the command parameter and builds a full path under the help files directory from the item's file
 * name plus a .pdf extension. It then hands that path to the operating system to open. Any
 * exception is caught and logged with a fixed message rather than thrown to the UI.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using WpfSetup.Helpers;
using WpfSetup.Model.Documentation;

namespace WpfSetup.Commands.Document
{
    public class OpenDocument : ICommand
    {
        readonly DocumentationItem _item;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
        public OpenDocument(DocumentationItem item)
        {
            _item = item;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            try
            {
                // Parameters of any other type, including null, do nothing.
                if (parameter is DocumentationItem)
                {
                    DocumentationItem item = parameter as DocumentationItem;
                    var folderPath = Path.GetFullPath(StaticPaths.HelpFilesDirectoryPath);
                    // Example: FileName "Guide" becomes <help folder>\Guide.pdf.
                    var filePath = Path.Combine(folderPath, item.FileName + ".pdf");
                    ProcessStartInfo info = new ProcessStartInfo() { FileName = filePath };
                    Process.Start(info);
                }
            }
            catch
            {
                LogController.Error($"Document opening failed.");
            }

        }
    }
}
