/*
 * Provides the command handlers that move the IDE between the default editing mode and HMI
 * commissioning mode. Start and Stop do not open or close anything themselves; each asks the
 * shared SwitchEditingContext command to switch to the target mode. The switch handler does the
 * actual work for those two transitions. Entering commissioning opens a session on each chosen
 * controller, gives it an overlay icon and publishes a Start event listing those controllers.
 * Leaving commissioning closes every open session and publishes a Stop event listing the
 * controllers whose sessions were closed.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static RALROVO.Controls.Wpf.BitmapCache;
using static RALROVO.SharkPLC.IDE.Definitions.EditingModes;
using static RALROVO.SharkPLC.IDE.Definitions.ItemProperties;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Behavior
{
    internal static class CommandImplHmiCommissioning
    {
        /// <summary>
        /// Marks a controller in the UI as taking part in commissioning by setting a cached bitmap
        /// as its overlay icon.
        /// </summary>
        private static void SetOverlayIcon(Item controller)
        {
            var overlay = GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Unknown_16_Enabled.png", default(BitmapCachingOptions), true);
            OverlayIconProperty.Set(controller, overlay);
        }

        [CommandImplementation]
        internal static readonly ICommand s_StartCommunicationCommandImplementation = new RoutedCommandModel<object>(HmiCommissioningCommands.StartCommunication, async delegate
        {
            await BaseCommands.SwitchEditingContext.InvokeIfCan(HmiCommissioning).ConfigureAwait().Post();
        }, delegate
        {
            // Start is only enabled in the default mode, when no other command is running (unless
            // this runs in an internal context), and when the switch command would accept the
            // commissioning target.
            return ModeManagerExtensions.IsCurrent(Default) && (GlobalContext.CommandManager.IsInternalContext() || !GlobalContext.CommandManager.IsActiveAnyCommand()) && BaseCommands.SwitchEditingContext.CanInvoke(HmiCommissioning);
        });

        [CommandImplementation]
        internal static readonly ICommand s_StopCommunicationCommandImplementation = new RoutedCommandModel<object>(HmiCommissioningCommands.StopCommunication, async delegate
        {
            await BaseCommands.SwitchEditingContext.InvokeIfCan(Default).ConfigureAwait().Post();
        }, delegate
        {
            // Mirrors the Start condition: it must be in commissioning mode, and the switch
            // command must accept a return to the default mode.
            return ModeManagerExtensions.IsCurrent(HmiCommissioning) && (GlobalContext.CommandManager.IsInternalContext() || !GlobalContext.CommandManager.IsActiveAnyCommand()) && BaseCommands.SwitchEditingContext.CanInvoke(Default);
        });

        [CommandImplementation]
        internal static readonly ICommand s_SwitchEditingContextCommandImplementation = new RoutedCommandModel<ModeIdentity>(BaseCommands.SwitchEditingContext, async delegate (ModeIdentity switchTo)
        {
            // Controllers are ordered by name, so the dialog lists them in that order and the
            // single-controller branch takes the only entry.
            var controllers = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>().OrderBy(c => c.GetName()).ToArray();

            if (ModeManagerExtensions.IsCurrent(HmiCommissioning) && switchTo == Default)
            {
                // Pairs each controller with its commissioning session and drops controllers that
                // have none, so only open sessions get closed and reported.
                var sessions = controllers.Select(c => (c, ControllerPropertiesHmiCommissioning.HmiCommissioningSession.Get(c))).Where(t => t.Item2 != null).ToArray();

                // Closes all sessions concurrently and waits until every close has finished before
                // the Stop event is published.
                await Task.WhenAll(sessions.Select(t => t.Item2.CloseAsyncSafe()))
                          .AsActivity()
                          .ConfigureAwait()
                          .Post();

                var e = (HmiCommissioningMode.Stop, sessions.Select(c => c.Item1).ToArray());

                HmiCommissioningEvents.HmiCommissioningEvent.Publish(e);
            }
            else if (ModeManagerExtensions.IsCurrent(Default) && switchTo == HmiCommissioning)
            {
                // With several controllers, the user chooses which ones to use, and all of them
                // start out selected.
                if (controllers.Length > 1)
                {
                    var dialogResult = await new SelectControllersDialog(new SelectControllersResult() { DeployItems = controllers.Select(c => new SelectControllersResultItem(c, true)).ToArray() }).ShowAsync(GT._("Select controllers to use in commissioning")).OnResult();

                    foreach (var selectControllersResultItem in dialogResult.DeployItems)
                    {
                        // A selected controller gets a session and the overlay icon; an unselected
                        // one has its overlay cleared, so an icon left from an earlier run does
                        // not remain.
                        if (selectControllersResultItem.IncludeInDebug)
                        {
                            HmiCommissioningSession.Open(selectControllersResultItem.Controller);
                            SetOverlayIcon(selectControllersResultItem.Controller);
                            continue;
                        }
                        OverlayIconProperty.Set(selectControllersResultItem.Controller, null);
                    }

                    var i = dialogResult.DeployItems.Where(d => d.IncludeInDebug).Select(d => d.Controller).ToArray();
                    var e = (HmiCommissioningMode.Start, i);

                    HmiCommissioningEvents.HmiCommissioningEvent.Publish(e);
                }
                else
                {
                    // Indexing is safe here because CanInvoke refuses a switch to commissioning
                    // when the controller lookup is empty.
                    var first = controllers[0];
                    HmiCommissioningSession.Open(first);

                    SetOverlayIcon(first);

                    var e = (HmiCommissioningMode.Start, new[] { first });

                    HmiCommissioningEvents.HmiCommissioningEvent.Publish(e);
                }
            }
        }, delegate (ModeIdentity mode)
        {
            // Because && binds tighter than ||, any target other than these two modes is always
            // allowed, while a switch to either mode needs at least one controller.
            return mode != Default && mode != HmiCommissioning || GlobalContext.LookupManager.GlobalLookup["controllers"].Any();
        });
    }
}
