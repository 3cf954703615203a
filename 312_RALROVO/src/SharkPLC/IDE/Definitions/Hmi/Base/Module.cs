/*
 * Registers the HMI part of the IDE through MEF exports and view registrations. Static fields
 * publish a solution validator task, two solution-folder view keys, and the hmi_project project
 * type paired with "hmiproj". They also publish group and user-rights sub-editors for both the
 * controller and terminal editors, and two private fields export a light and a dark theme.
 * Initialize fills the XML serializer's identification table, then binds each key, item type or
 * document type to the view class built for it.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Terminal.Base;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.SolutionExplorer;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor;
using RALROVO.SharkPLC.IDE.Views.TerminalEditor;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base 
{
    [Export]
    public class Module : IModule
    {
        #region HmiEditorRefactorFix

        [SolutionValidatorExport("HmiEditorRefactorFix")]
        public static SolutionValidatorTask HmiEditorRefactorFixTask = HmiEditorRefactorFix.Create();

        #endregion

        #region Solution Folder Views

        /// <summary>
        /// Initialize registers the folder views under these same field values, so the exported key
        /// and its registered view always share one string.
        /// </summary>
        [Export("ProjectFolderViewKey")]
        public static string SolutionFolderViewKey_HmiProjects = "HmiProjects";

        [Export("ProjectFolderViewKey")]
        public static string SolutionFolderViewKey_HmiLibraries = "HmiLibraries";

        #endregion

        #region Projects

        /// <summary>
        /// Pairs the "hmi_project" item type, which is also used by the Definition attributes and
        /// the view registrations, with "hmiproj".
        /// </summary>
        [Export("ProjectTypeDescription")]
        public static ProjectTypeDescription ProjectTypeDescription_HmiProject = new ProjectTypeDescription("hmi_project", "hmiproj");

        #endregion

        #region Sub-Editors

        /// <summary>
        /// Evaluated once, during static initialization: this takes the first item that
        /// WhereIsItem("deploy") finds in the global "solution_items" lookup, or null if there is
        /// none at that moment. The controller and terminal editors each get their own GroupsEditor
        /// built from the same lookup.
        /// </summary>
        [Export("ControllerEditor_SubEditorImportKey")]
        public static IControllerSubEditor                  ControllerEditor_GroupsEditor = new GroupsEditor(GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("deploy").FirstOrDefault());

        [Export("TerminalEditor_SubEditorImportKey")]
        public static ITerminalSubEditor                   TerminalEditor_GroupsEditor = new GroupsEditor(GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("deploy").FirstOrDefault());

        /// <summary>
        /// Both user-rights exports come from CreatePlaceholder, with a separate call for each
        /// editor.
        /// </summary>
        [Export("ControllerEditor_SubEditorImportKey")]
        public static IControllerSubEditor                  ControllerEditor_UserRightsEditor = UserRightsEditor.CreatePlaceholder();

        [Export("TerminalEditor_SubEditorImportKey")]
        public static ITerminalSubEditor                   TerminalEditor_UserRightsEditor = UserRightsEditor.CreatePlaceholder();

        #endregion

        /// <summary>
        /// The serializer's identification table is populated before any view is registered.
        /// </summary>
        public void Initialize()
        {
            // init some registries
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // Solution Folder Views
            ViewsManager.RegisterView<SolutionDocument, HmiProjectsView>(SolutionFolderViewKey_HmiProjects, (solutionDocument) => new HmiProjectsView(solutionDocument as Item));
            // The solution document is passed on through an as-cast, so a document that is not an
            // Item reaches the view constructor as null.
            ViewsManager.RegisterView<SolutionDocument, HmiLibrariesView>(SolutionFolderViewKey_HmiLibraries, (solutionDocument) => new HmiLibrariesView(solutionDocument as Item));

            // Solution Explorer Item Views (Projects)
            ViewsManager.RegisterView<Item, SolutionHmiProjectView>("default", "hmi_project");

            // Editors (Item Editors)
            ViewsManager.RegisterView<Item, GroupsEditor>("editor", "deploy");

            // Solution Explorer Item Views (Library Elements)
            ViewsManager.RegisterView<Item, HmiUserDatasetItemView>("default", "hmi_resources_user_dataset");

            // Editors (Library Elements)
            ViewsManager.RegisterView<HmiUserDataset, HmiUserDatasetEditorView>("editor");
        }

        /// <summary>
        /// Export on a private instance field is still picked up by MEF. Each theme gets a relative
        /// URI to its XAML file, a display name, and null as the third argument.
        /// </summary>
        [Export] private Theme lightTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative), "Light", null);
        [Export] private Theme darkTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative), "Dark", null);
    }
}
