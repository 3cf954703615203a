/*
 * Implements the IDE's solution-level commands as static command fields: new solution, open,
 * adding projects and deploy items, save, save-as, archive, close, undo/redo, properties, exit and
 * print. The shared flag m_SolutionCreated is set when a solution is created or opened and cleared
 * when one is closed, and most can-execute predicates read it. Compound commands run in named
 * phases, each guarded by RC.When. These phases pass values to each other through contract classes
 * and check the command's cancellation source so that they can stop early. Commands also call one
 * another: New, Open and ApplicationExit invoke CloseSolution first, SaveAs closes and reopens the
 * solution at its new path, and Archive calls SaveAs with a ProjectCreationInfo so that no dialog
 * is shown and no reopen happens.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Archives;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.ArchiveSettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using ArchiveDialog = RALROVO.SharkPLC.IDE.Views.Dialog.ArchiveDialog;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
using MessageBoxButton = RALROVO.Controls.Wpf.MessageBoxButton;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  /// <summary>
  /// Holds no instance state; every command is a static field built once when the class is
  /// initialized, and the attribute on each field marks it as an implementation of the command
  /// passed as its first argument.
  /// </summary>
  internal static class SolutionCommandImpl
  {
    #region Members

    /// <summary>
    /// Set to true only by the CreateSolutionFinished phase of New and by a successful Open, and
    /// set to false only by the Close_3 phase of CloseSolution. Save, SaveAs, Archive,
    /// CloseSolution, Undo, Redo, the deploy-item commands and ApplicationExit all consult it in
    /// their can-execute checks.
    /// </summary>
    internal static bool m_SolutionCreated;

    /// <summary>
    /// Passed to LoadTask.InvokeLoadMany both when a solution is opened and when an existing
    /// project is added, so both loaders read definitions with the same namespace.
    /// </summary>
    private const string DefinitionNamespace = "http://dev.jalmedor.eu/shark-ide-2";

    private static IRegionManager m_RegManager = GlobalContext.RegionManager;
    /// <summary>
    /// Used below to build items from an element name ("deploy", "configuration", "project"),
    /// followed by property/value pairs and then any child items.
    /// </summary>
    private static RALROVO.ApplicationModel.Infrastructure.Document.Factory m_Factory = RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current;

    #endregion

    #region Commands


    /// <summary>
    /// Phases run in this order: dialog, dialog finished, create, create finished, clean-up,
    /// clean-up finished, save, save finished. Each phase is a contract key, a handler and its
    /// RC.When guard. Values move between phases only through NewSolutionCommandContract.SetResult
    /// and GetResult.
    /// </summary>
    [CommandImplementation]
    static ICommand m_NewSolutionCommandImplementation = CommandFactory.CreateCompound(
      SolutionCommands.NewSolution,
      new CommandPartColl<object> {
        NewSolutionCommandContract.NewSolutionDialog,
        async x => {
          // The name and path entered here are stored under contract keys and read back by the
          // CreateSolution phase.
          var solutionInfo
            = await new NewSolutionDialog().ShowAsync(GT._("New Solution")).OnResult();

          NewSolutionCommandContract.SetResult(NewSolutionCommandContract.KEY_SolutionName, solutionInfo.Name);
          NewSolutionCommandContract.SetResult(NewSolutionCommandContract.KEY_SolutionPath, solutionInfo.Path);

          // The open solution is closed only after the user has entered the new name and path. If
          // CloseSolution's save prompt is cancelled, the cancellation source is set and the later
          // phases return early.
          await SolutionCommands.CloseSolution.InvokeIfCan().ConfigureAwait().Post();
        },
        RC.When(NewSolutionCommandContract.NewSolutionDialog),
      
        NewSolutionCommandContract.NewSolutionDialogFinished,
        x => { },
        RC.When(NewSolutionCommandContract.NewSolutionDialogFinished),
      
        NewSolutionCommandContract.CreateSolution,
        x => {
          // Returns here when cancelled, for example after Cancel in the save prompt of
          // CloseSolution, so no solution document is created.
          if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            return;
        

          // The deploy item is built with two children in a fixed order: a "configuration" named
          // "Profile" first, then an empty "projectbuildconfiguration". The order matters because
          // Children[0] is activated below.
          SolutionCreationInfo solutionCreationInfo
            = new SolutionCreationInfo {
              Name = NewSolutionCommandContract.GetResult<string>(NewSolutionCommandContract.KEY_SolutionName),
              Path = NewSolutionCommandContract.GetResult<string>(NewSolutionCommandContract.KEY_SolutionPath),
              Deploy = (Item)m_Factory.Create(
                "deploy",
                ItemProperties.NameProperty,
                "Deploy",
                m_Factory.Create("configuration", ItemProperties.NameProperty, "Profile"),
                m_Factory.Create("projectbuildconfiguration")
              )
            };

          // All lookup changes made while the solution is built are grouped in one transaction. It
          // is also stored under the key "transaction" so the CleanUp phase can fetch it and
          // dispose it.
          using (var lookupTransactionContext
            = new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup)) {
            NewSolutionCommandContract.SetResult("transaction",
              lookupTransactionContext);

            // Hands the transaction to ActivityContext.Capture before the solution document
            // exists, so the capture is in place while the document and its deploy item are added.
            RALROVO.ApplicationModel.ActivityContext.Capture(lookupTransactionContext);

            var solution = SolutionDocument.Create(solutionCreationInfo.Name, solutionCreationInfo.Path);

            // Records on the new solution the version of the IDE that created it.
            solution.Set(ItemProperties.IdeVersionProperty, IdeVersion.GetVersion_CurrentIde());

            // The deploy item is attached first. Its first child, the "Profile" configuration, is
            // then made the active configuration through the item's own command.
            solution.Children.Add(solutionCreationInfo.Deploy);

            ((Item)solutionCreationInfo.Deploy.Children[0]).Invoke(SolutionItemCommands.SetActiveConfiguration);

            // Stored so that later phases and any reader of the contract can get the creation info
            // and the created document.
            NewSolutionCommandContract.SetResult(NewSolutionCommandContract.KEY_SolutionCreationInfo,
              solutionCreationInfo);
            NewSolutionCommandContract.SetResult(NewSolutionCommandContract.KEY_SolutionDocument, solution);
          }
        },
        RC.When(NewSolutionCommandContract.CreateSolution),

        NewSolutionCommandContract.CreateSolutionFinished,
        x => {
          if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            return;
        
          // This phase has to run before the Save phase, because the Save command's can-execute
          // check returns false while this flag is false.
          m_SolutionCreated = true;
        
        },
        RC.When(NewSolutionCommandContract.CreateSolutionFinished),
      
        NewSolutionCommandContract.CleanUp,
        x => {
          // Clean-up fetches and disposes the transaction before the cancellation check, so it is
          // released even when the command was cancelled. The null-conditional call covers the
          // case where no transaction was stored.
          var transaction =
            NewSolutionCommandContract.GetResult<LookupTransactionContext>(
              "transaction");
        
          transaction?.Dispose();
        
          if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            return;
        
        },
        RC.When(NewSolutionCommandContract.CleanUp),
        
        NewSolutionCommandContract.CleanUpFinished,
        x => { },
        RC.When(NewSolutionCommandContract.CleanUpFinished),
        
        NewSolutionCommandContract.Save,
        x => {
          if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            return;

          // Saves through the general Save command, which writes every solution item. InvokeIfCan
          // does nothing when Save cannot execute.
          BaseCommands.Save.InvokeIfCan();
        },
        RC.When(NewSolutionCommandContract.Save),
      
        NewSolutionCommandContract.SaveFinished,
        x => { },
      
      },
      SolutionRules.GlobalCommandCanExecutePredicate);


    /// <summary>
    /// The argument selects the kind of project. Only ProjectKind.Library gives a library project;
    /// null or any other value gives an executable project. For example, Library gives the title
    /// "New Library Project", and null gives "New Project" with kind Executable.
    /// </summary>
    [CommandImplementation]
    static ICommand m_AddNewProjectCommandImplementation
      = new RoutedCommandModel<object>(
        SolutionCommands.AddNewProject,
        async x => {
          bool isLibrary = x is ProjectKind projectKind && projectKind == ProjectKind.Library;
          // First() throws InvalidOperationException when the IDocument lookup holds no
          // SolutionDocument.
          var document = GlobalContext.LookupManager.GlobalLookup["IDocument"].OfType<SolutionDocument>()
            .First();

          var projectCreationInfo
            = await NewProjectDialog.Create(document)
              .ShowAsync(isLibrary ? GT._("New Library Project") : GT._("New Project")).OnResult();

          // Every new project starts with exactly one module reference, "base". Its definition
          // file path comes from the dialog.
          var project = (Item)m_Factory.Create(
            "project",
            ProjectProperties.ProjectKind, isLibrary ? ProjectKind.Library : ProjectKind.Executable,
            ItemProperties.NameProperty, projectCreationInfo.Name,
            CompilationProperties.ModuleReferencesProperty, new[] {
              new ModuleReference {
                ModuleRef = "base"
              }
            },
            ItemProperties.DefinitionStreamPathProperty, projectCreationInfo.Path);

          // The project becomes a child of the solution before it is saved, so it is part of the
          // solution tree when written.
          document.Children.Add(project);

          // Only the new project is saved, so its definition file exists at once; the solution
          // file itself is not written here.
          await SaveTask.InvokeSaveMany(default(CancellationToken), new Item[] { project }).AsActivity();
        },
        SolutionRules.GlobalSolutionCommandCanExecutePredicate);


    [CommandImplementation]
    static ICommand m_AddProjectCommandImplementation
      = new RoutedCommandModel<object>(
        SolutionCommands.AddProject,
        async x => {
          // Unlike AddNewProject, any ProjectKind argument is used as given, and a missing or
          // non-ProjectKind argument means Executable. Adding a library project without passing
          // ProjectKind.Library therefore ends in the "Invalid Project Kind" message.
          var expectedProjectKind = x is ProjectKind kind ? kind : ProjectKind.Executable;

          var solutionDocument = GlobalContext.LookupManager.GlobalLookup["IDocument"]
            .OfType<SolutionDocument>().First();

          // For the check that the same project is not added twice to the solution
          var addedProjects
            = GlobalContext.LookupManager.GlobalLookup["solution_items"]
              .WhereIsItem("project")
              .ToDictionary(project => project.GetId());

          // For the check that the solution does not contain two projects of the same name
          var addedProjectNames
            = GlobalContext.LookupManager.GlobalLookup["solution_items"]
              .WhereIsItem("project")
              .ToDictionary(project => project.GetName());

          // The dialog starts in the solution's directory, filters on the "spr" extension and
          // allows only one file.
          OpenFileDialog openFileDialog = new OpenFileDialog {
            Title = GT._("Open project definition"),
            Filter = SH.Format(GT._("Caldelio IDE project file|*.{0}|All Files|*.*"), "spr"),
            InitialDirectory = ItemProperties.DefinitionStreamDirectoryProperty.Get(solutionDocument),
            Multiselect = false
          };

          // Both dictionaries above are taken before this dialog, so they reflect the solution's
          // projects at the moment the command started.
          OpenFileDialog dialogOpenResult = await openFileDialog.ShowAsync().OnResult();

          // Loads the chosen file as an Item; the selector maps every file to the element name
          // "project".
          TaskBundleContext<TaskBundleParameters, object[]> taskBundleContext = await LoadTask.InvokeLoadMany(
              CancellationToken.None,
              typeof(Item),
              _ => "project",
              DefinitionNamespace,
              new[] { dialogOpenResult.FileName }).AsActivity();

          var taskBundle = taskBundleContext.TaskBundle;

          // The load counts as a project only if no subtask faulted, there is exactly one result,
          // and that result is a "project" item. The three checks below then run in order, and the
          // first one that fails shows its message and adds nothing. For example, a copied project
          // with a new name but the original id is rejected as "the same project".
          if (!taskBundle.Subtasks.Any(subtask => subtask.Task.IsFaulted)
            && taskBundle.Result.Length == 1
            && taskBundle.Result[0] is Item loadedProject
            && loadedProject.IsItem("project")) {
            ProjectKind projectKind = loadedProject.Get(ProjectProperties.ProjectKind);

            if (projectKind != expectedProjectKind) {
              MessageBox.Show(
                SH.Format(GT._("Invalid Project Kind '{0}', expected '{1}'"), projectKind, expectedProjectKind),
                GT._("Project open failed"), MessageBoxButton.OK);
            }
            else if (addedProjects.ContainsKey(loadedProject.GetId())) {
              MessageBox.Show(
                GT._("The same project seems to be already opened, project opening failed"),
                GT._("Project open failed"), MessageBoxButton.OK);
            }
            else if (addedProjectNames.ContainsKey(loadedProject.GetName())) {
              MessageBox.Show(
                GT._(
                  "A project of the same name is already part of the solution. Solution can not contain two projects of the same name, project opening failed"),
                GT._("Project open failed"), MessageBoxButton.OK);
            }
            else {
              // Moves execution onto the UI context before the solution's children are changed.
              await GlobalContext.UIContext.MoveInto();
              // The loaded result, known above to hold one project, is added inside a lookup
              // transaction, like the changes made during solution creation.
              using (var transaction = new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup)) {
                solutionDocument.Children.AddRange(taskBundle.Result);
              }
            }

          }
          else {
            MessageBox.Show(
              GT._("The file does not seem like project definition file, project opening failed"),
              GT._("Project open failed"), MessageBoxButton.OK);
          }
        },
        SolutionRules.GlobalSolutionCommandCanExecutePredicate);


    [CommandImplementation]
    static ICommand m_AddControllerCommandImplementation
      = new RoutedCommandModel<object>(
        SolutionCommands.AddController,
        x => {
          // First() throws when no deploy item exists. The can-execute check below uses
          // FirstOrDefault with a null test instead, so it returns false rather than throwing.
          var deploy
            = GlobalContext.LookupManager
              .GlobalLookup["solution_items"].OfType<Item>().Where(i => i.IsItem("deploy")).First();

          // Adding a controller is delegated entirely to the deploy item's own command.
          deploy.Invoke(SolutionItemCommands.AddController);
        },
        o => {
          var deploy = GlobalContext.LookupManager
                .GlobalLookup["solution_items"].OfType<Item>().FirstOrDefault(i => i.IsItem("deploy"));
          // Enabled only when a solution exists, a deploy item is present and that item accepts
          // the AddController command.
          return m_SolutionCreated && deploy != null && deploy.CanInvoke(SolutionItemCommands.AddController);
        });      
        
        
    [CommandImplementation]
    static ICommand m_AddTerminalCommandImplementation
      = new RoutedCommandModel<object>(
        SolutionCommands.AddTerminal,
        x => {
          var deploy
            = GlobalContext.LookupManager
              .GlobalLookup["solution_items"].OfType<Item>().Where(i => i.IsItem("deploy")).First();
          
          // Adding a terminal is delegated to the deploy item, with the same lookup as
          // AddController.
          deploy.Invoke(SolutionItemCommands.AddTerminal);
        },
        o => {
          var deploy = GlobalContext.LookupManager
                .GlobalLookup["solution_items"].OfType<Item>().FirstOrDefault(i => i.IsItem("deploy"));
          return m_SolutionCreated && deploy != null && deploy.CanInvoke(SolutionItemCommands.AddTerminal);
        });
        
        
    [CommandImplementation]
    static ICommand m_AddDataSourceCommandImplementation
      = new RoutedCommandModel<object>(
        SolutionCommands.AddDataSource,
        x => {
          var deploy
            = GlobalContext.LookupManager
              .GlobalLookup["solution_items"].OfType<Item>().Where(i => i.IsItem("deploy")).First();
          
          // Adding a data source is delegated to the deploy item in the same way.
          deploy.Invoke(SolutionItemCommands.AddDataSource);
        },
        o => {
          var deploy = GlobalContext.LookupManager
                .GlobalLookup["solution_items"].OfType<Item>().FirstOrDefault(i => i.IsItem("deploy"));
          return m_SolutionCreated && deploy != null && deploy.CanInvoke(SolutionItemCommands.AddTerminal);
        });        

    /// <summary>
    /// The argument is either a path or an array whose first element is the path and whose second
    /// is "launcher", compared case-insensitively. For example, {"a.ssn", "Launcher"} gives path
    /// "a.ssn" with isLauncherCall true; a plain string gives only the path; null means the file
    /// dialog is shown.
    /// </summary>
    [CommandImplementation]
    static ICommand m_OpenCommandImplementation
      = new RoutedCommandModel<object>(
        BaseCommands.Open,
        async args => {
          #region Estimate solution path

          string solutionPath = null;
          bool isLauncherCall = false;

          if (args != null) {
            if (args.GetType().IsArray) {
              object[] arg = (object[])args;
              if (arg.Length > 0 && arg[0] != null)
                solutionPath = arg[0].ToString();

              if (arg.Length > 1 && arg[1] != null)
                isLauncherCall = string.Equals(arg[1].ToString(), "launcher", StringComparison.InvariantCultureIgnoreCase);

            } else {
              solutionPath = args.ToString();
            }
          }

          #endregion

          #region Open solution dialog

          // The dialog is shown only when no path was passed in.
          var openSolutionDialog = new Microsoft.Win32.OpenFileDialog {
            Title = GT._("Open solution definition"),
            DefaultExt = "xml",
            Filter = SH.Format(GT._("Caldelio IDE solution file|*.{0}|All Files|*.*"), "ssn")
          };

          // Both branches close the current solution. In the dialog branch this happens only after
          // the user has picked a file.
          if (solutionPath == null) {
            OpenFileDialog dialogOpenResult = await openSolutionDialog.ShowAsync().OnResult();

            await SolutionCommands.CloseSolution.InvokeIfCan().ConfigureAwait().Post();

            solutionPath = dialogOpenResult.FileName;
          }
          else {
            await SolutionCommands.CloseSolution.InvokeIfCan().ConfigureAwait().Post();
          }

          #endregion

          #region Solution cannot be closed by user cancelation?

          // Stops when CloseSolution was cancelled, for example by Cancel in its save prompt, so
          // the open solution stays loaded.
          if (CommandContext.CurrentToken.IsCancellationRequested)
            return;

          #endregion

          #region Try load solution

          // The validator loads the file separately before the real load. On failure its exception
          // message is shown, and the command is cancelled when it has a cancellation source.
          if (!SolutionValidator.Current.TryLoadSolution(solutionPath, out Exception exception)) {
            MessageBox.Show(
              SH.Format(
                GT._("Solution file cannot be loaded.{0} Exception: {1}"),
                System.Environment.NewLine, exception.Message),
              GT._("Failed to Open the Solution"),
              MessageBoxButton.OK);
            if (CommandContext.Current.HasCancel)
              CommandContext.Current.CancelationSource.Cancel();
            return;
          }

          #endregion

          #region Solution update used ?

          // Detected issues are listed in a dialog, and the fixes are applied after the dialog
          // returns. The validator's copy of the document is released either way, before the real
          // load below.
          SolutionValidator.Current.DetectIssues();

          if (SolutionValidator.Current.DetectedIssues.Count() > 0) {
            await new SolutionValidatorIssuesDialog(
                SolutionValidator.Current.DetectedIssues)
              .ShowAsync(GT._("Review Solution Issues")).OnResult();

            SolutionValidator.Current.FixIssues();
          }

          SolutionValidator.Current.ReleaseSolutionDocument();

          #endregion

          #region Open current or new instance

          // Calls from the launcher skip this check. Otherwise IdeVersionValidator decides whether
          // this instance should open the file, and a false result cancels the command and stops
          // here.
          if (!isLauncherCall && !(bool)await IdeVersionValidator.OpenInCurrentOrAnotherInstance(solutionPath).AsActivity()) {
            if (CommandContext.Current.HasCancel)
              CommandContext.Current.CancelationSource.Cancel();

            return;
          }

          #endregion

          #region Start LoadTask

          TaskBundleContext<TaskBundleParameters, object[]> taskBundleContext;

          // Uses CancellationToken.None, so the load does not observe the command's cancellation
          // token. Every file is loaded as a SolutionDocument with the element name "solution".
          taskBundleContext = await LoadTask.InvokeLoadMany(CancellationToken.None, typeof(SolutionDocument),
            solutionFileInfo => "solution",
            DefinitionNamespace, new[] { solutionPath }).AsActivity();

          #endregion

          #region Check Result

          TaskBundle<TaskBundleParameters, object[]> taskBundle = taskBundleContext.TaskBundle;

          // Only a fault-free load that gives exactly one SolutionDocument counts as opened. In
          // that case the recent-files list is updated and the solution flag is set.
          if (taskBundle.Subtasks.All(subtask => !subtask.Task.IsFaulted)
            && taskBundle.Result.Length == 1
            && taskBundle.Result[0] is SolutionDocument) {
            SolutionMenu.PopulateFilesList(solutionPath);
            m_SolutionCreated = true;
          }
          else {
            MessageBox.Show(GT._("File does not seem like a solution definition file, solution opening failed"),
              GT._("Solution open failed"), MessageBoxButton.OK);
          }
        }
        #endregion
        , o => {
          // Enabled when no command is active, or when CloseSolution is not active and the
          // internal activity context is active. In both cases the editor must also be in the
          // Default editing mode.
          return (!CommandExtensions.IsActiveAnyCommand(GlobalContext.CommandManager)
            || (!CommandExtensions.IsActive(SolutionCommands.CloseSolution)
            && InternalActivityContext.IsActive))
            && ModeManagerExtensions.IsCurrent(EditingModes.Default);
        });

    [CommandImplementation]
    static ICommand m_SaveAllCommandImplementation
      = new RoutedCommandModel<object>(
        BaseCommands.Save,
        async x => {
          // Every item in solution_items is saved, including the solution item itself. First()
          // below throws if there is no solution item.
          var solutionItems
            = GlobalContext.LookupManager
              .GlobalLookup["solution_items"].OfType<Item>().ToArray();

          var solution
            = GlobalContext.LookupManager
              .GlobalLookup["solution_items"].OfType<Item>().WhereIsItem("solution").First();

          await SaveTask.InvokeSaveMany(solutionItems).AsActivity();

          // The recent-files list is refreshed from the solution's definition path after saving.
          SolutionMenu.PopulateFilesList(ItemProperties.DefinitionStreamPathProperty.Get(solution));
        },
        o => {
          // Disabled while Close is active or before any solution has been created or opened.
          if (CommandExtensions.IsActive(BaseCommands.Close))
            return false;

          if (!m_SolutionCreated)
            return false;

          return true;
        });

    [CommandImplementation]
    static ICommand m_ArchiveCommandImplementation
      = new RoutedCommandModel<object>(
        SolutionCommands.Archive,
        async x => {
          // Archiving first saves a full copy of the solution into a fresh temporary folder, then
          // zips that folder to the chosen location, and finally records the dialog's archive
          // settings on the solution.
          var archiveDialog = new ArchiveDialog();

          var result = await archiveDialog.ShowAsync(GT._("Archive Solution"));
          ArchiveDialogResult archiveDialogResult = (ArchiveDialogResult)result;

          // Stops when the dialog was closed without a result.
          if (archiveDialog.HasResult == false || archiveDialogResult == null)
            return;

          if (!PathNames.SolutionTempPath.Exists)
            FileAccessLock.CreateDirectory(PathNames.SolutionTempPath);

          // Each archive gets its own folder, named by a new GUID under the solution temp path, so
          // files from earlier archives never end up in the zip.
          var archiveTempDirInfo 
            = PathNames.SolutionTempPath.GetDirInfo(Guid.NewGuid().ToString());
          FileAccessLock.CreateDirectory(archiveTempDirInfo);

          var solutionDocument
            = GlobalContext.LookupManager
                .GlobalLookup["solution_items"].OfType<SolutionDocument>().FirstOrDefault();

          // The saved copy of the solution is named after the solution, with the "ssn" extension.
          var archiveFi 
            = archiveTempDirInfo.GetFileInfo(solutionDocument.GetName() + ".ssn");

          // Passing a ProjectCreationInfo makes SaveAs use this path instead of showing its
          // dialog, and makes it return before closing and reopening the solution.
          ProjectCreationInfo info = new ProjectCreationInfo() { Path = archiveFi.FullName };

          if (!BaseCommands.SaveAs.CanInvoke(info))
            return;

          #region Save Solution as

          await BaseCommands.SaveAs.Invoke(info);

          // A cancelled SaveAs leaves the temporary folder in place and creates no zip.
          if (CommandContext.Current.IsCanceled())
            return;
          #endregion
                
          #region Copy files
          List<ZipDefinitionItem> zipItems = new List<ZipDefinitionItem>();
          string rootPath = archiveTempDirInfo.FullName;

          foreach (var fileInfo in 
            archiveTempDirInfo.EnumerateFiles("*", SearchOption.AllDirectories))
          {
            // The zip path is the file path minus the temp root. For example, root "C:\T\abc" and
            // file "C:\T\abc\P1\p.spr" give "\P1\p.spr", which keeps the folder layout of the
            // saved copy.
            var pathInZip = fileInfo.FullName.Substring(rootPath.Length);

            zipItems.Add(new ZipDefinitionItem()
            {
              PathInZip = pathInZip,
              FullPathFileName = fileInfo.FullName
            });
          }

          FileInfo zipFileInfo = new FileInfo(archiveDialogResult.FullFileLocation);
          // Writes the collected files to the location chosen in the dialog.
          FileAccessLock.ZipFiles(zipFileInfo, zipItems);
          #endregion

          #region Solution settings
          // These settings are set after the zip is written, so the archive just created does not
          // contain them.
          ArchiveSettingsModel.ArchiveSettingsModel.ArchiveLocation.Set(solutionDocument, archiveDialogResult.ArchiveLocation);
          ArchiveSettingsModel.ArchiveSettingsModel.ArchiveMask.Set(solutionDocument, archiveDialogResult.ArchiveMask);
          ArchiveSettingsModel.ArchiveSettingsModel.SequenceDigits.Set(solutionDocument, archiveDialogResult.SequenceDigits);
          ArchiveSettingsModel.ArchiveSettingsModel.SequenceNumber.Set(solutionDocument, archiveDialogResult.SequenceNumber);
          ArchiveSettingsModel.ArchiveSettingsModel.SolutionCustomName.Set(solutionDocument, archiveDialogResult.CustomFileName);
          #endregion
        },
        o => {
          // Despite its name, the local is true when Close is active; archiving is allowed only
          // when it is false and a solution exists.
          var hasArchiveSettings = CommandExtensions.IsActive(BaseCommands.Close);
          return hasArchiveSettings == false && m_SolutionCreated;
        });
    

    /// <summary>
    /// The first part gathers the items to save and the target path; the second part saves them
    /// and, unless called from Archive, reopens the solution from its new location.
    /// </summary>
    [CommandImplementation]
    static ICommand m_SaveAllAsCommandImplementation
      = CommandFactory.CreateCompound(
        BaseCommands.SaveAs,
        new CommandPartColl<object> {
          SaveCommandContract.MainDialogUserInput,
          async x => {
            #region Get all solution items
            var solutionItens
              = GlobalContext.LookupManager
                .GlobalLookup["solution_items"].OfType<Item>().ToArray();

            // Library projects and all their descendants are left out of the save. For example, a
            // solution with executable P1 and library L1 saves the solution and P1's items, but
            // nothing under L1.
            var sourceCodeItems
              = solutionItens
                .Where(item => item.IsItem("project")
                  && item.Get(ProjectProperties.ProjectKind) == ProjectKind.Library)
                .SelectMany(item => item.DescendantsAndSelf())
                .OfType<Item>().ToArray();

            SaveCommandContract.ItemsToSave = solutionItens.Except(sourceCodeItems).ToArray();

            SaveCommandContract.Solution
              = GlobalContext.LookupManager
                .GlobalLookup["solution_items"].OfType<Item>().WhereIsItem("solution").First();

            #endregion

            // A ProjectCreationInfo argument, as passed by Archive, supplies the path directly;
            // otherwise the user picks one, and closing the dialog without a value ends the
            // command.
            ProjectCreationInfo solution;
            if (x is ProjectCreationInfo s)
              solution = s;
            else {
              using (var dialog = new SaveSolutionAsDialog()) {
                var result = await dialog.ShowAsync(GT._("Save Solution As"));
                if (!result.HasValue)
                  return;
                solution = result.Value;
              }
            }

            if (CommandContext.CurrentToken.IsCancellationRequested)
              return;

            // Clears any stream paths left in the contract by earlier runs before the solution's
            // new path is assigned.
            SaveCommandContract.ResetDefinitionStreamPaths();

            SaveCommandContract.SetDefinitionStreamPath(
              SaveCommandContract.Solution,
              solution.Path);
          },
          RC.When(SaveCommandContract.MainDialogUserInput),

          async x => {
            // This part has no RC.When guard; it checks the token itself, so a cancellation in the
            // first part also skips the save.
            if (CommandContext.CurrentToken.IsCancellationRequested)
              return;

            await SaveTask.InvokeSaveMany(SaveCommandContract.ItemsToSave).AsActivity().ConfigureAwait().Post();

            SolutionMenu.PopulateFilesList(
              ItemProperties.DefinitionStreamPathProperty.Get(SaveCommandContract.Solution));

            // A call from Archive ends here, so the original solution stays open and nothing is
            // reopened.
            if (x is ProjectCreationInfo)
              return;

            // The solution is closed and then opened again from the new path. Because a string is
            // passed, Open skips its file dialog.
            await SolutionCommands.CloseSolution.InvokeIfCan(false).ConfigureAwait().Post();

            await BaseCommands.Open.InvokeIfCan(
              SaveCommandContract.GetDefinitionStreamPath(SaveCommandContract.Solution));
          },
        },
        x => m_SolutionCreated);

    /// <summary>
    /// Phases run in order: Prepare_0 asks about saving, Rebuild_1 does nothing, Save_2 saves if
    /// the user asked, and Close_3 waits for post-compile actions and then disposes the solution.
    /// </summary>
    [CommandImplementation]
    static ICommand m_CloseSolutionCommandImplementation
      = CommandFactory.CreateCompound(
    
        SolutionCommands.CloseSolution,
      
        new CommandPartColl<object> {
          CloseSolutionCommandContract.Prepare_0,
          async x => {
            // Switches to the Default editing mode first; the can-execute checks of CloseSolution
            // and Open both require that mode.
            await BaseCommands.SwitchEditingContext.InvokeIfCan(EditingModes.Default).ConfigureAwait().Post();

            // Cancel is offered only when the command has a cancellation source to signal.
            MessageBoxButton dlgButtons = CommandContext.Current.CancelationSource != null
              ? MessageBoxButton.YesNoCancel
              : MessageBoxButton.YesNo;

            bool? dlgResult
              = MessageBox.Show(
                GT._("Save solution before closing?"),
                GT._("Closing solution"),
                dlgButtons);

            // A null result means Cancel. Yes records the project list and requests a save, No
            // leaves both untouched, and Cancel cancels the command so that the later phases and
            // the calling command stop.
            if (dlgResult != null) {
              // save
              if (dlgResult == true) {
                CloseSolutionCommandContract.Projects = PostCompileEventManager.GetActionProjectList();
                CloseSolutionCommandContract.ProjectSave = true;
              }              
            }
            else {
              if (CommandContext.Current.HasCancel)
                CommandContext.Current.CancelationSource.Cancel();
              return;
            }
          },
          RC.When(CloseSolutionCommandContract.Prepare_0),

          CloseSolutionCommandContract.Rebuild_1,
          x => { },
          RC.When(CloseSolutionCommandContract.Rebuild_1),
          
          CloseSolutionCommandContract.Save_2,
          async x => {
            // Without a cancellation source, this phase does nothing.
            if (CommandContext.Current.CancelationSource == null)
              return;
            if (CommandContext.Current.CancelationSource.IsCancellationRequested)
              return;

            if (CloseSolutionCommandContract.ProjectSave)
            await BaseCommands.Save.InvokeIfCan().ConfigureAwait().Post();
          },
          RC.When(CloseSolutionCommandContract.Save_2),
          
          CloseSolutionCommandContract.Close_3,
          async e => {
            if (CommandContext.Current.CancelationSource != null
              && !CommandContext.Current.CancelationSource.IsCancellationRequested) {
              // Waits up to 10000 ms for pending post-compile actions and clears them before the
              // solution is disposed. Like Save_2, this phase is skipped when there is no
              // cancellation source or when it was cancelled.
              await PostCompileEventManager.WaitAndClearActionListAsync(10000);
              
              // closing solutions...
              GlobalContext.LookupManager.GlobalLookup["IDocument"]
                .OfType<SolutionDocument>().First().Dispose();
              
              m_SolutionCreated = false;
            }
          },
        },
        e => {
          // Enabled when no command is active, or when Save is not active and the internal
          // activity context is active; a solution must exist and the Default editing mode must be
          // current.
          if (!CommandExtensions.IsActiveAnyCommand(GlobalContext.CommandManager) || (!CommandExtensions.IsActive(BaseCommands.Save) && InternalActivityContext.IsActive))
            return m_SolutionCreated && ModeManagerExtensions.IsCurrent(EditingModes.Default);

          return false;
        });

    [CommandImplementation]
    static ICommand m_PropertiesCommandImplementation
      = new RoutedCommandModel<object>(
        BaseCommands.Properties,
        x => {
          // Activates the first exported PropertyView, if there is one; the command is always
          // enabled.
          IToolView propertyView = GlobalContext.Container.GetExportedValues<IToolView>()
            .FirstOrDefault(tv => tv is PropertyView);

          if (propertyView != null)
            BaseCommands.ActivateView.InvokeIfCan(propertyView);
        },
        x => true);

    [CommandImplementation]
    static ICommand m_UndoCommandImplementation
      = new RoutedCommandModel<object>(
        BaseCommands.Undo,
        x => {
          // Undo acts on the undo manager of the first document-context-aware item in the UI
          // ActiveDocument lookup.
          GlobalContext.LookupManager.UIContextLookup["ActiveDocument"]
            .OfType<IDocumentContextAware>().ElementAtOrDefault(0).Context.UndoManager.Undo();
        },
        x => {
          bool hasAnyCommand = CommandExtensions.IsActiveAnyCommand(GlobalContext.CommandManager);
          bool activityContextActive = InternalActivityContext.IsActive;

          // Blocked when a command runs outside an activity context, when no solution exists, or
          // when the mode is not Default.
          if ((hasAnyCommand && !activityContextActive)
            || !m_SolutionCreated || !ModeManagerExtensions.IsCurrent(EditingModes.Default))
            return false;

          var docContextAwares
            = GlobalContext.LookupManager.UIContextLookup["ActiveDocument"]
              .OfType<IDocumentContextAware>();

          if (!docContextAwares.Any())
            return false;

          var docContextAware = docContextAwares.First();

          // Comparing with "== true" makes a missing undo manager count as "cannot undo".
          return docContextAware.Context.UndoManager?.CanUndo() == true;
        });

    [CommandImplementation]
    static ICommand m_RedoCommandImplementation
      = new RoutedCommandModel<object>(
        BaseCommands.Redo,
        x => {
          // Redo acts on the same first active document as Undo.
          GlobalContext.LookupManager.UIContextLookup["ActiveDocument"]
            .OfType<IDocumentContextAware>().ElementAtOrDefault(0).Context.UndoManager.Redo();
        },
        x => {
          bool hasAnyCommand = CommandExtensions.IsActiveAnyCommand(GlobalContext.CommandManager);
          bool activityContextActive = InternalActivityContext.IsActive;

          // Uses the same blocking rules as Undo.
          if ((hasAnyCommand && !activityContextActive)
            || !m_SolutionCreated || !ModeManagerExtensions.IsCurrent(EditingModes.Default))
            return false;

          var docContextAwares
            = GlobalContext.LookupManager.UIContextLookup["ActiveDocument"]
              .OfType<IDocumentContextAware>();

          if (docContextAwares.Count() == 0)
            return false;

          var docContextAware = docContextAwares.ElementAtOrDefault(0);

          IDocumentContext documentContext = docContextAware.Context;

          // A document without an undo manager cannot redo.
          if (documentContext.UndoManager == null)
            return false;
          else
            return documentContext.UndoManager.CanRedo();
        });


    [CommandImplementation]
    static ICommand m_ApplicationExitCommandImplementation
      = new RoutedCommandModel<object>(
        BaseCommands.ApplicationExit,
        async x => {
          // The solution is closed first. If its save prompt is cancelled, the cancellation stops
          // the exit below, and settings, layout and window stay as they are.
          await SolutionCommands.CloseSolution.InvokeIfCan().ConfigureAwait().Post();

          if (CommandContext.CurrentToken.IsCancellationRequested)
            return;

          SettingsService.Current.SaveSettings();

          // The layout is saved only when the setting asks for it; the settings themselves are
          // always saved first.
          if (SettingsService.Current.Settings.SaveLayoutOnExit) {
            BaseCommands.SaveLayout.InvokeIfCan();
          }

          Application.Current.MainWindow.Close();
        },
        x => {
          // Exit is allowed when no solution exists, or when the solution can be closed.
          return !m_SolutionCreated || SolutionCommands.CloseSolution.CanInvoke();
        });


    [CommandImplementation]
    static ICommand m_PrintCommandImplementation
          = new RoutedCommandModel<object>(
            BaseCommands.Print,
            x => {
              // The print dialog receives two callbacks: the first builds the list of printable
              // code units, the second keeps the document's block list in step with the items
              // checked for printing.
              new PrintDialog(
                printDialog => {
                  // The active document is compared by reference with each printable view, so the
                  // current document starts preselected.
                  var selected = GlobalContext.LookupManager.GlobalLookup["ActiveDocument"]
                    .FirstOrDefault() as ICodeUnitDocument;

                  return GlobalContext.LookupManager.GlobalLookup["solution_items"]
                    .WhereIsItem("codeunit")
                    .Select(item => {
                      object document = ItemProperties.DocumentProperty.Get(item);

                      // Code units without a printable view give null and are filtered out below;
                      // the rest are sorted by name.
                      if (!(ViewsManager.GetView("printableview", document) is IPrintable printable))
                        return null;

                      // The label combines the code unit's kind and language; for example, kind
                      // "A" and language "B" give ".A.B".
                      string fullName = string.Format(
                        ".{0}.{1}", 
                        CodeUnitProperties.CodeUnitKindProperty.Get(item),
                        CodeUnitProperties.CodeUnitLanguageTypeProperty.Get(item));

                      return new PrintItem(printable, item.GetName(), fullName, selected != null && (object)printable == selected);
                    })
                    .Where(printItem => printItem != null)
                    .OrderBy(printItem => printItem.Name)
                    .ToList();
                },
                (blocks, printItems, size) => {
                  // Collects one print block for each checked printable item, at the given page
                  // size.
                  var selectedBlocks = printItems.Where(printItem => printItem.Item is IPrintable && printItem.Print)
                    .Select(printItem => (printItem.Item as IPrintable).GetPrintBlock(size)).ToArray();

                  // Blocks whose items are no longer selected are removed first; the ToArray copy
                  // allows removal while iterating.
                  foreach (var block in blocks.Where(block => !selectedBlocks.Contains(block)).ToArray())
                    blocks.Remove(block);

                  // Missing blocks are then placed at their index in the selection. For example,
                  // blocks [B] with selection [A, B]: at i = 0, A is missing and the count of 1
                  // exceeds 0, so A goes before B, giving [A, B]; at i = 1, B is already present.
                  for (int i = 0; i < selectedBlocks.Count(); i++) {
                    if (!blocks.Contains(selectedBlocks.ElementAt(i))) {
                      if (blocks.Count() <= i)
                        blocks.Add(selectedBlocks.ElementAt(i));
                      else
                        blocks.InsertBefore(blocks.ElementAt(i), selectedBlocks.ElementAt(i));
                    }
                  }
                }).Show(GT._("Print"));
            },
            SolutionRules.GlobalSolutionCommandCanExecutePredicate);


    #endregion
  }
}
