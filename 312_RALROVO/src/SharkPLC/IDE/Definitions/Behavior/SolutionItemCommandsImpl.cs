/*
 * Registers the HMI commands for the solution tree: adding a directory, adding a new HMI template,
 * exporting HMI definitions and launching an HMI preview. The three compound commands are ordered
 * part lists. Each list names a contract stage and its step, and the following RC.When(stage) ties
 * the next stage to that one. Steps share state through static contract classes: one step stores
 * targets, dialog results or menu paths, and later steps read them back. Export and preview both
 * save, build every code project, deploy to terminals, and deny the operation if any of that
 * fails. Export then copies the definition files, and preview starts an external viewer.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    /// <summary>
    /// Holds only static command fields whose attributes mark them for discovery, plus two helpers
    /// shared by those fields.
    /// </summary>
    static class SolutionItemCommandsImpl
    {
        #region Common methods

        /// <summary>
        /// Read once when the class is initialized, so a later change to Factory.Current does not
        /// reach these commands.
        /// </summary>
        static Factory Factory { get; } = Factory.Current;

        /// <summary>
        /// Returns the explicit item set carried in the command parameter, or null when there is no
        /// parameter. Callers then fall back to the selected targets with ??. The string half of
        /// the tuple is not used here.
        /// </summary>
        static IEnumerable<T> GetWorkingSet<T>(Tuple<IEnumerable<T>, string> param)
        {
            return param?.Item1;
        }

        #endregion

        #region Projects and directories

        #region AddHmiDirectory

        /// <summary>
        /// Enabled for hmi_project and hmi_directory items. It asks for a name, creates an
        /// hmi_directory item with that name under the invoking item x, and records the new item as
        /// the command result for x.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_project")]
        [Definition("hmi_directory")]
        static readonly IDefinitionChunk s_AddDirectoryCommandImplementation = ItemCommandDefinition.Create<Item, object>(
            SolutionItemCommands.AddDirectory, async (x, a) =>
            {
                // Each validator returns a pair of validity and message. The name must be unique
                // among hmi_directory names in the scope of x and must not be null or empty.
                var name = await DialogLogicAsyncExtensions.ShowAsync(ValueDialog<string>.Create(
                        GT._("Name:"),
                        n => Tuple.Create(SolutionRules.IsUnique(n, ItemProperties.NameProperty, "hmi_directory", x), GT._("A directory with the same name already exists.")),
                        n => Tuple.Create(!string.IsNullOrEmpty(n), GT._("Directory name should not be empty."))),
                    GT._("Add Directory")).OnResult();
                // The dialog's string becomes the Name property of the new item. The uniqueness
                // check above is what keeps sibling directory names distinct.
                var item = Factory.Create("hmi_directory", ItemProperties.NameProperty, name);
                x.Children.Add(item);
                // Publishes the created child on the add-command contract so code that invoked
                // AddDirectory can pick it up.
                AddCommandContract.SetResult(x, item);
            },
            SolutionRules.ItemCommandCanExecutePredicate);

        #endregion

        #region AddNewHmiTemplate

        /// <summary>
        /// Five stages run in order: targets, dialog, result check, template creation and the
        /// after-created hook, then the editor. The can-execute predicate at the end allows only
        /// Default editing mode and exactly one hmi_project or hmi_directory target.
        /// </summary>
        [CommandImplementation]
        static readonly ICommand s_AddNewHmiTemplateImpl = CommandFactory.CreateCompound(
             "ISelectable",
             SolutionItemCommandsHmi.AddNewHmiTemplate,
             new ContractCommandPartColl<Item, Tuple<IEnumerable<Item>, string>>
             {
                AddNewHmiTemplateCommandContract.TargetsDetermined,
                (_targets, _parameter) => AddNewHmiTemplateCommandContract.SetTargets(GetWorkingSet(_parameter) ?? _targets),
                RC.When(AddNewHmiTemplateCommandContract.TargetsDetermined),
                AddNewHmiTemplateCommandContract.OpenDialog,
                async (_targets, _parameter) =>
                {
                    // The can-execute rule allows a single target, so First() takes that project
                    // or directory. The dialog also learns whether simple GUI mode is active.
                    var dialog = NewHmiTemplateDialog.Create(AddNewHmiTemplateCommandContract.GetTargets().First(), GuiModesSimpleMode.SimpleMode.IsCurrent());

                    await DialogLogicAsyncExtensions.ShowAsync(dialog, GT._("Add HMI Template")).OnResult();
                    // Stores the dialog outcome on the contract so the next stage can inspect it,
                    // even if the user produced nothing usable.
                    AddNewHmiTemplateCommandContract.SetDialogResult(dialog.Result);
                },
                RC.When(AddNewHmiTemplateCommandContract.OpenDialog),
                AddNewHmiTemplateCommandContract.CheckDialogResult,
                (_targets, _parameter) =>
                {
                    // A template needs a chosen DisplayType. A missing result or a missing display
                    // type denies the operation for the stages that follow.
                    var dialogResult = AddNewHmiTemplateCommandContract.GetDialogResult();
                    if (dialogResult != null && dialogResult.DisplayType != null)
                        return;

                    AddNewHmiTemplateCommandContract.DenyOperation();
                },
                RC.When(AddNewHmiTemplateCommandContract.CheckDialogResult),
                AddNewHmiTemplateCommandContract.CreateTemplate,
                RC.When(AddNewHmiTemplateCommandContract.CreateTemplate),
                AddNewHmiTemplateCommandContract.AfterTemplateCreated,
                RC.When(AddNewHmiTemplateCommandContract.AfterTemplateCreated),
                AddNewHmiTemplateCommandContract.OpenEditor,
                async (_targets, _parameter) =>
                {
                    // The item is read back from the contract, where an earlier stage of this
                    // pipeline placed it.
                    var item = AddNewHmiTemplateCommandContract.GetResultItem();

                    // The item is attached only if it exists, the command was not cancelled, and
                    // the copy-paste contract still allows the operation. It goes under the first
                    // hmi_project or hmi_directory in the parameter set, or in the selection when
                    // there is no parameter, and then its editor is opened.
                    if (item != null && !CommandContext.CurrentToken.IsCancellationRequested && CopyPasteCommandContract.IsOperationAllowed())
                    {
                        (_parameter?.Item1 ?? _targets).First(t => t.TypeId == "hmi_project" || t.TypeId == "hmi_directory").Children.Add(item);

                        await item.Invoke(SolutionItemCommands.OpenEditor);
                    }
                }
             },
            (_targets, _parameter) =>
            {
                // Same working-set rule as the steps use, so enablement and execution look at the
                // same items.
                var workingSet = GetWorkingSet(_parameter) ?? _targets;
                return EditingModes.Default.IsCurrent()
                    && workingSet.Count() == 1
                    && workingSet.All(t => t.IsItem("hmi_project") || t.IsItem("hmi_directory"));
            });


        #endregion

        #region ExportDefinitionsCommand

        /// <summary>
        /// Stages: targets, menu paths per target, save-build-deploy, and finally a copy of each
        /// target's definition files to a folder the user picks. Enabled only when some target
        /// passes a registered menu-definition-path check.
        /// </summary>
        [CommandImplementation]
        static readonly ICommand s_ExportDefinitionsCommandImplementation = CommandFactory.CreateCompound(
                "ISelectable",
                SolutionItemCommandsHmi.ExportDefinition,
                new ContractCommandPartColl<Item, Tuple<IEnumerable<Item>, string>>
                {
                    HmiDefinitionPathLogicCommandContract.TargetsDetermined,
                    (_targets, _parameter) => HmiDefinitionPathLogicCommandContract.SetTargets(GetWorkingSet(_parameter) ?? _targets),
                    RC.When(HmiDefinitionPathLogicCommandContract.TargetsDetermined),
                    HmiDefinitionPathLogicCommandContract.GetMenuPaths,
                    RC.When(HmiDefinitionPathLogicCommandContract.GetMenuPaths),
                    HmiDefinitionPathLogicCommandContract.SaveAndBuild,
                    async (_targets, _parameter) =>
                    {
                        // Saves everything first, so the build below compiles the current editor
                        // contents.
                        await BaseCommands.Save.InvokeIfCan(null).ConfigureAwait().Post();

                        // The build covers every codeproj item in the global lookup, not only the
                        // HMI targets.
                        var projects = GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>().ToArray();

                        var buildTaskResult = await BuildTask.ManyBundle.InvokeAsync(new BuildTaskParameters(CommandContext.CurrentToken), projects);

                        // When the build does not succeed the operation is denied, so the later
                        // steps do not run.
                        if (buildTaskResult.TaskBundle.OperationResult == TaskOperationResult.Success)
                        {
                            // Each target is wrapped in a deploy item with both the lcd and
                            // display flags set true before the terminal deploy bundle runs.
                            var deployResultItems = _targets.Select(x =>
                            {
                                var res = new DeployResultItem(x);
                                res.SetValue("lcd", true);
                                res.SetValue("display", true);

                                return res;
                            }).ToArray();

                            var deployTaskResult = await DeployTask.DeployTerminalManyBundle.InvokeAsync(new TaskBundleParameters(CommandContext.CurrentToken), deployResultItems);
                            // Only an explicit Failure denies the operation. Any other non-success
                            // outcome of the deploy lets export continue.
                            if (deployTaskResult.TaskBundle.OperationResult == TaskOperationResult.Failure)
                                HmiDefinitionPathLogicCommandContract.DenyOperation();
                        }
                        else
                            HmiDefinitionPathLogicCommandContract.DenyOperation();
                    },
                    RC.When(HmiDefinitionPathLogicCommandContract.SaveAndBuild),
                    HmiDefinitionPathLogicCommandContract.ExportDefinition,
                    async (_targets, _parameter) =>
                    {
                        // Runs once per target, so the export dialog appears once for each
                        // selected device. Menu paths come from the earlier GetMenuPaths stage.
                        foreach (var target in HmiDefinitionPathLogicCommandContract.GetTargets())
                        {
                            var menuPaths = HmiDefinitionPathLogicCommandContract.GetMenuPathsForTarget(target);

                            var deviceTypeName = target.GetName().ToString();

                            var pathDialog = new ExportDefinitionDialog(deviceTypeName);
                            var result = await DialogLogicAsyncExtensions.ShowAsync(pathDialog, GT._("Export HMI Definition")).OnResult();

                            // The chosen path is treated as the destination folder. The file name
                            // comes separately from result.FileName.
                            var targetDirectory = new DirectoryInfo(result.Path);

                            foreach (var menuPath in menuPaths)
                            {
                                // The extension comes from each source path. For example, FileName
                                // "Panel" and a source "menu.xml" produce Panel.xml in the chosen
                                // folder.
                                var extension = Path.GetExtension(menuPath.Value);
                                try
                                {
                                    // Any copy failure, such as a file that exists with Overwrite
                                    // off or an unwritable folder, is reported as an error task
                                    // and the remaining files are still tried. Every file of one
                                    // target is written as result.FileName plus its own extension,
                                    // so two menu paths with the same extension overwrite each
                                    // other or fail on the second copy.
                                    File.Copy(
                                        menuPath.Value,
                                        Path.Combine(targetDirectory.FullName, result.FileName + extension),
                                        result.Overwrite);
                                }
                                catch (Exception ex)
                                {
                                    // The full exception text, including the stack trace, fills
                                    // the {0} placeholder of the reported error.
                                    CommonTaskHelpers.EmitError(GT._("HMI"), GT._("Unable to export HMI definition. (reason: {0})"), ex.ToString());
                                }
                            }
                        }
                    }
                },
                (_targets, _parameter) =>
                {
                    // Disabled for an empty working set. Otherwise it is enabled when at least one
                    // target is accepted by at least one command attached to
                    // HasMenuDefinitionPathCheck.
                    var workingSet = GetWorkingSet(_parameter) ?? _targets;
                    if (!workingSet.Any())
                        return false;

                    // The matching commands are looked up again on every evaluation, so handlers
                    // registered later are taken into account.
                    var commands = GlobalContext.LookupManager.GlobalLookup["ICommandable"].OfType<IRoutedCommandAttacheable>().Where(r => r.Command == SolutionItemCommandsHmi.HasMenuDefinitionPathCheck).OfType<ICommand>().ToList();

                    return workingSet.Any(target => commands.Any(command => command.CanExecute(target)));
                });

        #endregion

        #region ShowPreviewCommand

        /// <summary>
        /// Same first stages as export, but the build and deploy run before the menu paths are
        /// gathered. Each target's paths are then handed to the external viewer process.
        /// </summary>
        [CommandImplementation]
        static readonly ICommand s_ShowPreviewCommandImplementation = CommandFactory.CreateCompound(
                "ISelectable",
                SolutionItemCommandsHmi.ShowPreview,
                new ContractCommandPartColl<Item, Tuple<IEnumerable<Item>, string>>
                {
                    HmiDefinitionPathLogicCommandContract.TargetsDetermined,
                    (_targets, _parameter) => HmiDefinitionPathLogicCommandContract.SetTargets(GetWorkingSet(_parameter) ?? _targets),
                    RC.When(HmiDefinitionPathLogicCommandContract.TargetsDetermined),
                    HmiDefinitionPathLogicCommandContract.SaveAndBuild,
                    async (_targets, _parameter) =>
                    {
                        // Saves before building, as in export.
                        await BaseCommands.Save.InvokeIfCan(null).ConfigureAwait().Post();

                        var projects = GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>().ToArray();

                        var buildTaskResult = await BuildTask.ManyBundle.InvokeAsync(new BuildTaskParameters(CommandContext.CurrentToken), projects);

                        // A failed build skips the deploy and denies the operation, so
                        // ProcessPaths returns early.
                        if (buildTaskResult.TaskBundle.OperationResult == TaskOperationResult.Success)
                        {
                            var deployResultItems = _targets.Select(x =>
                            {
                                var res = new DeployResultItem(x);
                                res.SetValue("lcd", true);
                                res.SetValue("display", true);

                                return res;
                            }).ToArray();

                            var deployTaskResult = await DeployTask.DeployTerminalManyBundle.InvokeAsync(new TaskBundleParameters(CommandContext.CurrentToken), deployResultItems);
                            // As in export, only an explicit deploy Failure stops the preview.
                            if (deployTaskResult.TaskBundle.OperationResult == TaskOperationResult.Failure)
                                HmiDefinitionPathLogicCommandContract.DenyOperation();
                        }
                        else
                            HmiDefinitionPathLogicCommandContract.DenyOperation();
                    },
                    RC.When(HmiDefinitionPathLogicCommandContract.SaveAndBuild),
                    HmiDefinitionPathLogicCommandContract.GetMenuPaths,
                    RC.When(HmiDefinitionPathLogicCommandContract.GetMenuPaths),
                    HmiDefinitionPathLogicCommandContract.ProcessPaths,
                    (_targets, _parameter) =>
                    {
                        // Cancellation or any earlier denial ends the step before a process is
                        // started.
                        if (CommandContext.CurrentToken.IsCancellationRequested || !HmiDefinitionPathLogicCommandContract.IsOperationAllowed())
                            return;

                        var targets = HmiDefinitionPathLogicCommandContract.GetTargets();

                        foreach (var target in targets)
                        {
                            var arguments = new System.Text.StringBuilder();

                            // The viewer receives the UI culture first. For culture "de-DE" and
                            // paths a and b, the arguments read: -l de-DE "a" "b".
                            arguments.Append("-l " + SettingsService.Current.Settings.CultureName + " ");

                            var menuPaths = HmiDefinitionPathLogicCommandContract.GetMenuPathsForTarget(target);

                            // Targets without menu paths are skipped silently, and no process is
                            // started for them.
                            if (menuPaths != null && menuPaths.Any())
                            {
                                arguments.Append(string.Join(" ", menuPaths.Select(path => string.Format("\"{0}\"", path.Value))));

                                try
                                {
                                    // One viewer process is started per target. The executable is
                                    // CaldelioVisual.exe inside the configured CaldelioVisualPath
                                    // folder.
                                    var process = new Process()
                                    {
                                        StartInfo =
                                        {
                                            FileName = Path.Combine(PathNames.CaldelioVisualPath.FullName, "CaldelioVisual.exe"),
                                            Arguments = arguments.ToString()
                                        }
                                    };

                                    process.Start();
                                }
                                catch (Exception ex)
                                {
                                    // A start failure is reported as an error task, and the
                                    // remaining targets are still tried.
                                    CommonTaskHelpers.EmitError(GT._("HMI"), GT._("Unable to start HMI preview. (reason: {0})"), ex.ToString());
                                }
                            }
                        }

                    },
                },
                (_targets, _parameter) =>
                {
                    // Disabled during build/deploy mode, when the viewer executable is missing,
                    // when the working set is empty, or when no target passes a registered
                    // menu-definition-path check.
                    if (EditingModes.BuildDeploy.IsCurrent())
                        return false;

                    var workingSet = GetWorkingSet(_parameter) ?? _targets;
                    // The same executable path that ProcessPaths launches, checked on disk each
                    // time enablement is evaluated.
                    if (!File.Exists(Path.Combine(PathNames.CaldelioVisualPath.FullName, "CaldelioVisual.exe")))
                        return false;

                    if (!workingSet.Any())
                        return false;

                    var commands = GlobalContext.LookupManager.GlobalLookup["ICommandable"].OfType<IRoutedCommandAttacheable>().Where(r => r.Command == SolutionItemCommandsHmi.HasMenuDefinitionPathCheck).OfType<ICommand>().ToList();

                    return workingSet.Any(target => commands.Any(command => command.CanExecute(target)));
                });

        #endregion

        #endregion
    }
}
