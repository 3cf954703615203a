/*
 * Implements solution-tree commands: renaming a project, solution, code unit or saved-variables
 * collection and removing its old files, assigning devices to a terminal, building view-matching
 * predicates, writing a prototype as an XML template, checking rename uniqueness, and exporting a
 * channel or device table. Rename stores the new stream path first, saves the affected items
 * through SaveTask, and deletes old files only when no save failed. Device assignment and table
 * export both await modal dialogs and do nothing when the dialog returns no value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Solution.Resources;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.HwEditor;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static partial class SolutionItemCommandImpl
    {
        /// <summary>
        /// Being async void, callers cannot await this rename, and exceptions thrown after the
        /// first await are not returned to them.
        /// </summary>
        private static async void ProcessRenameDirectory(Item item, string par)
        {
            if (SolutionRules.ValidateRenameDialog(item, par))
            {
                // oldName is captured before SetName because the old bin file names below are
                // built from it.
                string oldName = item.GetName();
                item.SetName(par);
                string oldDefinitionPath = null;
                if (item.IsItem("project") || item.IsItem("solution"))
                {
                    // For projects and solutions the stored path is the full definition path, so
                    // the old value can be deleted as is.
                    string newDefinitionPath = Path.Combine(ItemProperties.DefinitionStreamDirectoryProperty.Get(item), SolutionRules.DetermineDefinitionPath(item));
                    oldDefinitionPath = ItemProperties.DefinitionStreamPathProperty.Get(item);
                    ItemProperties.DefinitionStreamPathProperty.Set(item, newDefinitionPath);
                }
                else if (item.IsItem("codeunit") || item.IsItem("savedvarscollection"))
                {
                    string newPath = SolutionRules.DetermineDocumentName(item);
                    // Code units and saved-variable collections store a relative document path, so
                    // the old path is made absolute against the nearest definition directory,
                    // while the new stored value stays relative.
                    oldDefinitionPath = Path.Combine(item.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty), ItemProperties.DocumentStreamPathProperty.Get(item));
                    ItemProperties.DocumentStreamPathProperty.Set(item, newPath);
                }
                else
                {
                    // Any other item kind throws here, after SetName has already run.
                    throw new InvalidOperationException();
                }
                /* Stream update */
                List<Item> itemList = new List<Item>(2);
                List<string> pathsToDelete = new List<string>(3);

                itemList.Add(item);
                pathsToDelete.Add(oldDefinitionPath);
                if (item.IsItem("project"))
                {
                    // Renaming a project also saves the solution item, taken as the first solution
                    // in the global solution_items lookup; First throws if there is none.
                    itemList.Add(GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>().WhereIsItem("solution").First());
                    // With oldName "Pump" and old path "D\Pump.spr", this yields "D\bin\Pump.bin",
                    // and the next line yields "D\bin\Pump.sasm".
                    pathsToDelete.Add(oldDefinitionPath.Replace(string.Format("{0}.spr", oldName), string.Format("bin\\{0}.bin", oldName)));
                    pathsToDelete.Add(oldDefinitionPath.Replace(string.Format("{0}.spr", oldName), string.Format("bin\\{0}.sasm", oldName)));
                }
                // With oldName "Main" and id 7, "D\Main_7.scu" becomes
                // "D\bin\Main_7.generated.st".
                if (item.IsItem("codeunit")) { pathsToDelete.Add(oldDefinitionPath.Replace(string.Format("{0}_{1}.scu", oldName, ItemProperties.IdProperty.Get(item).ToString()), string.Format("bin\\{0}_{1}.generated.st", oldName, ItemProperties.IdProperty.Get(item).ToString()))); }

                // Items are saved under their new paths before anything is deleted, so the old
                // files remain if any save fails.
                TaskBundleContext saveContext = await SaveTask.InvokeSaveMany(default(CancellationToken), itemList.ToArray()).AsActivity();
                if (!saveContext.TaskBundle.SomeFailed() && pathsToDelete != null && pathsToDelete.Count > 0)
                {
                    foreach (FileInfo oldFile in from f in pathsToDelete select new FileInfo(f))
                    {
                        // Only the Abort option is traced; the loop continues with the remaining
                        // paths either way.
                        oldFile.DeleteFile(null, delegate(ExceptionHandlingOption op, Exception e)
                        {
                            if (op == ExceptionHandlingOption.Abort)
                            {
                                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                                    "Refactor", GT._("Unable to do delete '{0}':\n{1}"), 
                                    new string[] { oldFile.FullName, e.ToString() });
                            }
                        });
                    }
                }
            }
        }

        public static async void AssignModule(Item x)
        {
            // Devices already referenced through resolved terminalAssignedDevice children are
            // collected so the dialog can hide them.
            Item[] assignedDevices = x.Children.WhereIsItem("terminalAssignedDevice")
                .Select(item => item.Get(TerminalAssignedDeviceProperties.DeviceReference))
                .Where(deviceReference => deviceReference != null && deviceReference.IsResolved)
                .Select(deviceReference => deviceReference.Element)
                .ToArray();
            // The dialog offers controller and dataSource items, filtered to exclude those already
            // assigned.
            Option<IEnumerable<ItemReference>> references = await new SelectSolutionItemsDialog(Strings.Assign, Strings.Device, null, new string[] { "controller", "dataSource" }, (Item item) => !assignedDevices.Contains(item)).ShowAsync(GT._("Assign Devices"), null, null, false);
            if (references.HasValue)
            {
                // i is shared across all selected references so each new connection takes the next
                // free index: if Connection_0 and Connection_1 exist, the first new item gets
                // Connection_2 and the next one starts checking at 3.
                int i = 0;
                foreach (ItemReference reference in references.Value)
                {
                    Item item = (Item)SolutionItemCommandImpl.m_Factory.Create("terminalAssignedDevice", new object[]
                    {
                        ItemProperties.NameProperty,
                        reference.GetName()
                    });
                    item.Set(TerminalAssignedDeviceProperties.DeviceReference, reference);
                    // Uniqueness is checked within the first "deploy" ancestor of x; First throws
                    // if x has none.
                    while (!SolutionRules.IsUnique(string.Format("Connection_{0}", i), TerminalAssignedDeviceProperties.ConnectionNameProperty, item, x.Parents("deploy").First()))
                    {
                        i++;
                    }
                    TerminalAssignedDeviceProperties.ConnectionNameProperty.Set(item, string.Format("Connection_{0}", i));
                    i++;
                    AddCommandContract.SetOrMergeResult(x, item);
                }
            }
        }

        /// <summary>
        /// These predicates match a view by reference equality of its wrapped item.
        /// </summary>
        public static Predicate<SolutionItemView> CreateOldDevicePredicate(Item oldDevice)
        {
            return v => v.WrappedItem == oldDevice;
        }

        public static Predicate<SolutionChannelView> CreateReplaceDeviceChannelPredicate(Item channel)
        {
            return v => v.WrappedItem == channel;
        }

        public static Predicate<SolutionDeviceView> CreateReplaceDevicePredicate(Item replacement)
        {
            return v => v.WrappedItem == replacement;
        }

        private static void SerializeTemplate(FactoryPrototype prototype, string templatePath)
        {
            // File.Create replaces any existing file at templatePath.
            File.Create(templatePath).Using(delegate(FileStream fs)
            {
                if (fs != null)
                {
                    RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(fs, null);
                    serializer.WriteRoot("http://schemas.example/shark-ide-2", "template", prototype);
                }
            });
        }

        public static Func<string, Tuple<bool, string>> CreateRenameTask(Item x)
        {
            // The message is returned whether or not the name is unique among "directory" items
            // relative to x; only the boolean tells success.
            return name => Tuple.Create<bool, string>(SolutionRules.IsUnique<string>(name, ItemProperties.NameProperty, "directory", x, null), GT._("A directory with the same name already exists."));
        }

        public static async Task ExportTableView(Item item)
        {
            // Null items and items other than channels and devices return a completed task without
            // doing anything.
            if (item != null && item.IsAnyItemOf(new string[] { "channel", "device" }))
            {
                // The hardware editor supplies the definition metadata for the column rules and is
                // also passed to the export task, so it stays alive until that task finishes;
                // rules are ordered by descending Priority via the negated key.
                using (HwEditor hwEditor = new HwEditor(item))
                {
                    /* Load dialog */
                    ResourceColumnDataGridRules[] rules = SimpleDataGridRulesGenerator.GenerateRulesFor(DefinitionManager.Current.GetDefinition(hwEditor).Metadata[typeof(EnumeratedSimpleDataGridRulesGenerator).ToString()].OfType<EnumeratedSimpleDataGridRulesGenerator>().ToArray(), hwEditor)
                        .OfType<ResourceColumnDataGridRules>().OrderBy(r => -r.Priority).ToArray();

                    string basePath = item.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty);
                    string name = item.GetName();
                    // The default target is the item name with a csv extension in its nearest
                    // definition directory, for example "D\Axis1.csv".
                    string path = Path.Combine(basePath, string.Format("{0}.csv", name));
                    string title = SH.Format(GT._("Export {0} Table"), item.IsItem("channel") ? GT._("Channel") : GT._("Device"));

                    Option<ExportItemDialogResult> resultTable;
                    using (ExportItemDialog exportItemDialog = new ExportItemDialog(title, path, rules))
                    {
                        // The dialog is disposed right after it closes; only its result is carried
                        // forward.
                        resultTable = await exportItemDialog.ShowAsync(title, null, null, false);
                    }

                    if (resultTable.HasValue)
                    {
                        ExportItemDialogResult value = resultTable.Value;

                        // The export is awaited inside the using block, so the hardware editor is
                        // disposed only after the export completes.
                        await ExportItemTask.Bundle.Build(new TaskBundleParameters(), Tuple.Create(value, hwEditor)).InvokeAsync();
                    }
                }
            }
        }
    }
}
