/*
 * Handles solution close and load in the GUI. On close, it refreshes the main and context menus,
 * cleans up the property grid and empties the solution temp directory. On load, one handler
 * restores the active configuration while undo is off and then stamps the solution with the
 * current IDE version. A second handler opens the solution's editor view in the SolutionRegion.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	using System;
	using System.ComponentModel.Composition;
	using System.IO;
	using System.Linq;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.View;
	using RALROVO.Core.Collections;
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.Definitions.Commands;
	using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
	using RALROVO.SharkPLC.IDE.Infrastructure.Service;

    internal static partial class SolutionEventHandlers
	{
		/// <summary>
		/// Runs on SolutionClosedEvent, which SolutionLifetimeCloseEvent publishes when a loaded
		/// solution item is removed.
		/// </summary>
		[EventSubscription]
		private static readonly IDisposable CleanupGuiAfterSolutionClosed =
			Definitions.Events.SolutionEvents.SolutionClosedEvent
			.Subscribe( x =>
				{
					GlobalContext.MainMenu.UpdateAppearance();
					GlobalContext.ContextMenu.UpdateAppearance();

					ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.Cleanup();

                    // Only the contents of the temp directory are removed; the directory itself
                    // stays.
                    if (PathNames.SolutionTempPath.Exists)
                    {
						var tempDirectory = new DirectoryInfo(PathNames.SolutionTempPath.FullName);
						foreach (var f in tempDirectory.GetFiles())
						{
                            // Each delete failure is swallowed, so a file or folder that can't be
                            // removed doesn't stop the rest of the cleanup.
                            try { f.Delete(); }catch{}
						}
						foreach (var d in tempDirectory.GetDirectories())
						{
                            try { d.Delete(true); } catch { }
						}
                    }

				} );

		/////////////////////////////////////////////////////////////////////////////////////////

        [EventSubscription]
        public static readonly IDisposable IdeRestoreStateAfterSolutionLoaded =
            Definitions.Events.SolutionEvents.SolutionLoadedEvent
                .Subscribe(async solution =>
                {
                    // Undo is off while the active configuration is restored, so
                    // restoring does not mark the solution modified.
                    var ctx = (SolutionDocumentContext)solution.Context;
                    ctx.AllowUndo = false;

                    // The first configuration item marked as the active configuration root wins;
                    // any others are ignored.
                    var activeConfigRoot = solution.DescendantsAndSelf().OfType<Item>().WhereIsItem("configuration").Where(i => i.GetIsActiveConfigurationRoot()).FirstOrDefault();
                    if (activeConfigRoot != null)
                        await activeConfigRoot.Invoke(SolutionItemCommands.SetActiveConfiguration);
                    else
                    {
                        // With no marked root, SetActiveConfiguration is invoked in turn on each
                        // configuration item whose parent is a deploy item, in the order of the
                        // solution_items lookup.
                        foreach (var li in GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>())
                        {
                            if (li.Parent.IsItem("deploy") && li.IsItem("configuration"))
                            {
                                await li.Invoke(SolutionItemCommands.SetActiveConfiguration);
                            }
                        }
                    }

                    // Undo is switched back on only after this await completes, so work it waits
                    // for also runs with undo off.
                    await CommandContext.Current.AttachConfigureAwait();
                    ctx.AllowUndo = true;

                    // set solution ! version
                    ItemProperties.IdeVersionProperty.Set(solution, IdeVersion.GetVersion_CurrentIde());
                });

        /////////////////////////////////////////////////////////////////////////////////////////

        [EventSubscription]
        public static readonly IDisposable IdeRestoreStateAfterSolutionLoaded2 =
            Definitions.Events.SolutionEvents.SolutionLoadedEvent
                .Subscribe(solutionDocument =>
                {
                    // Opens the view that ViewsManager returns for "editor" on the solution
                    // document, placed in the SolutionRegion.
                    Editor.Open(ViewsManager.GetView("editor", solutionDocument), solutionDocument, region: "SolutionRegion");
                });
	}
}
