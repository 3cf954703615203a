/*
 * Implements the three HMI commands of the solution menus. Two of them create a new HMI project or
 * library through the new-project dialog, add it to the solution's children and save it. The third
 * loads a chosen .hmiproj definition and adds it only if it loaded as one HMI project that is not
 * already in the solution. All three share one can-execute rule and reach the open solution
 * through the global lookup's first SolutionDocument. Each awaits its dialog's result through
 * OnResult before it does any work.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    /// <summary>
    /// (the HMI folders' menus offer these and no part implemented them; written as 419 adds code projects
    /// and as 312's paste creates an HMI project): a new HMI project or library, named and placed with the new-project
    /// dialog, saved as a .hmiproj beside the solution's other definitions; an existing .hmiproj loaded and added
    /// unless the solution has it already.
    /// </summary>
    internal static class SolutionCommandsHmiImpl
    {
        /// <summary>
        /// Definition namespace passed to LoadTask when an existing .hmiproj is read.
        /// </summary>
        private const string DefinitionNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        /// <summary>
        /// Each CommandImplementation field binds a SolutionCommandsHmi command to its handler. New
        /// project and new library differ only in the HmiProjectKind and the dialog caption passed
        /// to AddNew.
        /// </summary>
        [CommandImplementation]
        static ICommand s_AddNewHmiProject = new RoutedCommandModel<object>(SolutionCommandsHmi.AddNewHmiProject,
            async _ => await AddNew(HmiProjectKind.Project, GT._("New HMI Project")), SolutionRules.GlobalSolutionCommandCanExecutePredicate);

        [CommandImplementation]
        static ICommand s_AddNewHmiLibrary = new RoutedCommandModel<object>(SolutionCommandsHmi.AddNewHmiLibrary,
            async _ => await AddNew(HmiProjectKind.Library, GT._("New HMI Library")), SolutionRules.GlobalSolutionCommandCanExecutePredicate);

        [CommandImplementation]
        static ICommand s_AddExistingHmiProject = new RoutedCommandModel<object>(SolutionCommandsHmi.AddExistingHmiProject,
            async _ => await AddExisting(), SolutionRules.GlobalSolutionCommandCanExecutePredicate);

        /// <summary>
        /// First throws if nothing under "IDocument" is a SolutionDocument. Each handler reads it
        /// once into a local, so the dialog and the later add use the same solution.
        /// </summary>
        private static SolutionDocument Solution => GlobalContext.LookupManager.GlobalLookup["IDocument"].OfType<SolutionDocument>().First();

        private static async Task AddNew(HmiProjectKind kind, string caption)
        {
            var solution = Solution;
            var dialog = NewProjectDialog.Create(solution);
            // The dialog is told the extension of the definition file it names.
            dialog.Extension = "hmiproj";
            var info = await dialog.ShowAsync(caption).OnResult();

            // The factory creates an hmi_project item with its kind, name and definition stream
            // path already set from the dialog. It is added to the solution before SaveTask saves
            // it.
            var project = (Item)Factory.Current.Create("hmi_project", HmiProjectProperties.HmiProjectKindProperty, kind,
                HmiProjectProperties.NameProperty, info.Name,
                HmiProjectProperties.DefinitionStreamPathProperty, info.Path);
            solution.Children.Add(project);
            await SaveTask.InvokeSaveMany(CancellationToken.None, project).AsActivity();
        }

        private static async Task AddExisting()
        {
            var solution = Solution;
            // Single-file picker that starts in the solution's definition directory and filters on
            // .hmiproj.
            var dialog = new OpenFileDialog
            {
                Title = GT._("Open HMI project definition"),
                Filter = SH.Format(GT._("HMI project file|*.{0}|All Files|*.*"), "hmiproj"),
                InitialDirectory = ItemProperties.DefinitionStreamDirectoryProperty.Get(solution),
                Multiselect = false
            };
            var chosen = await dialog.ShowAsync().OnResult();

            // Loads the one chosen file as an item of type hmi_project. The result array holds an
            // entry per loaded object, so exactly one entry is expected below.
            TaskBundleContext<TaskBundleParameters, object[]> context = await LoadTask.InvokeLoadMany(CancellationToken.None, typeof(Item),
                _ => "hmi_project", DefinitionNamespace, new[] { chosen.FileName }).AsActivity();
            var loaded = context.TaskBundle;
            // Ids of the hmi_project items already in the solution, so a duplicate is detected by
            // item id, not by file path.
            var added = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("hmi_project").Select(x => x.GetId()).ToList();
            var project = loaded.Result.Length == 1 ? loaded.Result[0] as Item : null;
            // Rejects the file when any load subtask faulted, when the result is not a single
            // Item, or when the item is not an hmi_project. Every such case shows the same message
            // and adds nothing.
            if (loaded.Subtasks.Any(subtask => subtask.Task.IsFaulted) || project == null || !project.IsItem("hmi_project"))
                MessageBox.Show(GT._("The file does not seem like HMI project definition file, project opening failed"), GT._("Project open failed"), MessageBoxButton.OK);
            else if (added.Contains(project.GetId()))
                MessageBox.Show(GT._("The same project seems to be already opened, project opening failed"), GT._("Project open failed"), MessageBoxButton.OK);
            else
            {
                // Moves onto the UI context before solution.Children is changed. The lookup
                // transaction wraps the add as one change of the global lookup.
                await GlobalContext.UIContext.MoveInto();
                using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                    solution.Children.Add(project);
            }
        }
    }
}
