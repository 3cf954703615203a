/*
 * Declares the IDE's build and deploy menu entries as static MenuPartDefinition fields, each
 * tagged with a Menu attribute that places it in the context menu, the main menu or the ribbon.
 * Folder definitions create a named path, and item definitions attach commands from BuildCommands
 * or ActivePlatformMenuCommands under those paths. Two entries are built from factory lambdas that
 * read the current IContext entry of the UI context lookup to find the project a compile command
 * should act on. The path tables at the end, MenuPathsDeployPlatforms and BuildMenuPaths, hold the
 * shared parent paths, so folders and their items agree on where they sit.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Base;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Views;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    static class BuildDeployMenu
    {
        #region Build, Deploy Plus Menu
        /// <summary>
        /// The parts come from a lambda, so the IContext lookup is read each time the lambda is
        /// invoked rather than once when the field is initialised. The parameter is the first
        /// project item in that context, or null if there is none. The outer AnyProject predicate
        /// gates the whole group.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        public static readonly MenuPartDefinition def9 = MenuPart.Define(() => new[]
        {
            MenuPart.Define(
                path: MenuPath.Create(BaseMenuPaths.CM_Specific, "CompileProject"),
                parameter: ((IEnumerable<object>)((LookupBase)GlobalContext.LookupManager.UIContextLookup)["IContext"]).WhereIsItem("project").ElementAtOrDefault(0),
                command: BuildCommands.CompileProject,
                name: GT._("Compile Project"),
                visibilityPredicates: MenuPredicateExtensions.True)
        }, MenuPredicates.AnyProject);
        #endregion

        #region Plc, And Terminal Operations Context Menu Items
        /// <summary>
        /// Shown only when a solution is present. It sets no parameter, unlike the project compile
        /// entries.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_ContextMenu_DeploySolutionMenuItem
            = MenuPart.Define(
                path: MenuPath.Create(SolutionMenuPaths.CM_BuildDeploy, "DeploySolution"),
                command: BuildCommands.DeploySolution,
                name: GT._("Deploy Solution"),
                visibilityPredicates: MenuPredicates.AnySolution);

        /// <summary>
        /// Creates the Deploy folder in the controller-operation context menu. The Deploy to
        /// Controller item below is placed under this folder.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_Specific_PlcOperation_HwTools_MenuFolder
            = MenuPart.Define(
                path: BuildMenuPaths.CM_Specific_PlcOperation_Deploy,
                GT._("Deploy"),
                "",
                null,
                false,
                false);

        /// <summary>
        /// The menu passes a null parameter. The item is visible only when a controller is in the
        /// context.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_DeploySolutionPlcOperMenuItem
            = MenuPart.Define(
                path: MenuPath.Create(BuildMenuPaths.CM_Specific_PlcOperation_Deploy, "0100 DeployToPLC"),
                parameter: null,
                command: BuildCommands.DeployController,
                name: GT._("Deploy to Controller"),
                hint: GT._("Deploy to selected controller."),
                iconName: "deploy",
                visibilityPredicates: MenuPredicates.AnyController);

        /// <summary>
        /// Terminal counterpart of the controller Deploy folder; it holds the build-terminal and
        /// deploy-terminal items.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_Specific_TerminalOperation_Deploy_MenuFolder
            = MenuPart.Define(
                path: BuildMenuPaths.CM_Specific_TerminalOperation_Deploy,
                GT._("Deploy"),
                "",
                null,
                false,
                false);

        /// <summary>
        /// Both terminal items use the AnyTerminal predicate, so they show and hide together. Their
        /// path segments differ ('0100 Build' and '0100 Deploy'), which keeps them as separate
        /// entries in the same folder.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_BuildTerminalOperMenuItem
            = MenuPart.Define(
                path: MenuPath.Create(BuildMenuPaths.CM_Specific_TerminalOperation_Deploy, "0100 Build"),
                parameter: null,
                command: BuildCommands.BuildTerminal,
                name: GT._("Build terminal"),
                hint: GT._("Build selected terminal."),
                iconName: "build",
                visibilityPredicates: MenuPredicates.AnyTerminal);

        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_DeployTerminalOperMenuItem
            = MenuPart.Define(
                path: MenuPath.Create(BuildMenuPaths.CM_Specific_TerminalOperation_Deploy, "0100 Deploy"),
                parameter: null,
                command: BuildCommands.DeployTerminal,
                name: GT._("Deploy to terminal"),
                hint: GT._("Deploy to selected terminal."),
                iconName: "deploy",
                visibilityPredicates: MenuPredicates.AnyTerminal);
        #endregion

        #region Compile Solution, Deploy Controller notifications context menu items
        /// <summary>
        /// Unlike the neighbouring entries, this has no visibility predicate, so the solution,
        /// controller and terminal checks used elsewhere in this file do not restrict it.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_ContextMenu_CompileSolutionMenuItem
            = MenuPart.Define(
                path: MenuPath.Create(SolutionMenuPaths.CM_BuildDeploy, "CompileSolution"),
                parameter: null,
                command: BuildCommands.CompileSolution,
                name: GT._("Build Solution"),
                hint: GT._("Save and Build the entire Solution."),
                iconName: "build");

        /// <summary>
        /// Reuses the DeployController command from the controller context menu, but places it in
        /// the solution build/deploy context menu.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_DeployControllerMenuItem
            = MenuPart.Define(
                path: MenuPath.Create(SolutionMenuPaths.CM_BuildDeploy, "0100 Deploy"),
                command: BuildCommands.DeployController,
                name: GT._("Deploy to ControllerZZZ"),
                visibilityPredicates: MenuPredicates.AnyController);
        #endregion

        #region Deploy Main menu items

        /// <summary>
        /// Top-level Build folder of the main menu. SolutionCompile, ProjectCompile and Deploy in
        /// BuildMenuPaths are all created under BaseMenuPaths.Build and so nest inside it.
        /// </summary>
        [Menu(MenuType = MenuType.MainMenu)]
        static readonly MenuPartDefinition m_Main_Build_MenuFolder
            = MenuPart.Define(
                BaseMenuPaths.Build,
                GT._("_Build"),
                "",
                null,
                false,
                false);

        #region Compile Project menu items

        [Menu(MenuType = MenuType.MainMenu)]
        static readonly MenuPartDefinition m_Main_ProjectCompile_MenuFolder
            = MenuPart.Define(
                BuildMenuPaths.ProjectCompile,
                GT._("Compile Project"),
                "",
                null,
                false,
                false);

        /// <summary>
        /// Resolves the target project in two steps. First it takes any project item in the
        /// IContext entry. If there is none, it maps the first codeunit in the context to the first
        /// of its parents that is a project. For example, with only a codeunit inside project P
        /// selected, project becomes P and the path segment reads 'Compile Project P'. The group
        /// shows when either a project or a codeunit is in context, matching the two lookup
        /// branches.
        /// </summary>
        [Menu(MenuType = MenuType.MainMenu)]
        public static readonly MenuPartDefinition def2 = MenuPart.Define(() =>
            {
                var project = ((IEnumerable<object>)((LookupBase)GlobalContext.LookupManager.UIContextLookup)["IContext"]).WhereIsItem("project").ElementAtOrDefault(0) ??
                              ((IEnumerable<object>)((LookupBase)GlobalContext.LookupManager.UIContextLookup)["IContext"]).WhereIsItem("codeunit").Select(x => ((Item)x).Parents().First(y => y.IsItem("project"))).ElementAtOrDefault(0);
                var name = ItemProperties.NameProperty.Get(project);
                return new[]
                {
                    MenuPart.Define(
                        path: MenuPath.Create(BuildMenuPaths.ProjectCompile, SH.Format(GT._("Compile Project {0}"), name)),
                        parameter: project,
                        command: BuildCommands.CompileProject,
                        name: GT._("Compile Project"),
                        visibilityPredicates: MenuPredicateExtensions.True)
                };
            }, MenuPredicates.AnyProject | MenuPredicates.AnyCodeUnit);

        #endregion

        #region Compile Solution menu items

        [Menu(MenuType = MenuType.MainMenu)]
        static readonly MenuPartDefinition m_Main_SolutionCompile_MenuFolder
            = MenuPart.Define(
                BuildMenuPaths.SolutionCompile,
                GT._("Compile Solution"),
                "",
                null,
                false,
                false);

        /// <summary>
        /// Uses the same command, hint and icon as the ribbon and context-menu Build Solution
        /// entries, placed under the main-menu SolutionCompile folder.
        /// </summary>
        [Menu(MenuType = MenuType.MainMenu)]
        static readonly MenuPartDefinition m_Main_CompileSolutionMenuItem
            = MenuPart.Define(
                path: MenuPath.Create(BuildMenuPaths.SolutionCompile, "CompileSolution"),
                parameter: null,
                command: BuildCommands.CompileSolution,
                name: GT._("_Build Solution"),
                hint: GT._("Save and Build the entire Solution."),
                iconName: "build");
        #endregion

        #region Deploy menu items

        [Menu(MenuType = MenuType.MainMenu)]
        static readonly MenuPartDefinition m_Main_Deploy_MenuFolder
            = MenuPart.Define(
                BuildMenuPaths.Deploy,
                GT._("Deploy"),
                "",
                null,
                false,
                false);

        /// <summary>
        /// Main-menu entry for DeploySolution. The same command is also reachable from the solution
        /// context menu and the ribbon.
        /// </summary>
        [Menu(MenuType = MenuType.MainMenu)]
        static readonly MenuPartDefinition m_Main_DeploySolutionMenuItem
            = MenuPart.Define(
                path: MenuPath.Create(BuildMenuPaths.Deploy, "DeploySolution"),
                parameter: null,
                command: BuildCommands.DeploySolution,
                name: GT._("_Deploy Solution"),
                hint: GT._("Save, Build and Deploy Solution."),
                iconName: "deploy");
        #endregion

        #endregion

        #region Deploy Ribbon menu items

        #region Build menu items

        /// <summary>
        /// Ribbon group at BaseMenuPaths.RM_Build that holds the Build Solution and Deploy Solution
        /// buttons defined next.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_Build_MenuGroup
            = MenuPart.Define(
                BaseMenuPaths.RM_Build,
                GT._("Build"),
                string.Empty,
                null,
                false,
                false);

        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_Build_BuildSolution_MenuItem
            = MenuPart.Define(
                path: MenuPath.Create(BaseMenuPaths.RM_Build, "10 Build Solution"),
                parameter: null,
                command: BuildCommands.CompileSolution,
                name: GT._("Build Solution"),
                hint: GT._("Save and Build the entire Solution."),
                iconName: "build");

        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_Build_DeploySolution_MenuItem
            = MenuPart.Define(
                path: MenuPath.Create(BaseMenuPaths.RM_Build, "20 Deploy Solution"),
                parameter: null,
                command: BuildCommands.DeploySolution,
                name: GT._("Deploy Solution"),
                hint: GT._("Save, Build and Deploy Solution."),
                iconName: "deploy");
        #endregion

        #region Deploy Platforms menu items

        /// <summary>
        /// Predicate for the Deploy Platforms ribbon group: true only for an object that implements
        /// IDeployPlatformSensitiveEditor.
        /// </summary>
        static bool IsDeployPlatformSensitiveEditor(object arg)
        {
            return arg is IDeployPlatformSensitiveEditor;
        }

        /// <summary>
        /// The group is visible only when the context list is non-empty and at least one context
        /// passes IsDeployPlatformSensitiveEditor; the &amp; requires both conditions.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_HwTools_DeployPlatforms_MenuGroup
            = MenuPart.Define(
                MenuPathsDeployPlatforms.RM_DeployPlatforms,
                GT._("Deploy Platforms"),
                string.Empty,
                null,
                false,
                false,
                PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.Any(IsDeployPlatformSensitiveEditor));

        /// <summary>
        /// Supplies a view, ActivePlatformMenuView, instead of a command. Its own predicate
        /// requires only a non-empty context.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_ActivePlatformScope_MenuItem
            =  MenuPart.Define(
                path: MenuPathsDeployPlatforms.RM_ActivePlatformMenu,
                name: GT._("Active Platform"),
                hint: GT._("Active Platform for validation and prototyping"),
                view: new ActivePlatformMenuView(),
                visibilityPredicates: PredicateSources.Contexts.NotEmpty());

        /// <summary>
        /// Runs ActivePlatformMenuCommands.ValidateDataModel with a null parameter, under the
        /// Deploy Platforms group path.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        static readonly MenuPartDefinition m_Ribbon_ValidateDataModel_MenuItem =
            MenuPart.Define(
                path: MenuPathsDeployPlatforms.RM_ValidateDataModel,
                parameter: null,
                command: ActivePlatformMenuCommands.ValidateDataModel,
                name: GT._("Validate DataModel"),
                hint: GT._("Validates DataModel"),
                iconName: "validateDataModel",
                visibilityPredicates: PredicateSources.Contexts.NotEmpty());
        #endregion

        #endregion
    }

    /// <summary>
    /// Ribbon paths for the Deploy Platforms group. Both items are built from RM_DeployPlatforms,
    /// so changing the group path moves them too.
    /// </summary>
    public static class MenuPathsDeployPlatforms
    {
        public static readonly MenuPath RM_DeployPlatforms = MenuPath.Create("45 Build_DeployPlatforms");
        public static readonly MenuPath RM_ActivePlatformMenu = MenuPath.Create(RM_DeployPlatforms, "01 ActivePlatformMenu");
        public static readonly MenuPath RM_ValidateDataModel = MenuPath.Create(RM_DeployPlatforms, "02 ValidateDataModel");
    }

    /// <summary>
    /// The first three paths sit under the main-menu Build folder. The last two create the Deploy
    /// folders inside the controller-operation and terminal-operation context menus, the latter
    /// under BaseMenuPaths.CM_Specific_TermnalOperation.
    /// </summary>
    public static class BuildMenuPaths
    {
        public static readonly MenuPath SolutionCompile = MenuPath.Create(BaseMenuPaths.Build, "0 Solution");
        public static readonly MenuPath ProjectCompile = MenuPath.Create(BaseMenuPaths.Build, "1 Project");
        public static readonly MenuPath Deploy = MenuPath.Create(BaseMenuPaths.Build, "Deploy");

        public static readonly MenuPath CM_Specific_PlcOperation_Deploy = MenuPath.Create(BaseMenuPaths.CM_Specific_PlcOperation, "0100 Deploy");
        public static readonly MenuPath CM_Specific_TerminalOperation_Deploy = MenuPath.Create(BaseMenuPaths.CM_Specific_TermnalOperation, "0100 Deploy");
    }
}
