/*
 * Locates a service's log file for display and exposes two commands built around this instance:
 * one opens the file in Notepad and the other opens the folder. The lookup happens once, in the
 * constructor. With a file name, it checks that exact file. With an empty name, it picks the most
 * recently written file whose extension matches.
 */
using System.IO;
using System.Linq;
using System.Windows.Input;
using WpfSetup.Commands;

namespace WpfSetup.Model
{
    public class SeviceLogModel
    {
        public string FileName { get; set; }

        public string FileExtension { get; private set; }

        public string RootFolderPath { get; private set; }

        /// <summary>
        /// Indicator if logging file should exist, and does exist.
        /// </summary>
        public bool IsResolvedFile { get; private set; }

        /// <summary>
        /// Indicator if logging folder shuold exists, and does exists.
        /// </summary>
        public bool IsResolvedRootFolder { get; private set; }

        private readonly OpenFileInNotepadCommand _OpenFileInNotepadCommand;
        public ICommand OpenFileInNotepadCommand => _OpenFileInNotepadCommand;

        private readonly OpenDirectoryCommand _OpenDirectoryCommand;
        public ICommand OpenDirectoryCommand => _OpenDirectoryCommand;

        public SeviceLogModel(string logFolderPath, string fileName, string extension)
        {
            _OpenFileInNotepadCommand = new OpenFileInNotepadCommand(this);
            _OpenDirectoryCommand = new OpenDirectoryCommand(this);
            FileExtension = extension;
            RootFolderPath = logFolderPath;

            // When the folder is missing, both flags stay false and FileName stays null.
            IsResolvedRootFolder = Directory.Exists(logFolderPath);
            if (IsResolvedRootFolder) {
                // test log file
                if (fileName != string.Empty) 
                {
                    if (File.Exists(Path.Combine(logFolderPath, fileName))) {
                        IsResolvedFile = true;
                        FileName = Path.Combine(logFolderPath, fileName);
                    }
                }
                else 
                {
                    DirectoryInfo d = new DirectoryInfo(logFolderPath);
                    // A folder without any files leaves IsResolvedFile false and FileName unset.
                    if (d != null && d.GetFiles().Count() > 0)
                    {
                        // Extension includes the dot and is compared with ==, case included, so
                        // the extension passed in must look like ".log". The newest file by
                        // LastWriteTime wins: of two .log files written yesterday and today,
                        // today's is chosen.
                        FileInfo fi = new DirectoryInfo(logFolderPath).GetFiles().Where(f => f.Extension == FileExtension).OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                        if (fi != null)
                        {
                            FileName = fi.FullName;
                            IsResolvedFile = true;
                        }
                        else
                        {
                            IsResolvedFile = false;
                        }
                    }
                }
            }
        }
    }
}
