/*
 * Binds the base IDE commands to their behaviour: each static ICommand field marked with
 * CommandImplementation pairs a base command with an execute action and a can-execute predicate.
 * StartDebugging and StopDebugging do not change modes themselves; they go through
 * SwitchEditingContext, which posts the mode change to the UI context. Switching is only allowed
 * while the command manager is in an internal context or no command is active. MoveUp and MoveDown
 * hand the parameter to the first registered move implementation that accepts it.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;

namespace RALROVO.SharkPLC.IDE.Definitions;
static internal class OtherCommandsImpl
{
    /// <summary>
    /// Compares names case-insensitively against every known culture, skipping cultures with an
    /// empty name such as the invariant one, so "EN-us" matches "en-US", while a null or empty name
    /// returns false.
    /// </summary>
    static bool ValidateCultureName(string cultureName)
    {
        return System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).Any(
        c => (c != null) && (c.Name.Length > 0) && (cultureName != null) && (cultureName.Length > 0) && (c.Name.ToLowerInvariant() == cultureName.ToLowerInvariant())) && (cultureName != string.Empty);
    }

    [CommandImplementation]
    private static ICommand m_ActivateViewCommandImplementation = new RoutedCommandModel<object>(
        ApplicationModel.Definitions.Commands.BaseCommands.ActivateView,
        x =>
        {
            // Only tool views are reactivated; a tool view that is not also IActivable makes the
            // cast throw InvalidCastException.
            if (x is IToolView)
            {
                var activable = (IActivable)x;
                // Clearing the flag first means the assignment to true is a real change even when
                // the view was already active.
                activable.IsActive = false;
                activable.IsActive = true;
            }
        },
        x => true
    );

    /// <summary>
    /// Can run only when the target mode is not already current and either the command manager is
    /// in an internal context or no command is active.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_SwitchEditingContextCommandImplementation = CommandFactory.Create<ModeIdentity>(
        ApplicationModel.Definitions.Commands.BaseCommands.SwitchEditingContext,
        null,
        x =>
        {
            // A cancelled command context leaves the mode unchanged.
            if (CommandContext.Current.CancelationSource.IsCancellationRequested) { return; }
            // The change is queued on the UI context rather than run inline, so this action
            // returns before the new mode is set.
            GlobalContext.UIContext.PostInContext((state) => { GlobalContext.ModeManager.SetEditingMode(x); }, null);
        },
        x => !x.IsCurrent() && ((GlobalContext.CommandManager.IsInternalContext()) || (!GlobalContext.CommandManager.IsActiveAnyCommand())),
        null
    );

    [CommandImplementation]
    private static ICommand m_OpenLinkCommandImplementation =
        new RoutedCommandModel<object>(
        ApplicationModel.Definitions.Commands.BaseCommands.OpenLink,
        (x) =>
        {
            // With shell execute the parameter is opened by whatever the system associates with
            // it, such as a browser for a URL.
            var _ps = new Process();
            try
            {
                _ps.StartInfo.UseShellExecute = true;
                _ps.StartInfo.FileName = x.ToString();
                _ps.Start();
            }
            catch (Exception e)
            {
                // Failures, including a null parameter whose ToString throws, are only written to
                // the console and never reach the caller.
                Console.WriteLine(e.Message);
            }
        },
        (x) => true);

    [CommandImplementation]
    private static ICommand m_SettingsCommandImplementation =
        new RoutedCommandModel<object>(
        ApplicationModel.Definitions.Commands.BaseCommands.Settings,
        (async (x) =>
        {
            var dialog = SettingsDialog.Create();
            // The dialog starts from the current settings; the returned settings are merged into
            // them and saved before the colour theme is reapplied.
            dialog.Set(SettingsService.Current.Settings);
            Settings settings = await dialog.ShowAsync(GT._("Settings")).OnResult();
            SettingsService.Current.Settings.Update(settings);
            SettingsService.Current.SaveSettings();

            await RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.ApplyColorTheme.InvokeIfCan(null);

        }),
        (x) => true);
    
    [CommandImplementation]
    private static ICommand m_StartDebuggingCommandImplementation =
        new RoutedCommandModel<object>(
        ApplicationModel.Definitions.Commands.BaseCommands.StartDebugging,
        async x =>
        {
            // Delegates to SwitchEditingContext, so the switch to RemoteDebug is subject to that
            // command's own checks and cancellation.
            await ApplicationModel.Definitions.Commands.BaseCommands.SwitchEditingContext.InvokeIfCan(EditingModes.RemoteDebug);
        },
        x =>
        {
            // Enabled only from Default mode, under the same command-manager condition that
            // SwitchEditingContext checks, and only if that command would accept RemoteDebug.
            if (EditingModes.Default.IsCurrent())
            {
                if ((GlobalContext.CommandManager.IsInternalContext() || (!GlobalContext.CommandManager.IsActiveAnyCommand())))
                    return ApplicationModel.Definitions.Commands.BaseCommands.SwitchEditingContext.CanInvoke(EditingModes.RemoteDebug);
            }
            return false;
        });
    
    [CommandImplementation]
    private static ICommand m_StopDebuggingCommandImplementation =
        new RoutedCommandModel<object>(
        ApplicationModel.Definitions.Commands.BaseCommands.StopDebugging,
        async x =>
        {
            await ApplicationModel.Definitions.Commands.BaseCommands.SwitchEditingContext.InvokeIfCan(EditingModes.Default);
        },
        x  =>
        {
            // Mirrors StartDebugging: enabled only while RemoteDebug is current and
            // SwitchEditingContext would accept Default.
            if (EditingModes.RemoteDebug.IsCurrent())
            {
                if ( (GlobalContext.CommandManager.IsInternalContext() || (!GlobalContext.CommandManager.IsActiveAnyCommand())))
                    return ApplicationModel.Definitions.Commands.BaseCommands.SwitchEditingContext.CanInvoke(EditingModes.Default);
            }
            return false;
        });
        

    [CommandImplementation]
    private static ICommand m_MoveUpCommandImplementation =
        new RoutedCommandModel<object>(
        ApplicationModel.Definitions.Commands.BaseCommands.MoveUp,
        x =>
        {
            using (new InternalActivityContext())
            {
                // Implementations are tried in the order the contract returns them; the first that
                // accepts the parameter runs, and if none does nothing happens.
                ICommand? impl = MoveUpDownCommandContract.GetMoveUpImplementations().FirstOrDefault(impl => impl.CanExecute(x));
                impl?.Execute(x);
            }
        },
        x => MoveUpDownCommandContract.GetMoveUpImplementations().Any(impl => impl.CanExecute(x)));

    [CommandImplementation]
    private static ICommand m_MoveDownCommandImplementation =
        new RoutedCommandModel<object>(
        ApplicationModel.Definitions.Commands.BaseCommands.MoveDown,
        x =>
        {
            using (new InternalActivityContext())
            {
                // Same dispatch as MoveUp, using the move-down implementations inside an internal
                // activity context.
                ICommand? impl = MoveUpDownCommandContract.GetMoveDownImplementations().FirstOrDefault(impl => impl.CanExecute(x));
                impl?.Execute(x);
            }
        },
        x => MoveUpDownCommandContract.GetMoveDownImplementations().Any(impl => impl.CanExecute(x)));
}
