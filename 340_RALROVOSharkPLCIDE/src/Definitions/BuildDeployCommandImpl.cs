/*
 * Registers the IDE's build and deploy commands and holds the shared pipeline they hand off to.
 * Most command bodies follow one shape: switch the editing mode to BuildDeploy on the UI context,
 * save, let the user choose targets in a DeployDialog, persist that choice on each item, then call
 * StartDeployTask. A finally block puts the mode back to Default. Every can-execute check requires
 * Default mode and no keyed RoutedCommand activity, so while one command runs in BuildDeploy mode
 * the others are disabled. StartDeployTask builds all code projects, deploys controllers and then
 * terminals, and can queue uploads; it goes no further than the first stage that does not succeed.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using Commands;
    using ApplicationModel;
    using ApplicationModel.Definitions.Commands;
    using ApplicationModel.Definitions.CompositionAttributes;
    using ApplicationModel.Infrastructure;
    using ApplicationModel.Infrastructure.Document;
    using Compiler;
    using Core.Extensions;
    using Core.Gettext;
    using Core.Persistence.SerializationHelpers;
    using Core.Utility;
    using BuildAndDeploy;
    using SolutionModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Tasks;
    using Views.Dialog;

    /// <summary>
    ///   Implementation of build and deploy commands
    /// </summary>
    public static class BuildDeployCommandImpl
    {
        private static TaskManager m_TaskMan = GlobalContext.Container.GetExportedValue<TaskManager>();

        /// <summary>
        /// Compiles one project as a single bundle, with no save step and no dialog. A null
        /// parameter falls back to the first Project item in the "IContext" UI lookup. If there is
        /// still no project, nothing happens and the editing mode is never changed.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_CompileProjectCommandImplementation = new RoutedCommandModel<Item>(
                    BuildCommands.CompileProject,
                    async x =>
                        {
                            // Lets the command run from a menu or shortcut that passes no item,
                            // using whatever project the current UI context exposes.
                            x = x ?? GlobalContext.LookupManager.UIContextLookup["IContext"].WhereIsItem(CmxNames.Item.Project)
                                .OfType<Item>().ElementAtOrDefault(0);

                            if (x == null) return;

                            try
                            {
                                // Runs before the await, so the can-execute checks of all these
                                // commands see a non-Default mode for the whole build.
                                GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.BuildDeploy), null);
                                await BuildTask.SingleBundle.InvokeAsync(new BuildTaskParameters(CommandContext.CurrentToken), x);
                            }
                            finally
                            {
                                // Runs even when the build throws or is cancelled. Without it the
                                // mode would stay BuildDeploy and every build or deploy command
                                // would remain disabled.
                                GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.Default), null);
                            }
                        },
                        x =>
                        {
                            // Repeats the body's fallback, so the command is enabled whenever the
                            // context holds a project, even when no parameter is passed.
                            x = x ?? GlobalContext.LookupManager.UIContextLookup["IContext"].WhereIsItem(CmxNames.Item.Project)
                                .OfType<Item>().ElementAtOrDefault(0);

                            return (x != null) && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && EditingModes.Default.IsCurrent();
                        });

        /// <summary>
        /// Rebuilds one project from a tuple of the project and its CompilationParameters, passing
        /// the Rebuild flag. There is no fallback lookup: a null tuple disables the command, and
        /// the body returns at once if it is called anyway.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_RecompileProjectParamCommandImplementation = new RoutedCommandModel<Tuple<Item, CompilationParameters>>(
                    BuildCommands.RecompileProject,
                    async x =>
                    {
                        if (x == null) return;

                        try
                        {
                            GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.BuildDeploy), null);
                            await BuildTask.SingleBundle.InvokeAsync(new BuildTaskParameters(CommandContext.CurrentToken, x.Item2, BuildTaskFlags.Rebuild), x.Item1);
                        }
                        finally
                        {
                            GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.Default), null);
                        }
                    },
                    x => (x != null) && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && EditingModes.Default.IsCurrent());

        /// <summary>
        /// Builds for controllers and terminals the user picks, without uploading (StartDeployTask
        /// gets false). It is enabled when the solution holds at least one Controller or Project
        /// item. After a confirmed build it also runs a full garbage collection with one
        /// large-object-heap compaction.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_CompileSolutionCommandImplementation = new RoutedCommandModel<object>(
                    BuildCommands.CompileSolution,
                    async x =>
                        {
                            try
                            {
                                GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.BuildDeploy), null);
                                // Saves pending changes, when the Save command can run, before the
                                // solution items are read and the build starts.
                                await BaseCommands.Save.InvokeIfCan().ConfigureAwait().Post();

                                List<Item> all = GlobalContext.LookupManager.GlobalLookup[CmxNames.Items.SolutionItems]
                                    .WhereIsAnyItemOf(CmxNames.Item.Controller, CmxNames.Item.Terminal).OfType<Item>().ToList();
                                var result =
                                    await (new DeployDialog(all, false)
                                        .ShowAsync($"{GT._("Selected devices to build")}"));

                                // An empty result means the dialog was dismissed, so no selection
                                // is persisted and no build runs.
                                if (result.HasValue)
                                {
                                    PersistDeployDialogSelection(all, result);
                                    await BuildDeployCommandImpl.StartDeployTask(result.Value, false);

                                    // CompactOnce applies to the next blocking full collection,
                                    // which GC.Collect triggers straight away. The setting then
                                    // reverts to its default. KeyManager.TryPurgeCollected is
                                    // called after the collection.
                                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                                    GC.Collect();
                                    KeyManager.TryPurgeCollected(null);
                                }
                            }
                            finally
                            {
                                GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.Default), null);
                            }
                        },
                        x => (GlobalContext.LookupManager.GlobalLookup[CmxNames.Items.SolutionItems]
                                    .Where(i => i.IsItem(CmxNames.Item.Controller) || i.IsItem(CmxNames.Item.Project)).FirstOrDefault()
                                != null) && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && (EditingModes.Default.IsCurrent()));

        /// <summary>
        /// Attached to Controller item definitions. It offers the dialog only the invoked
        /// controller, passing the option names "program" and "lcd", and then deploys with upload.
        /// </summary>
        [ItemDefinition, Definition(CmxNames.Item.Controller)]
        private static IDefinitionChunk m_DeployControllerCommandImplementation = ItemCommandDefinition.Create<Item, object>(
                        BuildCommands.DeployController,
                        async (x, par) =>
                            {
                                try
                                {
                                    GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.BuildDeploy), null);
                                    await BaseCommands.Save.InvokeIfCan().ConfigureAwait().Post();

                                    var items = new List<Item> { x };
                                    var result =
                                        await (new DeployDialog(items, true, true, null, new[] { "program", "lcd" }).ShowAsync($"{GT._("Selected devices to deploy")}"));
                                    if (result.HasValue)
                                    {
                                        PersistDeployDialogSelection(items, result);
                                        await BuildDeployCommandImpl.StartDeployTask(result.Value, true);
                                    }
                                }
                                finally
                                {
                                    GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.Default), null);
                                }
                            },
                            (x, par) => x.IsItem(CmxNames.Item.Controller) && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && EditingModes.Default.IsCurrent()
                        );

        /// <summary>
        /// Same flow as CompileSolution but deploys with upload. It is enabled when at least one
        /// Controller or Terminal exists, and it skips the garbage collection step.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_DeploySolutionCommandImplementation = new RoutedCommandModel<object>(
                    BuildCommands.DeploySolution,
                    async x =>
                    {
                        try
                        {
                            GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.BuildDeploy), null);
                            await BaseCommands.Save.InvokeIfCan().ConfigureAwait().Post();

                            var all = GlobalContext.LookupManager.GlobalLookup[CmxNames.Items.SolutionItems]
                                .WhereIsAnyItemOf(CmxNames.Item.Controller, CmxNames.Item.Terminal).OfType<Item>().ToList();
                            var result =
                                await (new DeployDialog(all, true).ShowAsync($"{GT._("Selected devices to deploy")}"));
                            if (result.HasValue)
                            {
                                PersistDeployDialogSelection(all, result);
                                await BuildDeployCommandImpl.StartDeployTask(result.Value, true);
                            }
                        }
                        finally
                        {
                            GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.Default), null);
                        }
                    },
                    x => (GlobalContext.LookupManager.GlobalLookup[CmxNames.Items.SolutionItems]
                                .WhereIsAnyItemOf(CmxNames.Item.Controller, CmxNames.Item.Terminal)
                                .FirstOrDefault()
                                != null) && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && (EditingModes.Default.IsCurrent()));

        /// <summary>
        /// Attached to Terminal items. It builds only the invoked terminal, passing "*" as the
        /// option list, and does not upload.
        /// </summary>
        [ItemDefinition, Definition(CmxNames.Item.Terminal)]
        private static IDefinitionChunk m_BuildTerminalCommandImplementation = ItemCommandDefinition.Create<Item, object>(
                BuildCommands.BuildTerminal,
                async (x, par) =>
                {
                    try
                    {
                        GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.BuildDeploy), null);
                        await BaseCommands.Save.InvokeIfCan().ConfigureAwait().Post();

                        var items = new List<Item> { x };
                        var result =
                             await (new DeployDialog(items, false, true, null, new[] { "*" }).ShowAsync($"{GT._("Selected devices to build")}"));
                        if (result.HasValue)
                        {
                            PersistDeployDialogSelection(items, result);
                            await BuildDeployCommandImpl.StartDeployTask(result.Value, false);
                        }
                    }
                    finally
                    {
                        GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.Default), null);
                    }
                },
                        (x, par) => x.IsItem(CmxNames.Item.Terminal) && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && EditingModes.Default.IsCurrent()
            );

        /// <summary>
        /// Terminal counterpart of DeployController: it uses the single invoked terminal, passes
        /// "*" as the option list and deploys with upload.
        /// </summary>
        [ItemDefinition, Definition(CmxNames.Item.Terminal)]
        private static IDefinitionChunk m_DeployTerminalCommandImplementation = ItemCommandDefinition.Create<Item, object>(
                BuildCommands.DeployTerminal,
                async (x, par) =>
                {
                    try
                    {
                        GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.BuildDeploy), null);
                        await BaseCommands.Save.InvokeIfCan().ConfigureAwait().Post();

                        var items = new List<Item> { x };
                        var result =
                            await (new DeployDialog(items, true, true, null, new[] { "*" }).ShowAsync($"{GT._("Selected devices to deploy")}"));
                        if (result.HasValue)
                        {
                            PersistDeployDialogSelection(items, result);
                            await BuildDeployCommandImpl.StartDeployTask(result.Value, true);
                        }
                    }
                    finally
                    {
                        GlobalContext.UIContext.SendInContext(state => GlobalContext.ModeManager.SetEditingMode(EditingModes.Default), null);
                    }
                },
                        (x, par) => x.IsItem(CmxNames.Item.Terminal) && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && EditingModes.Default.IsCurrent()
            );

        /// <summary>
        /// Callers invoke this only after checking HasValue, because it reads
        /// deployDialogResult.Value directly. Example: with the list [C1, T1] and a result that
        /// contains only C1, C1 persists its own selection and T1 gets a Deploy property of
        /// {"deploy": false}. The second loop then persists C1 again.
        /// </summary>
        private static void PersistDeployDialogSelection(List<Item> controllersAndTerminals, Option<DeployResult> deployDialogResult)
        {
            foreach (var item in controllersAndTerminals)
            {
                var resultItm = deployDialogResult.Value.GetDeployResultItem(item);
                if (resultItm != null)
                {
                    resultItm.PersistSelection();
                }
                else
                {
                    // An item with no entry in the result is stored as explicitly not selected, so
                    // a later dialog does not reuse an older selection for it.
                    SolutionModel.DeployProperties.Deploy.Set(item, new PersistentHashtable<string, bool> { { "deploy", false } });
                }
            }

            // Also persists result entries whose item is not in the list that was passed in.
            foreach (var item in deployDialogResult.Value.Items)
            {
                item.PersistSelection();
            }
        }

        /// <summary>
        /// Returns true only when the item's hardware capabilities are loaded and list at least one
        /// deploy-platform id. StartDeployTask uses it to drop controllers that have nowhere to
        /// deploy to.
        /// </summary>
        public static bool HasAssignedDeployPlatforms(ApplicationModel.Infrastructure.Document.Item controllerOrTerminal)
        {
            if (controllerOrTerminal != null)
            {
                var caps = ControllerProperties.HwCapabilities.Get(controllerOrTerminal);
                // Passing an empty list as the default turns a missing key into false instead of a
                // failed lookup.
                if (caps != null && caps.Loaded)
                    return caps
                        .TryGetValue("capabilities.deployplatforms.deployplatform.id", new List<string>())
                        .Any();

                TerminalProperties.HwCapabilities.Get(controllerOrTerminal);
                if (caps != null && caps.Loaded)
                    return caps
                        .TryGetValue("capabilities.deployplatforms.deployplatform.id", new List<string>())
                        .Any();
            }

            // Reached for a null item, or when the capabilities are null or not yet loaded.
            return false;
        }

        /// <summary>
        /// Runs the whole pipeline: build, deploy controllers, deploy terminals, then upload when
        /// startUpload is true. Each stage is awaited, and a stage that does not succeed stops the
        /// ones after it. Build-only commands pass false, so no upload parameters are created.
        /// </summary>
        public static async Task StartDeployTask(DeployResult result, bool startUpload)
        {
            // Builds every item in the "codeproj" lookup, whichever devices were selected in the
            // dialog.
            var codeProjects = GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>().ToArray();
            var buildResult = await BuildTask.ManyBundle.InvokeAsync(new BuildTaskParameters(CommandContext.CurrentToken), codeProjects);
            // Any outcome other than Succeeded, including cancellation, returns before anything is
            // deployed.
            if (buildResult.TaskBundle.OperationResult != TaskOperationResult.Succeeded)
                return;

            // Only controllers pass this filter; terminals are handled later. Example: a
            // controller with deploy platforms, "program" unselected and no other platform
            // selected is skipped.
            var deployParams = result.Items
                        .Where(itm => HasAssignedDeployPlatforms(itm.ControllerOrTerminal) && itm.ControllerOrTerminal.IsItem(CmxNames.Item.Controller) &&
                                    (itm.TryGetValue("program", false) || itm.IsSelectedNonProgramPlatform)) //only if there are selected programs or other platforms in controller
                        .Select(itm => new DeployTaskParameters(itm, result.OnlineChanges, true, CommandContext.CurrentToken))
                        .ToArray();

            // All controller deployments go into one bundle call, which may receive an empty array
            // when no controller passes the filter.
            var deployControllersParameters = new DeployControllersParameters(deployParams, CommandContext.CurrentToken);

            var dcResult = await DeployTask.DeployControllersBundle.InvokeAsync(deployControllersParameters);
            var controllerUploadParams = new List<UploadTaskParameters>();
            if (startUpload)
            {
                // Upload parameters reuse each deploy parameter's platforms and Image after the
                // deploy bundle has been awaited. They also carry the dialog's OnlineChanges
                // choice.
                for (int i = 0; i < deployControllersParameters.DeployParams.Length; i++)
                {
                    var uploadParam = new ControllerUploadTaskParameters(deployControllersParameters.DeployParams[i].DeployPlatforms, deployControllersParameters.DeployParams[i].Image, CommandContext.CurrentToken);
                    uploadParam.OnlineChanges = result.OnlineChanges;
                    controllerUploadParams.Add(uploadParam);
                }
            }

            // A failed or cancelled controller deployment skips terminal deployment and every
            // upload, including the controller uploads prepared above.
            if (dcResult.TaskBundle.OperationResult == TaskOperationResult.Succeeded)
            {
                // Only terminals whose selection is not empty are deployed.
                var terminalItems = result.Items.Where((itm) => itm.ControllerOrTerminal.IsItem(CmxNames.Item.Terminal) && !itm.IsEmpty).ToArray();
                var dtResult = await DeployTask.DeployTerminalManyBundle.InvokeAsync(new TaskBundleParameters(CommandContext.CurrentToken),
                   terminalItems);
                if (startUpload)
                {
                    // Terminal entries go after the controller entries, so controllers come first
                    // in the upload array.
                    for (int i = 0; i < terminalItems.Count(); i++)
                    {
                        controllerUploadParams.Add(new TerminalDeployAndUploadTaskParameters(
                            terminalItems[i], CommandContext.CurrentToken));
                    }
                    // Uploads start only when the terminal deployment also succeeded. Controllers
                    // and terminals are then uploaded together in one bundle.
                    if (dtResult.TaskBundle.OperationResult == TaskOperationResult.Succeeded)
                    {
                        Tasks.DeployTask.UploadAllTaskBundle.Invoke(new TaskBundleParameters(CommandContext.CurrentToken),
                           controllerUploadParams.ToArray());
                    }
                }
            }
        }
    }
}
