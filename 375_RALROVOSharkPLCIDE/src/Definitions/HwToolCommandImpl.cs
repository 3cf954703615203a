/*
 * Defines the IDE commands that act on PLC controller and terminal items in the solution:
 * attaching hardware, moving configuration to and from a controller, uploading runtime, changing
 * run state, and downloading logs. Each command is a static field that pairs a handler with a
 * can-execute predicate. Most handlers show a dialog or wizard first, then pass the user's result
 * together with CommandContext.CurrentToken to a task bundle. Attaching a controller runs a
 * multi-stage wizard and then ProcessAttachRealController, which writes the identity, connection,
 * capability and retain-limit properties onto the item in a fixed order. The add-item commands for
 * controllers and terminals reuse these attach flows once the new item exists.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Platforms;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.View;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Static holder for the command implementation fields; each field is tagged as an item
    /// definition for one item kind, and its handler runs against the selected item passed in as x
    /// or controller.
    /// </summary>
    static class HwToolCommandImpl
    {
        static Factory m_Factory = Factory.Current;

        /// <summary>
        /// Attach Controller runs the full attach wizard and applies its result. It is enabled only
        /// in the default editing mode, and only when no keyed activity of type RoutedCommand is
        /// running or the current activity is internal. Several commands below share this guard.
        /// </summary>
        [ItemDefinition] [Definition("controller")] static IDefinitionChunk  m_AssignControllerCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.AttachController,      (x, par) => ProcessAttachRealController(x),
            (x, par) => ( !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive ) && ModeManagerExtensions.IsCurrent(EditingModes.Default));
        /// <summary>
        /// Attach Terminal opens the terminal attach dialog titled "Attach Terminal". It uses the
        /// same guard as Attach Controller.
        /// </summary>
        [ItemDefinition] [Definition("terminal")]   static IDefinitionChunk  m_AttachTerminalCommandImplementation = ItemCommandDefinition.Create<Item, Object>(TerminalCommands.AttachTerminal,           async (x, par) => await AttachTerminal(x, GT._("Attach Terminal")),
            (x, par) => ( !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive ) && ModeManagerExtensions.IsCurrent(EditingModes.Default));
        /// <summary>
        /// Download configuration: asks only for a probing method, then reads the controller's
        /// parameters back into the project using that method.
        /// </summary>
        [ItemDefinition] [Definition("controller")] static IDefinitionChunk  m_GetParametersCommandImplementation       = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.GetParameters,         async (x, par) =>
            {
                // The three false flags and the SetParametersDialogResult select this dialog's
                // download mode. Compare CreateSetParamsDialog, which passes true as the last
                // flag.
                ControllerOperationResultBase showLogicResult = await new SelectPlcProbingMethodDialog(new SetParametersDialogResult(x), false, false, false).ShowAsync(GT._("Download configuration")).OnResult();
                // CreateForUpdate ties the read to the current command token, so the task runs
                // inside this command's context.
                var fargs = GetParametersTaskParams.CreateForUpdate(CommandContext.CurrentToken, x, showLogicResult.ProbeMethod);
                await GetControllerParametersTask.Bundle.InvokeAsync(fargs);
            },
            (x, par) => ( !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive ) && ModeManagerExtensions.IsCurrent(EditingModes.Default));
        /// <summary>
        /// Upload configuration runs the two-step wizard from CreateSetParamsDialog. The final
        /// wizard stage does the upload itself, so nothing follows the await here.
        /// </summary>
        [ItemDefinition] [Definition("controller")] static IDefinitionChunk  m_SetParametersCommandImplementation       = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.SetParameters,         async (x, par) => await CreateSetParamsDialog(x).ShowAsync(GT._("Upload configuration")).OnResult(),
            (x, par) => ( !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive ) && ModeManagerExtensions.IsCurrent(EditingModes.Default)); 
        /// <summary>
        /// Runtime upload: choose a target platform, upload the runtime, then reload hardware
        /// capabilities and seed any retain write limits the user has not set yet.
        /// </summary>
        [ItemDefinition] [Definition("controller")] static IDefinitionChunk  m_UploadRtCommandImplementation            = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.UploadRt,             async (controller, par) =>
            {
                // This warning is reused in both branches, as the picker's error text and as the
                // OK/Cancel prompt, so the user always sees it before the upload.
                String message = GT._("You are about to upload a new runtime. Please backup all variables and PLC configuration first. Make sure that you have the current project, web, and LCD menu definition. Do not switch off power while uploading the runtime.");
                UploadRtParams? result = null;
                // With more than one compatible platform the user must pick one. With zero or one,
                // the controller's own platform is used.
                IControllerPlatform[] compatiblePlatforms = PlatformsManager.Current.GetCompatiblePlatforms(controller, false);
                if (compatiblePlatforms != null && compatiblePlatforms.Length > 1)
                {
                    // Choosing a platform in this dialog is taken as consent. Unlike the other
                    // branch, no separate OK/Cancel prompt follows.
                    IControllerPlatform selectedPlatform = await new UploadRtSelectPlatformDialog(compatiblePlatforms) {ErrorMessage = message}.ShowAsync(GT._("Select platform")).OnResult();
                    result = new UploadRtParams(CommandContext.CurrentToken, controller, selectedPlatform);
                }
                else
                {
                    // A null platform means no runtime image fits this controller, so the command
                    // stops after showing an error.
                    IControllerPlatform? platform = PlatformsManager.Current.Get(controller);
                    if (platform == null)
                    {
                        MessageBox.Show(GT._("No valid platform found for target controller, runtime upload is not possible."), GT._("Error"), MessageBoxButton.OK);
                        return;
                    }

                    // MessageBox.Show returns a nullable Boolean. Only an explicit true (OK)
                    // builds the parameters; Cancel or a closed box leaves result null.
                    Boolean? res = MessageBox.Show(message, GT._("Warning"), MessageBoxButton.OKCancel);
                    if (res.HasValue && res.Value)
                        result = new UploadRtParams(CommandContext.CurrentToken, controller, platform);
                }

                // A null result means the user cancelled, so nothing is uploaded.
                if (result == null)
                    return;
                // The task's result is an ErrorCodes value. Any value other than NoError ends the
                // command before the capabilities refresh.
                ErrorCodes status = (await UploadRtTask.Bundle.InvokeAsync(result)).TaskBundle.Result;
                if (status != ErrorCodes.NoError)
                {
                    // Only InvalidVersion gets its own message, the version text carried on the
                    // parameters object. Other failures return without a dialog here.
                    if (status == ErrorCodes.InvalidVersion)
                    {
                        // Pokud byla specifikovana minimalni verze firmware, poskytneme uzivateli prislusnou ochranu pred nahrani prilis stare verze
                        MessageBox.Show(result.VersionErrorMessage, GT._("Error"), MessageBoxButton.OK);
                    }
                    // Skipping the steps below on failure keeps the stored capabilities matched to
                    // the runtime actually on the controller.
                    return;
                }
                // Upload completed succesfully, we need to process new capabilities, because of controller memory size and management (i.e. bootproject)
                ProcessCapabilitiesParams capabilitiesParams = new ProcessCapabilitiesParams(CommandContext.CurrentToken, controller);

                // Fetches the new runtime's capability data first. The parse step below then works
                // on that data, so the two calls must run in this order.
                await ProcessCapabilitiesTask.BundleDownload.InvokeAsync(capabilitiesParams);

                // Parse after download
                if ((await ProcessCapabilitiesTask.BundleParse.InvokeAsync(capabilitiesParams)).TaskBundle.Result)
                {
                    // Pokud je zapnuta persistentni pamet a novy firmware ma v autodetekci hodnoty limitu zapisu, pak nastavime tento limit v HW konfiguraci.
                    RetainConfigurationParameters rtCfg = ControllerProperties.RetainConfiguration.Get(controller);
                    // Retain limits are seeded only when the controller has a retain configuration
                    // and parsed capabilities. Either being null skips the block.
                    if (rtCfg != null)
                    {
                        ControllerHwCapabilities hwCaps = ControllerProperties.HwCapabilities.Get(controller);
                        if (hwCaps != null)
                        {
                            // Force cycle limit
                            if (RetainConfigurationParameters.UseCycleLimitProperty.HasDefaultValue(rtCfg) && hwCaps.TryGetValue<int>("capabilities.memory.retain.writelimits.cycles.force", 0) == 1)
                                RetainConfigurationParameters.UseCycleLimitProperty.Set(rtCfg, true);

                            // Runs only while the cycle limit still has its default value, so a
                            // limit the user has entered survives a runtime upload.
                            if (RetainConfigurationParameters.CycleLimitForSaveProperty.HasDefaultValue(rtCfg))
                            {
                                // The default cycle count falls back to the minimum. For example,
                                // min 1000 with no "default" key stores 1000; with no keys at all
                                // it stores 0.
                                UInt32 minCycles = (UInt32)hwCaps.TryGetValue<Int32>("capabilities.memory.retain.writelimits.cycles.min", 0);
                                UInt32 defaultCycles = hwCaps.TryGetValue<UInt32>("capabilities.memory.retain.writelimits.cycles.default", (UInt32)minCycles);
                                RetainConfigurationParameters.CycleLimitForSaveProperty.Set(rtCfg, defaultCycles);
                            }

                            // Force time limit
                            if (RetainConfigurationParameters.UseTimeLimitProperty.HasDefaultValue(rtCfg) && hwCaps.TryGetValue<int>("capabilities.memory.retain.writelimits.time.force", 0) == 1)
                                RetainConfigurationParameters.UseTimeLimitProperty.Set(rtCfg, true);

                            // Same rule for the time limit, in milliseconds. For example, minms
                            // 500 with no defaultms key gives a TimeSpan of 500 ms.
                            if (RetainConfigurationParameters.TimeLimitForSaveProperty.HasDefaultValue(rtCfg))
                            {
                                Int32 minCycles = hwCaps.TryGetValue<Int32>("capabilities.memory.retain.writelimits.time.minms", 0);
                                TimeSpan defaultCycles = TimeSpan.FromMilliseconds(hwCaps.TryGetValue<Int32>("capabilities.memory.retain.writelimits.time.defaultms", minCycles));
                                RetainConfigurationParameters.TimeLimitForSaveProperty.Set(rtCfg, defaultCycles);
                            }
                        }
                    }
                }
            },
            (x, par) => ( !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive ) && ModeManagerExtensions.IsCurrent(EditingModes.Default));
        /// <summary>
        /// Add Controller is a compound command. This part runs once the add operation's results
        /// are known and checked, and starts the attach flow only when the created item is a
        /// "controller".
        /// </summary>
        [ItemDefinition] [Definition("deploy")]     static IDefinitionChunk  m_AddControllerCommandImplementation        = ItemCommandDefinition.CreateCompound(SolutionItemCommands.AddController,
            new ItemCommandPartColl<Item, Object>
            {
                RC.When(AddCommandContract.ResultsDetermined), AddCommandContract.OperationChecked, (x, par) =>
                                                                                                    {
                                                                                                        // TryGetResult may yield null, so the IsItem check
                                                                                                        // below also guards against a failed or empty add.
                                                                                                        Item? controller = AddCommandContract.TryGetResult<Item>(x);
                                                                                                        if (controller.IsItem("controller"))
                                                                                                            ProcessAttachRealController(controller);
                                                                                                    }
            }, (x, par) => true);
        /// <summary>
        /// Add Terminal mirrors Add Controller. When the new item is a "terminal", it awaits the
        /// terminal attach dialog with the title "Add Terminal".
        /// </summary>
        [ItemDefinition] [Definition("deploy")]     static IDefinitionChunk  m_AddTerminalCommandImplementation          = ItemCommandDefinition.CreateCompound(SolutionItemCommands.AddTerminal,
                                                                                                                         new ItemCommandPartColl<Item, Object>{
                                                                                                                                                                  RC.When(AddCommandContract.ResultsDetermined), AddCommandContract.OperationChecked, async (x, par) =>
                                                                                                                                                                                                                                                           {
                                                                                                                                                                                                                                                               // The result is checked with IsItem("terminal")
                                                                                                                                                                                                                                                               // before the dialog opens, so other results are
                                                                                                                                                                                                                                                               // ignored.
                                                                                                                                                                                                                                                               Item? terminal = AddCommandContract.TryGetResult<Item>(x);
                                                                                                                                                                                                                                                               if (terminal.IsItem("terminal"))
                                                                                                                                                                                                                                                                   await AttachTerminal(terminal, GT._("Add Terminal"));
                                                                                                                                                                                                                                                           }
                                                                                                                                                                                                              }, (x, par) => true);
        /// <summary>
        /// After terminal-assigned devices are added under a terminal channel, each new device gets
        /// parameters created by the terminal platform manager for its parent terminal.
        /// </summary>
        [ItemDefinition] [Definition("terminalChannel")]
        static IDefinitionChunk m_AddTerminalAssignedDeviceCommandImplementation = ItemCommandDefinition.CreateCompound(SolutionItemCommands.AddTerminalAssignedDevice, new ItemCommandPartColl<Item, Object>
        {
            RC.When(AddCommandContract.ResultsDetermined), AddCommandContract.OperationChecked, (x, par) =>
            {
                // Creation parameters depend on the terminal, so the parent must be a "terminal"
                // item. Otherwise the devices are left as they are.
                Item? parent = x.Parent as Item;
                if (parent == null || !parent.IsItem("terminal"))
                    return;

                // A null or empty result array means nothing was added.
                Item[]? devices = AddCommandContract.TryGetResult<Item[]>(x);
                if (devices == null || devices.Length == 0)
                    return;

                // Results that are not "terminalAssignedDevice" items are skipped; only the
                // matching ones get parameters.
                foreach (Item device in devices)
                {
                    if (!device.IsItem("terminalAssignedDevice"))
                        continue;

                    // Parameters are built from both the parent terminal and the device.
                    // AttachTerminal repeats this for every existing device when the terminal
                    // itself changes.
                    TerminalAssignedDeviceParameters create = TerminalPlatformsManager.Current.GetCreateTerminalAssignedDeviceParameters(parent, device);
                    TerminalAssignedDeviceProperties.TerminalAssignedDeviceParameters.Set(device, create);
                }
            }
        }, (x, par) => true);

        /// <summary>
        /// Shared command manager, read by the can-execute predicates below. The lambdas read this
        /// field when they are evaluated, not when their fields are initialised, so its position
        /// among the static fields does not affect them.
        /// </summary>
        static RALROVO.ApplicationModel.Infrastructure.CommandManager cm  = GlobalContext.CommandManager;



        /// <summary>
        /// Create boot project: the user picks a boot area, and the task receives the chosen enum
        /// value cast to Byte.
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_CreateBootProjectCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.CreateBootProject, async (x, par) =>
        {
            // The dialog starts on Area1 and offers only Area1 and Area2.
            BootProjectType boot = await new CreateBootProject(BootProjectType.Area1, new[] { BootProjectType.Area1, BootProjectType.Area2 }).ShowAsync(GT._("Create boot project")).OnResult();
            // The task is invoked without awaiting it, so the handler returns as soon as the task
            // is started.
            RALROVO.Core.Extensions.TaskExtensions.Invoke(CreateBootProjectTask.Bundle, (TaskBundleParameters)CommandContext.CurrentToken, x, (Byte)boot);
        }, (x, par) => (!cm.IsActiveAnyCommand() || cm.IsInternalContext()) && ModeManagerExtensions.IsCurrent(EditingModes.Default) && ControllerProperties.HwCapabilities.Get(x).TryGetValue<Int32>("capabilities.execute.bootproject.maxcount", 0) > 0);

        static void ProcessHwCapabilities(AttachControllerDialogResult result)
        {
            new ControllerHwCapabilities();
        }

        /// <summary>
        /// Determines whether schema is active.
        /// </summary>
        static Boolean CheckState(Item plc, params EvaluatorState[] states)
        {
            // The live state is trusted only while debug communication is Started. Otherwise the
            // check is permissive and leaves the decision to the task.
            DebugChannel? dbg = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(plc);
            if (dbg != null && dbg.State == CommunicationState.Started)
            {
                // The state model is read only on the connected path.
                StateModel? model = ControllerProperties_Communication.StateProperty.Get(plc);
                foreach (EvaluatorState state in states)
                    if (model.EvalState == state)
                        return true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Start in full-run mode. Enabled when the current context is internal or no state-change
        /// command is running, and when the PLC is Stopped or Commissioning (or when its state is
        /// unknown, see CheckState).
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_StartPlcApplicationFullCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.StartPlcApplicationFullRun, async (x, par) =>
                                                                                                                {
                                                                                                                    // start full
                                                                                                                    var result = RALROVO.Core.Extensions.TaskExtensions.InvokeAsync(ControllerCommonTasks.StartStopBundle, (TaskBundleParameters)CommandContext.CurrentToken, StartStopPlcParams.CreateStart(x, null, RunMode.FullRun, false, false));
                                                                                                                    // The start task's result is discarded. Awaiting it
                                                                                                                    // keeps this command active until the start
                                                                                                                    // finishes.
                                                                                                                    _ = await result;
                                                                                                                }, (x, par) => (cm.IsInternalContext() || !cm.IsActiveCommandInCategory("ControllerCommandsCategory.StateChange")) && CheckState(x, EvaluatorState.Stopped, EvaluatorState.Commissioning));

        /// <summary>
        /// Start with RunMode.EvaluationOnly. Same guard as the full-run start.
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_StartPlcApplicationEvalCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.StartPlcApplicationEvaluationOnly, async (x, par) =>
                                                                                                          {
                                                                                                              // start evaluator only
                                                                                                              var result = RALROVO.Core.Extensions.TaskExtensions.InvokeAsync(ControllerCommonTasks.StartStopBundle, (TaskBundleParameters)CommandContext.CurrentToken, StartStopPlcParams.CreateStart(x, null, RunMode.EvaluationOnly, false, false));
                                                                                                              // Awaited for the same reason as the full-run start.
                                                                                                              _ = await result;
                                                                                                          }, (x, par) => (cm.IsInternalContext() || !cm.IsActiveCommandInCategory("ControllerCommandsCategory.StateChange")) && CheckState(x, EvaluatorState.Stopped, EvaluatorState.Commissioning));

        /// <summary>
        /// Start with RunMode.CommunicationOnly. Same guard as the full-run start.
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_StartPlcApplicationCommCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.StartPlcApplicationCommunicationOnly, async (x, par) =>
                                                                                                          {
                                                                                                              // start communication only
                                                                                                              var result = RALROVO.Core.Extensions.TaskExtensions.InvokeAsync(ControllerCommonTasks.StartStopBundle, (TaskBundleParameters)CommandContext.CurrentToken, StartStopPlcParams.CreateStart(x, null, RunMode.CommunicationOnly, false, false));
                                                                                                              // Awaited for the same reason as the full-run start.
                                                                                                              _ = await result;
                                                                                                          }, (x, par) => (cm.IsInternalContext() || !cm.IsActiveCommandInCategory("ControllerCommandsCategory.StateChange")) && CheckState(x, EvaluatorState.Stopped, EvaluatorState.Commissioning));


        /// <summary>
        /// Enter commissioning mode. Unlike the other starts, it is allowed from any state except
        /// Commissioning itself.
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_StartPlcCommissioningCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.StartPlcCommissiongMode, async (x, par) =>
                                                                                                          {
                                                                                                              // Goes through the same start/stop task bundle as
                                                                                                              // the other starts, with RunMode.Commissioning.
                                                                                                              var result = RALROVO.Core.Extensions.TaskExtensions.InvokeAsync(ControllerCommonTasks.StartStopBundle, (TaskBundleParameters)CommandContext.CurrentToken, StartStopPlcParams.CreateStart(x, null, RunMode.Commissioning, false, false));
                                                                                                              _ = await result;
                                                                                                          }, (x, par) => (cm.IsInternalContext() || !cm.IsActiveCommandInCategory("ControllerCommandsCategory.StateChange")) && CheckNotInState(x, EvaluatorState.Commissioning));

        /// <summary>
        /// Determines whether schema is not active.
        /// </summary>
        static Boolean CheckNotInState(Item plc, params EvaluatorState[] states)
        {
            // The debug channel gate matches CheckState, so both checks pass while the controller
            // is not connected.
            DebugChannel? dbg = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(plc);
            if (dbg != null && dbg.State == CommunicationState.Started)
            {
                // When connected, true is returned only if the live state is none of the given
                // states.
                StateModel? model = ControllerProperties_Communication.StateProperty.Get(plc);
                foreach (EvaluatorState state in states)
                    if (model.EvalState == state)
                        return false;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Stop is enabled unless the live state is Stopped. It is guarded by the same state-change
        /// category as the start commands.
        /// </summary>
        [ItemDefinition] [Definition("controller")] static IDefinitionChunk m_StopPlcApplicationCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.StopPlcApplication,           async (x, par) =>
                                                                                                              {
                                                                                                                  // stop
                                                                                                                  var result = RALROVO.Core.Extensions.TaskExtensions.InvokeAsync(ControllerCommonTasks.StartStopBundle, (TaskBundleParameters)CommandContext.CurrentToken, StartStopPlcParams.CreateStop(x, null));
                                                                                                                  // Awaiting keeps the stop inside the command until
                                                                                                                  // the task completes; its result is discarded.
                                                                                                                  _ = await result;
                                                                                                              }, (x, par) => (cm.IsInternalContext() || !cm.IsActiveCommandInCategory("ControllerCommandsCategory.StateChange")) && CheckNotInState(x, EvaluatorState.Stopped));

        /// <summary>
        /// Reboot: the dialog returns a single Boolean that is passed to the reboot task as
        /// withoutRetain.
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_RebootPlcCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.RebootPlc, async (x, par) =>
                                                                                               {
                                                                                                   // The dialog's Boolean result is passed to the
                                                                                                   // reboot task unchanged.
                                                                                                   Boolean withoutRetain = await new RebootPlc().ShowAsync(GT._("Reboot PLC")).OnResult();
                                                                                                   // Not awaited, so the command returns once the
                                                                                                   // reboot task has been started.
                                                                                                   RALROVO.Core.Extensions.TaskExtensions.InvokeAsync(RebootPlcTask.Bundle, (TaskBundleParameters)CommandContext.CurrentToken, x, withoutRetain);
                                                                                               }, (x, par) => (!cm.IsActiveAnyCommand() || cm.IsInternalContext()) && ModeManagerExtensions.IsCurrent(EditingModes.Default));

        /// <summary>
        /// Reset to factory defaults asks Yes/No first. A null dialog result counts as No because
        /// of the ?? false.
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_ResetToFacDefCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.ResetToFactoryDefaults, (x, par) =>
                                                                                                    {
                                                                                                        // The reset task is started only after an explicit
                                                                                                        // Yes, and it is not awaited.
                                                                                                        if ((MessageBox.Show(GT._("Reset to factory defaults?"), GT._("Confirmation"), MessageBoxButton.YesNo) ?? false))
                                                                                                            RALROVO.Core.Extensions.TaskExtensions.InvokeAsync(ResetToFactoryDefaultsTask.Bundle, (TaskBundleParameters)CommandContext.CurrentToken, x);
                                                                                                    },
                                                                                                    (x, par) => (!cm.IsActiveAnyCommand() || cm.IsInternalContext()) && ModeManagerExtensions.IsCurrent(EditingModes.Default));

        /// <summary>
        /// Time setup: the dialog returns a pair. Item2 is negated and Item1 is passed as-is to the
        /// task. This command has no editing-mode check, only the active-command guard.
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_TimeSetupCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.TimeSetup, async (x, par) =>
        {
            // The pair returned by the dialog is awaited before the task is built.
            var pars = await new TimeSetup().ShowAsync(GT._("Time setup")).OnResult();
            await TimeSetupTask.Bundle.InvokeAsync((TaskBundleParameters)CommandContext.CurrentToken, x, !pars.Item2, pars.Item1);
        }, (x, par) => cm.IsInternalContext() || !cm.IsActiveAnyCommand());
        /// <summary>
        /// Downloads the controller's alarm log and shows it in one editor per controller. If that
        /// editor is already open it is reused; otherwise a new one is opened.
        /// </summary>
        [ItemDefinition] [Definition("controller")]
        static IDefinitionChunk m_DownloadAlarmLogCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.DownloadAlarmLog, async (x, par) => {
            // The bundle is built first and invoked afterwards, so its OperationResult and Result
            // can be read once the download finishes.
            var downloadBundle = DownloadAlarmLogTask.Bundle.Build((TaskBundleParameters)CommandContext.CurrentToken, x);
            // Nothing below runs until the download has finished.
            await downloadBundle.InvokeAsync().ConfigureAwait().Post();
            // Editors are touched only on success. On any other result nothing is opened or
            // updated.
            if (downloadBundle.OperationResult == TaskOperationResult.Success)
            {
                // Looks for an open editor whose document is an AlarmLogDocument for this same
                // controller. That lookup is what keeps to one alarm-log editor per controller.
                Editor? proExistEditor = GlobalContext.LookupManager.GlobalLookup["editor"].ToArray().OfType<Editor>().Where(e => e.ViewKey == "editor" && e.Document is AlarmLogDocument && ((AlarmLogDocument)e.Document).Controller == x).FirstOrDefault();
                if (proExistEditor != null)
                {
                    // Re-registers the existing view as this controller's editor before its
                    // contents are replaced.
                    OpenEditorCommandContract.SetEditor(x, proExistEditor.ViewModel);
                    ((AlarmLogDocument)proExistEditor.Document).Update(downloadBundle.Result);
                    // Setting IsActive to false and then true forces a fresh activation, so the
                    // reused editor comes to the front even if it was already marked active.
                    if ((proExistEditor.ViewModel is IActivable))
                    {
                        var view = proExistEditor.ViewModel as IActivable;
                        view.IsActive = false;
                        view.IsActive = true;
                    }
                }
                else
                {
                    // With no editor to reuse, a new document wraps the downloaded data and the
                    // controller.
                    AlarmLogDocument alarmLogDoc = new AlarmLogDocument(downloadBundle.Result, x);
                    var view = ViewsManager.GetView("editor", alarmLogDoc);
                    // The view is registered for the controller before it is opened. The next
                    // download then finds it through the lookup above.
                    OpenEditorCommandContract.SetEditor(x, view);
                    // Opens the view in the "Documents" area with the "editor" key, the same key
                    // the lookup above filters on.
                    Editor.Open(view, alarmLogDoc, "Documents", "editor");
                    if (view is IActivable)
                    {
                        // The activation toggle is posted to the UI context rather than run
                        // inline, so it takes place after Editor.Open has been handled.
                        GlobalContext.UIContext.Post(_view => { ((IActivable)_view).IsActive = false; ((IActivable)_view).IsActive = true; }, view);
                    }
                }
            }
        }, (x, par) =>
        {
            // Predicate: false with no item, and false while a non-internal command is running.
            if (x == null) return false;
            if ((cm.IsActiveAnyCommand() && !cm.IsInternalContext())) return false;
            var platform = PlatformsManager.Current.Get(x);
            // The command is hidden only for one platform ID; when no platform is resolved it is
            // still allowed.
            return platform == null || (Int32)platform.PlatformId != 0x30000;
        });

        /// <summary>
        /// Downloads the controller's system log at Error level and shows it in a dialog. The
        /// dialog receives the controller, the second result value and the starting level.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        static IDefinitionChunk m_DownloadSystemLogCommandImplementation = ItemCommandDefinition.Create<Item, Object>(ControllerCommands.DownloadSystemLog, async (x, par) =>
        {
            // The same constant is used for the download and as the dialog's initial level, so the
            // two always agree.
            const LogLevel defaultLevel = LogLevel.Error;
            var downloadBundle = DownloadSystemLogTask.Bundle.Build((TaskBundleParameters)CommandContext.CurrentToken, x, defaultLevel);
            // The dialog is shown only after the download completes, and only on success.
            await downloadBundle.InvokeAsync().ConfigureAwait().Post();
            if (downloadBundle.OperationResult == TaskOperationResult.Success)
            {
                // Item1 of the result is shown as the log text; Item2 goes to the dialog's
                // constructor.
                var model = new SystemLogDialog(x, downloadBundle.Result.Item2, defaultLevel) {LogContent = downloadBundle.Result.Item1};
                await RALROVO.Core.Extensions.DialogLogicAsyncExtensions.ShowAsync(model, "System Log");
            }
        }, (x, par) =>
        {
            // Uses the same availability rule as the alarm-log command.
            if (x == null) return false;
            if ((cm.IsActiveAnyCommand() && !cm.IsInternalContext())) return false;
            var platform = PlatformsManager.Current.Get(x);
            return platform == null || (Int32)platform.PlatformId != 0x30000;
        });

        /// <summary>
        /// Builds the attach wizard as a chain of stages. Each call gets the previous stage (null
        /// at the start) and the shared result object, and returns the next stage.
        /// </summary>
        static IDialogLogic<ControllerOperationResultBase> CreateAttachControllerDialog(Item controller) => PrevNextDialogLogic.Create<ControllerOperationResultBase>((prev, result) =>
            {
                // The first stage chooses how to find the PLC; its three true/false flags differ
                // from the configuration dialogs' flags.
                if (prev == null)
                    return PrevNextDialogLogic.CreateStage(new SelectPlcProbingMethodDialog(new AttachControllerDialogResult(controller), true, true, false), false, false);
                if (prev is SelectPlcProbingMethodDialog)
                {
                    // Manual entry skips detection and goes straight to the manual dialog. TCP
                    // collects credentials before detecting. Every other method goes straight to
                    // detection.
                    if (result.ProbeMethod == PlcProbingMethod.Manual)
                        return PrevNextDialogLogic.CreateStage(new DialogAttachManual(result), false, true);
                    if (result.ProbeMethod == PlcProbingMethod.Tcp)
                        return PrevNextDialogLogic.CreateStage(new ControllerCredentialsDialog(result), false, true);
                    return PrevNextDialogLogic.CreateStage(new DialogAttachDetecting(result), false, true);
                }
                // After TCP credentials, the flow joins the common detection path.
                if (prev is ControllerCredentialsDialog)
                    return PrevNextDialogLogic.CreateStage(new DialogAttachDetecting(result), false, true);
                // Detection is followed by downloading hardware capabilities, then by showing
                // them.
                if (prev is DialogAttachDetecting)
                    return PrevNextDialogLogic.CreateStage(new DialogAttachDownloadHwCaps(result) { }, true, false);
                if (prev is DialogAttachDownloadHwCaps)
                    return PrevNextDialogLogic.CreateStage(new DialogAttachHwCapabilities(result) { }, true, false);
                // The capability view and manual entry share the final step. The capability view
                // can instead send the user to manual entry.
                if (prev is DialogAttachHwCapabilities || prev is DialogAttachManual)
                {
                    // ContinueWithLimitedFunc on the capability stage sends the user to the manual
                    // dialog. After that, the flow reaches DownloadConfigDialog through the
                    // DialogAttachManual case.
                    if (prev is DialogAttachHwCapabilities dialogAttachHwCapabilities 
                        && dialogAttachHwCapabilities.ContinueWithLimitedFunc)
                    {
                        return PrevNextDialogLogic.CreateStage(new DialogAttachManual(result), false, false);
                    }
                    else
                    {
                        // DownloadConfigDialog is the last stage. advanceDisabled is set so there
                        // is no further Next step.
                        return PrevNextDialogLogic.CreateStage(new DownloadConfigDialog(result), false, false, advanceDisabled: true);
                    }
                    
                }
                // Any stage type not handled above ends the wizard with an exception.
                throw new Exception("Unknown previous state");
            });

        /// <summary>
        /// Applies the attach wizard's result to the controller item. It works in this order: clear
        /// licenses if the hardware changed, write identity and connection data, load capabilities,
        /// apply prototypes and configuration type, seed retain limits, and finally download the
        /// configuration if requested.
        /// </summary>
        static async void ProcessAttachRealController(Item x)
        {
            // The wizard result is cast to AttachControllerDialogResult, which carries the probing
            // method, the detected controller and the manual entries.
            var result = (await CreateAttachControllerDialog(x).ShowAsync(GT._("Attach Controller")).OnResult()) as AttachControllerDialogResult;
            
            // Determine platform
            IControllerPlatform platform = result.Platform;

            // The serial comes from the detected controller when there is one, and from the
            // manually entered serial otherwise.
            Int64 serial = result.SelectedController == null ? result.SerialNumber : result.SelectedController.SerialNumber;
            // A serial that differs from the stored hardware identifier means different hardware,
            // so all four license fields are cleared to empty strings before the new identifier is
            // stored.
            if (ControllerProperties_Configuration.HwIdentifier.Get(result.Controller) != serial)
            {
                // Remove license
                ControllerProperties_Configuration.LicenseHwInfo.Set(result.Controller, String.Empty);
                ControllerProperties_Configuration.LicenseActivation.Set(result.Controller, String.Empty);
                ControllerProperties_Configuration.LicenseActivationLicenseNumber.Set(result.Controller, String.Empty);
                ControllerProperties_Configuration.LicenseActivationEmail.Set(result.Controller, String.Empty);
            }

            // Every method except Manual stores the identity reported by the detected controller.
            if (result.ProbeMethod != PlcProbingMethod.Manual)
            {
                // Must be scanned
                ControllerProperties_Configuration.HwIdentifier.Set(result.Controller, result.SelectedController.SerialNumber);

                // The endianness reported by the device sets ByteOrder: Big when BigEndian is set,
                // Little otherwise.
                ControllerProperties.ByteOrder.Set(result.Controller, (result.SelectedController.BigEndian ? Endianness.Big : Endianness.Little));
                ControllerProperties_Configuration.PlatformId.Set(result.Controller, result.SelectedController.PlatformId);
                // With no platform resolved, DeviceId is set to an empty string. The
                // raw-capabilities branch below may overwrite it.
                ControllerProperties_Configuration.DeviceId.Set(result.Controller, platform != null ? platform.UniqueDeviceKey : "");
                ConnectionParametersGroup parsGroup = ControllerProperties.ConnectionParamsGroup.Get(result.Controller);
                ConnectionParametersGroup.SlaveAddress.Set(parsGroup, result.SelectedController.SlaveAddress);
                // TCP probing also stores credentials and replaces the connection definition with
                // a fresh "Tcp" one.
                if (result.ProbeMethod == PlcProbingMethod.Tcp)
                {
                    ConnectionParametersGroup.User.Set(parsGroup, result.Username);
                    ConnectionParametersGroup.Password.Set(parsGroup, result.Password);

                    var pars = new ConnectionParameters("Tcp");
                    ConnectionParametersGroup.ConnectionTypeProperty.Set(parsGroup, "Tcp");
                    ConnectionParametersGroup.ConnectionParametersDefinition.Set(parsGroup, pars);
                    // The definition is read back after being set, so the host and port below are
                    // written into the object the group now holds.
                    var epPars = ConnectionParametersGroup.ConnectionParametersDefinition.Get(parsGroup);
                    if (result.SelectedController.EndPoint != null)
                    {
                        // Host and port are filled in only for an IP endpoint; any other endpoint
                        // leaves them unset.
                        if (result.SelectedController.EndPoint is PlcIPEndpoint)
                        {
                            PlcIPEndpoint stalepoint = (PlcIPEndpoint)result.SelectedController.EndPoint;
                            ConnectionProperties.Host.Set(epPars, ((System.Net.IPEndPoint)stalepoint.IPEndPoint).Address.ToString());
                            // A reported TCP server port of 0 is replaced with the fixed fallback
                            // port 12346.
                            if (result.SelectedController.TcpServerPort != 0)
                                ConnectionProperties.TcpPort.Set(epPars, (Int32)result.SelectedController.TcpServerPort);
                            else
                                ConnectionProperties.TcpPort.Set(epPars, 12346);
                        }
                    }
                }

                // When the device sent raw capability data, it is parsed and the result is marked
                // Verified because it came from the hardware. Without raw data, an empty
                // capability set is stored.
                if (result.RawHwCapabilities != null)
                {
                    ProcessCapabilitiesParams newParams = new ProcessCapabilitiesParams(CommandContext.CurrentToken, result.Controller) {RawData = result.RawHwCapabilities};
                    // The parse must finish before the capabilities are read back on the next
                    // line.
                    _ = await ProcessCapabilitiesTask.BundleParse.InvokeAsync(newParams);

                    ControllerHwCapabilities hwCaps = ControllerProperties.HwCapabilities.Get(result.Controller);
                    hwCaps.Verified = true;
                    // DeviceId is taken from the parsed capabilities, with "Generic" when the key
                    // is absent.
                    ControllerProperties_Configuration.DeviceId.Set(result.Controller, hwCaps.TryGetValue<String>("capabilities.platform.deviceid", "Generic"));
                }
                else
                {
                    ControllerProperties.HwCapabilities.Set(result.Controller, new ControllerHwCapabilities());
                }
            }
            else
            {
                // Manual
                ControllerProperties_Configuration.HwIdentifier.Set(result.Controller, result.SerialNumber);
                // The manual path uses the host, port and serial typed into the dialog instead of
                // a detected device.
                ConnectionParametersGroup parsGroup = ControllerProperties.ConnectionParamsGroup.Get(result.Controller);
                ConnectionParameters epPars = ConnectionParametersGroup.ConnectionParametersDefinition.Get(parsGroup);
                ConnectionProperties.Host.Set(epPars, result.Host);
                ConnectionProperties.TcpPort.Set(epPars, result.Port);

                try
                {
                    // In manual mode the capabilities come from the platform's template, not from
                    // the hardware.
                    ControllerHwCapabilities platformCapabilities = platform.HwCapabilities;
                    // Gets the stored repository entries of the controller's capabilities. If one
                    // belongs to an active configuration root and a value exists, that value is
                    // updated in place; otherwise a clone of the platform template is stored.
                    IEnumerable<PropertyDictionary> configurations = (IEnumerable<PropertyDictionary>)((dynamic)ControllerProperties.HwCapabilities).GetModifiedRepository(result.Controller);
                    if (GlobalContext.LookupManager.GlobalLookup["configuration"].OfType<Item>()
                                     .Join(configurations, c => c.GetConfigurationBackstore(), i => (PropertyDictionary)i, (c, i) => c)
                                     .Any(c => c.GetIsActiveConfigurationRoot()) && ControllerProperties.HwCapabilities.Get(result.Controller) != null)
                        ControllerProperties.HwCapabilities.Get(result.Controller).Update(new Tuple<ControllerHwCapabilities, Item>(platformCapabilities, result.Controller));
                    else
                        ControllerProperties.HwCapabilities.Set(result.Controller, (ControllerHwCapabilities)platformCapabilities.Clone());

                    // Template-based capabilities are marked unverified, unlike the parsed ones on
                    // the scanned path.
                    ControllerProperties.HwCapabilities.Get(result.Controller).Verified = false;
                    // Terminal capabilities on the controller follow the same update-or-clone
                    // rule, using the platform's terminal template.
                    IEnumerable<PropertyDictionary> terminalConfigurations = (IEnumerable<PropertyDictionary>)((dynamic)TerminalProperties.HwCapabilities).GetModifiedRepository(result.Controller);
                    if (GlobalContext.LookupManager.GlobalLookup["configuration"].OfType<Item>()
                                     .Join(terminalConfigurations, c => c.GetConfigurationBackstore(), i => (PropertyDictionary)i, (c, i) => c)
                                     .Any(c => c.GetIsActiveConfigurationRoot()) && TerminalProperties.HwCapabilities.Get(result.Controller) != null)
                        TerminalProperties.HwCapabilities.Get(result.Controller).Update(new Tuple<ControllerHwCapabilities,Item>(platform.TerminalCapabilities, result.Controller));
                    else
                        TerminalProperties.HwCapabilities.Set(result.Controller, (ControllerHwCapabilities)platform.TerminalCapabilities.Clone());
                    // The terminal capabilities are also marked unverified.
                    TerminalProperties.HwCapabilities.Get(result.Controller).Verified = false;
                    // Byte order is taken from the template's endian key. Only the value "little"
                    // (the default) gives Little; any other value gives Big.
                    ControllerProperties.ByteOrder.Set(result.Controller, platformCapabilities.TryGetValue<string>("capabilities.platform.endian", "little") == "little" ? Endianness.Little : Endianness.Big);


                    // The platform ID and device key are written last on this path. The whole
                    // block sits in a catch that ignores every exception, so the steps after it
                    // still run even if one of these steps throws.
                    ControllerProperties_Configuration.PlatformId.Set(result.Controller, platform.PlatformId);
                    ControllerProperties_Configuration.DeviceId.Set(result.Controller, platform.UniqueDeviceKey);
                }
                catch (Exception)
                {
                }
            }

            // Set properties from configuration template class
            if (platform != null)
            {
                // Runs every controller prototype whose Match accepts the platform, passing the
                // detected controller (null in manual mode) and the item. ToArray takes the
                // matching set before any prototype runs.
                foreach (IControllerPrototype controllerPrototype in PlatformsManager.Current.ControllerPrototypes.Where(controllerPrototype => controllerPrototype.Match(platform)).ToArray())
                    controllerPrototype.PerformAction(result.SelectedController, result.Controller);

                // The platform decides which configuration type the controller uses.
                ControllerProperties_Configuration.ConfigurationType.Set(result.Controller, platform.ConfigurationTypeId);
            }
            else
            {
                // Without a platform, an error is reported through the deploy error channel and
                // the generic configuration type is used.
                DeployTask.EmitError(result.Controller, new Item[0], GT._("Unknown platform for HW configuration - probably not supported HW"));
                ControllerProperties_Configuration.ConfigurationType.Set(result.Controller, "config.param.Generic");
            }

            // Cold restart if Persistency changes
            CompilationProperties.MemoryLayoutChangeCauseColdRestart.Set(result.Controller, RetainPersistanceAction.DoClear);

            // Limits
            RetainConfigurationParameters rtCfg = ControllerProperties.RetainConfiguration.Get(result.Controller);
            // Retain write limits are seeded from the capabilities only when both the retain
            // configuration and the capabilities exist.
            if (rtCfg != null)
            {
                ControllerHwCapabilities hwCaps = ControllerProperties.HwCapabilities.Get(result.Controller);
                if (hwCaps != null)
                {
                    // Force cycle limit
                    if (RetainConfigurationParameters.UseCycleLimitProperty.HasDefaultValue(rtCfg) && hwCaps.TryGetValue<int>("capabilities.memory.retain.writelimits.cycles.force", 0) == 1)
                        RetainConfigurationParameters.UseCycleLimitProperty.Set(rtCfg, true);

                    // Unlike the runtime-upload path, a disableedit flag of 1 overwrites the cycle
                    // limit even if the user changed it. For example, min 200 with no default key
                    // stores 200.
                    if (RetainConfigurationParameters.CycleLimitForSaveProperty.HasDefaultValue(rtCfg) || hwCaps.TryGetValue<int>("capabilities.memory.retain.writelimits.cycles.disableedit", 0) == 1)
                    {
                        // The minimum is read as Int32 and cast to UInt32; it serves as the
                        // fallback when no default is given.
                        UInt32 minCycles = (UInt32)hwCaps.TryGetValue<int>("capabilities.memory.retain.writelimits.cycles.min", 0);
                        UInt32 defaultCycles = hwCaps.TryGetValue<UInt32>("capabilities.memory.retain.writelimits.cycles.default", (UInt32)minCycles);
                        RetainConfigurationParameters.CycleLimitForSaveProperty.Set(rtCfg, defaultCycles);
                    }

                    // Force time limit
                    if (RetainConfigurationParameters.UseTimeLimitProperty.HasDefaultValue(rtCfg) && hwCaps.TryGetValue<int>("capabilities.memory.retain.writelimits.time.force", 0) == 1)
                        RetainConfigurationParameters.UseTimeLimitProperty.Set(rtCfg, true);

                    // The time limit follows the same rule: it is overwritten when still at its
                    // default or when disableedit is 1. For example, defaultms 2000 stores 2
                    // seconds.
                    if (RetainConfigurationParameters.TimeLimitForSaveProperty.HasDefaultValue(rtCfg) || hwCaps.TryGetValue<int>("capabilities.memory.retain.writelimits.time.disableedit", 0) == 1)
                    {
                        // Minimum milliseconds, used as the fallback when defaultms is missing.
                        Int32 minCycles = hwCaps.TryGetValue<Int32>("capabilities.memory.retain.writelimits.time.minms", 0);
                        TimeSpan defaultCycles = TimeSpan.FromMilliseconds(hwCaps.TryGetValue<Int32>("capabilities.memory.retain.writelimits.time.defaultms", minCycles));
                        RetainConfigurationParameters.TimeLimitForSaveProperty.Set(rtCfg, defaultCycles);
                    }
                }
            }
            
            //Check
            if (result.DownloadConfig)
            {
                // The configuration read-back uses the same probing method chosen in the wizard.
                var fargs = GetParametersTaskParams.CreateForUpdate(CommandContext.CurrentToken, x, result.ProbeMethod);
                await GetControllerParametersTask.Bundle.InvokeAsync(fargs);
            }
        }

        /// <summary>
        /// Builds the two-step configuration upload wizard: choose a probing method, review the
        /// upload check, then set the parameters.
        /// </summary>
        static IDialogLogic<ControllerOperationResultBase> CreateSetParamsDialog(Item controller) => PrevNextDialogLogic.Create<ControllerOperationResultBase>(
            (prev, result) =>
            {
                // The last flag is true here, which sets this probing dialog apart from the
                // download variant used by Get Parameters.
                if (prev == null)
                    return PrevNextDialogLogic.CreateStage(new SelectPlcProbingMethodDialog(new SetParametersDialogResult(controller), false, false, true), false, false);
                if (prev is SelectPlcProbingMethodDialog)
                {
                    // Every probing method leads to the same check stage; no branch depends on the
                    // method.
                    return PrevNextDialogLogic.CreateStage(new ConfigurationUploadCheck(result), false, true);
                }
                if (prev is ConfigurationUploadCheck)
                    return PrevNextDialogLogic.CreateStage(new DialogSetParameters(result), false, false, advanceDisabled: true);
                // Any other previous stage throws, as in the attach wizard.
                throw new Exception("Unknown previous state");
            });
        /// <summary>
        /// Attaches a terminal: the user picks a platform, and the terminal's device ID,
        /// capabilities and parameters are rebuilt from it, followed by the parameters of every
        /// device assigned to it.
        /// </summary>
        private async static Task AttachTerminal(Item terminal, String title)
        {
            // The dialog starts from the terminal's current device ID.
            AttachTerminalDialogResult result = await AttachTerminalDialog.Create(TerminalProperties_Configuration.DeviceId.Get(terminal)).ShowAsync(title).OnResult();
            TerminalProperties_Configuration.DeviceId.Set(terminal, result.Platform.DeviceId);
            // A clone of the platform's capabilities is stored, so later edits on the terminal do
            // not reach the platform's copy.
            TerminalProperties.HwCapabilities.Set(terminal, (ControllerHwCapabilities)result.Platform.HwCapabilities.Clone());
            ((PropertyDefinitionBase)TerminalProperties.ConnectionParameters).Set(terminal, PropertyDefinitionBase.UnsetValue);
            // Terminal parameters are rebuilt after the device ID and capabilities are set, since
            // they are created from the terminal's current state.
            TerminalProperties.TerminalParameters.Set(terminal, TerminalPlatformsManager.Current.GetCreateTerminalParameters(terminal));

            // ToArray takes the device list before any of them is changed. Every nested
            // "terminalAssignedDevice" gets new parameters for the new terminal platform.
            foreach (Item device in terminal.Descendants().OfType<Item>().WhereIsItem("terminalAssignedDevice").ToArray())
            {
                TerminalAssignedDeviceParameters create = TerminalPlatformsManager.Current.GetCreateTerminalAssignedDeviceParameters(terminal, device);
                TerminalAssignedDeviceProperties.TerminalAssignedDeviceParameters.Set(device, create);
            }
        }
    }
}
