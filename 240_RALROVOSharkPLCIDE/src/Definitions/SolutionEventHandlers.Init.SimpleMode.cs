/*
 * Keeps the IDE's GUI mode and window title in step with a solution's simple-mode flag. Loading a
 * flagged solution switches to simple mode, picks an active configuration and then follows later
 * changes to the flag. Closing a solution returns to normal mode. Each GUI mode change appends "
 * (Simple)" to the main window title or strips it. The three subscriptions are held in static
 * fields marked [EventSubscription].
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using System.ComponentModel.Design;
using System;
using System.Linq;
using System.Windows;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.ApplicationModel.Data;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal static class SolutionEventHandlersInitSimpleMode
	{

        [EventSubscription]
        public static readonly IDisposable SetupTitleOnModeChange = ApplicationEvents.EditingModeChangedEvent
				.Subscribe(async (change) =>
				{
					// Moves onto the UI context before touching the main window.
					await GlobalContext.UIContext.MoveInto();
                    
					if (Application.Current != null && Application.Current.MainWindow != null)
					{
                        // Item2 is the mode being entered and Item1 the mode being left. For
                        // example, Normal to Simple appends the suffix, and Simple to Normal
                        // removes it.
                        if (GuiModesSimpleMode.SimpleMode.Equals(change.Item2))
                        {
                            Application.Current.MainWindow.Title += GT._(" (Simple)");
                        }
                        else if(GuiModesSimpleMode.SimpleMode.Equals(change.Item1))
                        {
                            // Replace strips every occurrence of the translated suffix, not only
                            // the last one.
                            Application.Current.MainWindow.Title = Application.Current.MainWindow.Title.Replace(GT._(" (Simple)"), "");
                        }
                    }
				});


        [EventSubscription]
        public static readonly IDisposable IdeRestoreStateAfterSolutionLoaded =
				SolutionEvents.SolutionLoadedEvent.Subscribe(async solution =>
				{
                    if (CommandContext.Current != null)
                    {
                        // Joins the current command context only when there is one.
                        await CommandContext.Current.AttachConfigureAwait();
                    }
                    // Solutions without the flag are left in whatever mode is current, and they
                    // get no change handler.
                    if (solution.Get(SolutionPropertiesSimpleMode.IsInSimpleMode))
                    {
                        

                        GlobalContext.ModeManager.SetGuiMode(GuiModesSimpleMode.SimpleMode);

                        // setz active configuration auf das was im deploy als root item steht
                        var defaultConfig = solution.DescendantsAndSelf().OfType<Item>().WhereIsItem("configuration")
                                .Where(i => i.GetIsActiveConfigurationRoot())
                                .FirstOrDefault();
                        // If no configuration is marked as the active root, the fallback is the
                        // configuration named "dev", then the first configuration found. If the
                        // solution has none, the active configuration is left unchanged.
                        if (defaultConfig != null)
                        {
                            defaultConfig.Invoke(SolutionItemCommands.SetActiveConfiguration);
                        }
                        else
                        {
                            var dev = solution.DescendantsAndSelf().OfType<Item>().WhereIsItem("configuration")
                                .Where(c => c.GetName() == "dev")
                                .FirstOrDefault();
                            if (dev == null)
                            {
                                dev = solution.DescendantsAndSelf().OfType<Item>().WhereIsItem("configuration").FirstOrDefault();
                            }
                            if (dev != null)
                            {
                                dev.Invoke(SolutionItemCommands.SetActiveConfiguration);
                            }
                        }

                        // Registered on every load of a flagged solution. It ignores all other
                        // properties and maps the flag to simple or normal GUI mode as it is
                        // toggled.
                        solution.PropertyChanged += (sender, args) =>
                        {
                            if (args.PropertyName != SolutionPropertiesSimpleMode.IsInSimpleMode.Name)
                            {
                                return;
                            }
                            if (sender.Get(SolutionPropertiesSimpleMode.IsInSimpleMode))
                            {
                                GlobalContext.ModeManager.SetGuiMode(GuiModesSimpleMode.SimpleMode);
                            }
                            else 
                            {
                                GlobalContext.ModeManager.SetGuiMode(GuiModes.NormalMode);
                            }
                        };
                    }
                });


        [EventSubscription]
        public static readonly IDisposable IdeRestoreStateAfterSolutionClosed =
				SolutionEvents.SolutionClosedEvent.Subscribe(async solution =>
				{
                    await GlobalContext.UIContext.MoveInto();
                    // Resets to normal mode on every close, whether or not the solution was in
                    // simple mode.
                    GlobalContext.ModeManager.SetGuiMode(GuiModes.NormalMode);
				});

	}
}
