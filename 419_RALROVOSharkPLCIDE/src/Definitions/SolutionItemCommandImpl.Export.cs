using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using System.IO;
using System.Windows;

using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    // The item export (ExportItemAction from SolutionItemCommandImpl.ItemActions.cs, ExportItemImplementation from
    // SolutionItemCommandImpl.cs), moved here and left out of the build (419's csproj, README): nothing calls the
    // action (the export command's implementation field is never set), and the implementation is written on types
    // no part declares (RootItem, PromptNameDialog, ImageProvider, VarChange, MainWindow)
    static partial class SolutionItemCommandImpl
    {
        /// <summary>
        /// This is async void, so exceptions are not seen by the caller. Items are exported one
        /// after another, each waiting for the previous one.
        /// </summary>
        public static async void ExportItemAction(IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.Item> items, object par)
        {     
            foreach (var item in items)
            {
                await ExportItemImplementation(item);
            }
        }
       
        /// <summary>
        /// Asks for a target file, copies the rule files into Rules_folder under the process
        /// working directory, and then runs the header comparison. A failed header check shows a
        /// message and stops the export.
        /// </summary>
        private static async Task ExportItemImplementation(Item item)
        {
            var rootNode = item;
            // When the code unit's path reference is an Item, it is replaced with a new RootItem.
            // Any other value is left untouched.
            if(SolutionModel.CodeUnitProperties.PathReference.Get(item) is Item file)
            {
                SolutionModel.CodeUnitProperties.PathReference.Set(item, new RootItem());
            }
            var extensionRepresentation = SolutionModel.ExtensionItemProperties.ExtensionRepresentationRef.Get(item);
            var promptNameDialog = new PromptNameDialog
            {
                Name = SolutionModel.ItemProperties.Name.Get(item),
                CanBeSaved = true,
                Text = $"Save '{SolutionModel.ItemProperties.Name.Get(item)}' in file menu.",
                CurrentPath = AppCore.Extensions.FileExtensions.CurrentDirectory,
                Caption = "Specify file name and location.",
                Filter = extensionRepresentation == SolutionModel.ItemProperties.DefaultExtensionRepresentation ?
                $"{extensionRepresentation}|*{extensionRepresentation}" :
                $"{extensionRepresentation}|*{extensionRepresentation}|{SolutionModel.ItemProperties.DefaultExtensionRepresentation}|*{SolutionModel.ItemProperties.DefaultExtensionRepresentation}"
            };

            // A cancelled dialog, or one returning an empty path, ends the export with nothing
            // copied or checked.
            if (promptNameDialog.ShowDialog() == true && !String.IsNullOrEmpty(promptNameDialog.FilePath))
            {
                
                // The item's extension is appended when the chosen path lacks it, so picking the
                // default filter still gets the item's extension added. The check is ordinal and
                // case-sensitive.
                if (!promptNameDialog.FilePath.EndsWith(extensionRepresentation))
                {
                    promptNameDialog.FilePath += extensionRepresentation;
                }

                // Both the source and target paths depend on the process working directory, not on
                // the location of the solution or the executable.
                string currentdir = System.IO.Directory.GetCurrentDirectory() + @"\Rules_folder";

                // Each rule file is copied from the working directory into Rules_folder,
                // overwriting any existing file. File.Copy throws if a source file is missing or
                // the folder does not exist.
                foreach (var ruleFileName in ImageProvider.me.Ruleslist)
                {
                    string destFile = System.IO.Path.Combine(currentdir, ruleFileName);
                    string currentdir1 = System.IO.Directory.GetCurrentDirectory();
                    string sourceFile = System.IO.Path.Combine(currentdir1, ruleFileName);
                    if (ruleFileName == "ADDITIONAL_CODE_WXT.gee")
                    {
                        if ((System.IO.File.Exists(@".\Rules_folder" + "\\" + "ADDITIONAL_CODE_WTX.gee")) == true)
                        {
                            System.IO.File.Delete(@".\Rules_folder" + "\\" + "ADDITIONAL_CODE_WTX.gee");
                            System.IO.File.Copy(sourceFile, destFile, true);
                        }
                        else
                        {
                            System.IO.File.Copy(sourceFile, destFile, true);
                        }
                    }
                    else
                    {
                        System.IO.File.Copy(sourceFile, destFile, true);
                    }
                }

                string[] headerRes;
                VarChange val = new VarChange();
                // The comparison reads the freshly copied Rules_folder, so it has to run after the
                // copy loop. headerRes receives the comparison details.
                bool hdr_chng_flag = val.VarchangeComparision(currentdir, out headerRes);
                MainWindow mainWindow = new MainWindow();
                if (hdr_chng_flag == false)
                {
                    // A false result means the headers did not pass. The user is told and the
                    // export is abandoned.
                    mainWindow.Show_Header_Module_Msgbx();
                    return;
                }
                else
                {
                    
                    if (!promptNameDialog.FilePath.EndsWith(extensionRepresentation))
                    {
                        promptNameDialog.FilePath += extensionRepresentation;
                    }                  
                }
            }
        }
    }
}
