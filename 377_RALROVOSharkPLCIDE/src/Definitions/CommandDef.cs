/*
 * Registers the OPC export command for items, and a module whose start-up fills the XML
 * serializer's abstract object identification table. When the command runs, it asks for a file
 * name and a folder, proposing OPC_Default.xml. It then checks that the combined path can be
 * parsed and creates the folder when it is missing. Only after that does it build and start the
 * OPC export task bundle with the current command token and the chosen path. Whether the command
 * can run is decided by the solution item predicate.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;
using System.IO;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.ExportImport.Opc.Resources;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static class SolutionCommandImplExportImportOpc
    {
        [ItemDefinition, Definition("deploy")]
        static IDefinitionChunk m_ExportCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(
                ExportImportCommandsOpc.ExportToOpc,
            async (x, par) =>
            {
                var fileName = string.Empty;
                var dialog2 = new ChangeFileNameDialog("OPC_Default.xml");

                await dialog2
                    .ShowAsync(GT._("OPC Export file"))
                    .OnResult();
                // Result is the location and the file name joined by Path.Combine in the dialog's
                // UpdateResult.
                fileName = dialog2.Result;

                FileInfo fileInfo;
                DirectoryInfo dirInfo;
                bool success = false;
                // Any exception from parsing the path or creating the folder lands in the catch
                // below, which shows an error box and leaves success false, so no export starts.
                try
                {
                    fileInfo = new FileInfo(fileName);
                    dirInfo = new DirectoryInfo(Path.GetDirectoryName(fileName));

                    if (!dirInfo.Exists)
                    {
                        FileAccessLock.CreateDirectory(dirInfo, null, null);
                    }
                    success = true;
                }
                catch
                {
                    MessageBox.Show(GT._("Invalid name of file or directory."), GT._("OPC export error"), RALROVO.Controls.Wpf.MessageBoxButton.OK);
                }
                if (success)
                    await ExportToOpcTask
                        .ExportBundle
                        .Build(new TaskBundleParameters(CommandContext.CurrentToken), fileName)
                        .Start();
            },
            SolutionRules.ItemCommandCanExecutePredicate);
    }

    class Module : IModule
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Initialize ()
        {
            Core.Persistence.Xml.RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable ();
        }

    }
}
