/*
 * Turns changes to the solution_items lookup into solution lifetime events and reacts to them.
 * ItemsLifetime publishes ItemRemovedEvent for each removed item. Until a solution is loaded, it
 * publishes ItemAddedEvent only for a SolutionDocument and then sets m_SolutionLoaded.
 * SolutionLifetimeLoadEvent reacts by publishing SolutionLoadedEvent and then replaying
 * ItemAddedEvent for every item already in the lookup. Other subscribers derive project loaded and
 * closed events, load sub-items and document parts, check hardware, set up the property grid and
 * clear caches on close.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Remoting.Contexts;
    using System.Threading;
    using System.Windows;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Data;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Core;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.ExecutableImage;
    using RALROVO.SharkPLC.Compiler;
    using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;
    using RALROVO.SharkPLC.IDE.Infrastructure.Service;
    using Microsoft.Practices.Composite.Presentation.Events;
    using RALROVO.SharkPLC.ImageParser;

    internal static partial class SolutionEventHandlers
    {
        /// <summary>
        /// Builds the hardware prototype check bundle for the loaded solution and awaits it on the
        /// UI thread, using the current command token.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable CheckHwDeviceStatus =
            Definitions.Events.SolutionEvents.SolutionLoadedEvent
                .Subscribe(
                    async solutionDocument =>
                    {
                        await CheckHwPrototypesTask.CheckHwBundle.Build(new TaskBundleParameters(CommandContext.CurrentToken), solutionDocument).Start();
                    },
                    ThreadOption.UIThread);

        /////////////////////////////////////////////////////////////////////////////////////////

        [EventSubscription]
        public static readonly IDisposable InitPropertyGridAfterSolutionLoaded =
            Definitions.Events.SolutionEvents.SolutionLoadedEvent
                .Subscribe(solutionDocument =>
                {
                    // Applies the category auto-expansion setting each time a solution is loaded,
                    // so a changed setting takes effect on the next load.
                    ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.SetCategoryAutoExpansion(SettingsService.Current.Settings.PropertyGridCategoryAutoExpansion);
                },
                    ThreadOption.UIThread);

        /// <summary>
        /// Runs for every added item, including the replayed ones. It loads the item's sub-item
        /// files and attaches them as children.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable ItemPostLoadStuff =
            Definitions.Events.SolutionEvents.ItemAddedEvent
                .Subscribe(x =>
                {
                    // di stays null when the item has no definition stream, and the sub-paths are
                    // then used as given.
                    DirectoryInfo di = null;
                    if (ItemProperties.DefinitionStreamPathProperty.IsDefinedFor(x))
                    {
                        var sp = ItemProperties.DefinitionStreamPathProperty.Get(x);
                        // A definition stream path that is defined but null is treated as an
                        // error. The directory itself comes from a separate property.
                        if( sp == null) { throw new ApplicationException(); }
                        di = new DirectoryInfo(ItemProperties.DefinitionStreamDirectoryProperty.Get(x));
                    }
                    if (ItemProperties.SubItemsPathsProperty.IsDefinedFor(x))
		            {
			            var subpaths = ItemProperties.SubItemsPathsProperty.Get(x);
			            if (subpaths != null)
			            {
                            // Each file's type id is found by matching "." plus a description's
                            // FileExtension, ignoring case. For example, FileExtension "abc"
                            // matches a file named x.ABC. A file with no match gets the default
                            // from FirstOrDefault.
                            Tasks.LoadTask.InvokeLoadMany(default(CancellationToken),
                                    typeof(Item),
                                    (fi) => SolutionImports.Current.ProjectTypeDescriptions.Where(d => ("."+d.FileExtension).Equals(fi.Extension, StringComparison.InvariantCultureIgnoreCase)).Select( d => d.TypeId).FirstOrDefault(),
                                    "http://dev.jalmedor.eu/shark-ide-2",
                                    subpaths.Select(sp => di == null ? sp : di.GetFileInfo(sp).FullName).ToArray()).
                                    AsActivity()
                                .ContinueInContextPost(
                                tb =>
                                {
                                    // The continuation is posted back to the UI context. The
                                    // loaded items are added as children inside one lookup
                                    // transaction, which in turn feeds them through ItemsLifetime.
                                    var taskBundle = tb.TaskBundle;
                                    using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                                    {
                                        x.Children.AddRange(taskBundle.Result);
                                    }
                                });
                        }
                    }
                });

        /// <summary>
        /// Runs on a background thread and loads standalone parts for items that have them, a
        /// document stream path or a persistent document.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable DocumentAndPersistentPartLoad =
            Definitions.Events.SolutionEvents.ItemAddedEvent
                .Subscribe(async x =>
                {
                    if (MetadataProperties.StandaloneParts.Get( x ).Length > 0  ||
						ItemProperties.DocumentStreamPathProperty.IsDefinedFor( x ) ||
                        ItemProperties.DocumentProperty.Get( x ) is IPersistentDocument)
					{
                        await LoadDocumentsTask.InvokeLoadStandaloneParts( default(CancellationToken), x ).AsActivity().ConfigureAwait().Post();
                        // ItemPartsLoadedEvent is published only after the part loading has been
                        // awaited.
                        Events.SolutionEvents.ItemPartsLoadedEvent.Publish(x);
                    }
                },
                    ThreadOption.BackgroundThread);

        /// <summary>
        /// The filter allows only a solution item removed while a solution is loaded. The cast
        /// assumes such an item is a SolutionDocument.
        /// </summary>
        [EventSubscription]
	  public static readonly IDisposable SolutionLifetimeCloseEvent =
			Events.SolutionEvents.ItemRemovedEvent
			.Subscribe(
				x =>
				{
					Events.SolutionEvents.SolutionClosedEvent.Publish( (SolutionDocument)x);
				},
				ThreadOption.UIThread,
				filter: x => m_SolutionLoaded && x.IsItem("solution") );

		/// <summary>
		/// Clears the external image cache whenever a solution closes.
		/// </summary>
		[EventSubscription]
		public static readonly IDisposable CleanupAfterSolutionClose =
			Definitions.Events.SolutionEvents.SolutionClosedEvent
			.Subscribe(
				x =>
				{
					// close all caches

					// close image cache
					ExternalImageCache.Clear();
					
				},
				ThreadOption.UIThread);

		///////////////////////////////////////////////////////////////////////////////////

		[EventSubscription]
		public static readonly IDisposable SolutionLifetimeLoadEvent =
			Events.SolutionEvents.ItemAddedEvent
			.Subscribe(
                x =>
				{
					// Reached for the SolutionDocument that ItemsLifetime publishes before it sets
					// m_SolutionLoaded; the cast relies on that.
					Events.SolutionEvents.SolutionLoadedEvent.Publish( (SolutionDocument)x );

                    // publishing added event to all loaded items after successfully loaded and inited project
                    foreach (var li in GlobalContext.LookupManager.GlobalLookup[ "solution_items" ].OfType<Item>() )
                    {
                        // Items added before the solution counted as loaded were not published by
                        // ItemsLifetime, so they receive ItemAddedEvent here. Their project and
                        // loading handlers run only now.
                        if (!(li is SolutionDocument))
                        {
                            Events.SolutionEvents.ItemAddedEvent.Publish(li);
                        }
                    }
                }, ThreadOption.UIThread, filter: x => !m_SolutionLoaded);

		/////////////////////////////////////////////////////////////////////////////////////////

		[EventSubscription]
		public static readonly IDisposable ProjectLifetimeClosedEvent =
			Events.SolutionEvents.ItemRemovedEvent
			.Subscribe(
				x =>
				{
					Events.SolutionEvents.ProjectClosedEvent.Publish(x);
				},
				ThreadOption.UIThread,
				filter: x => x.IsItem("project") );

		/// <summary>
		/// Project events are derived purely from the item kind "project", with no check of
		/// m_SolutionLoaded.
		/// </summary>
		[EventSubscription]
		public static readonly IDisposable ProjectLifetimeLoadEvent =
			Events.SolutionEvents.ItemAddedEvent
			.Subscribe(
				x =>
				{
					Events.SolutionEvents.ProjectLoadedEvent.Publish(x);
				},
				ThreadOption.UIThread,
				filter: x => x.IsItem("project") );

		/////////////////////////////////////////////////////////////////////////////////////////

        [LookupAction( "solution_items", false )]
		private static LookupAction<Item> ItemsLifetime =
			( x, args ) =>
				{
                    // Registered for the solution_items lookup. Removals are handled before
                    // additions in the same notification.
                    if (args.OldItems != null)
                    {
                        // EVENT Item deletion !!!!!
                        foreach (var i in args.OldItems.OfType<Item>())
                        {
                            // Adding or removing an item that is still deserializing is treated as
                            // an error.
                            if (i.IsDeserializing)
                            {
                                throw new ApplicationException();
                            }
                            Events.SolutionEvents.ItemRemovedEvent.Publish(i);
                            if (i is SolutionDocument)
                            {
                                // The flag is cleared only after ItemRemovedEvent is published, so
                                // SolutionLifetimeCloseEvent's filter still sees a loaded
                                // solution. The cleared flag lets the next SolutionDocument start
                                // a new load.
                                m_SolutionLoaded = false;
                            }
                        }
                    }
                    // Before a solution is loaded, only SolutionDocument additions are published.
                    // Other items in the same batch wait for the replay in
                    // SolutionLifetimeLoadEvent.
                    if (!m_SolutionLoaded)
                    {
                        if (args.NewItems != null)
                        {
                            foreach (var i in args.NewItems.OfType<Item>())
                            {
                                if (i.IsDeserializing)
                                {
                                    throw new ApplicationException();
                                }
                                if (i is SolutionDocument)
                                {
                                    // EVENT item addition !!!!!
                                    Events.SolutionEvents.ItemAddedEvent.Publish(i);
                                    // Set after publishing, so SolutionLifetimeLoadEvent's filter,
                                    // which needs the flag to be false, accepts this
                                    // SolutionDocument.
                                    m_SolutionLoaded = true;
                                }
                            }
                        }
                    }
                    else
                        if (args.NewItems != null)
					        // EVENT item addition !!!!!
					        foreach (var i in args.NewItems.OfType<Item>())
					        {
						        if (i.IsDeserializing)
						        {
							        throw new ApplicationException();
						        }
						        // Once a solution is loaded, every added item gets ItemAddedEvent
						        // directly.
						        Events.SolutionEvents.ItemAddedEvent.Publish(i);
					        }
				};

	    /////////////////////////////////////////////////////////////////////////////////////////

		private static volatile bool m_Updating;
		/// <summary>
		/// Taken once, when the type is initialized.
		/// </summary>
		private static ApplicationModel.Infrastructure.Document.Factory m_Factory = ApplicationModel.Infrastructure.Document.Factory.Current;
		/// <summary>
		/// Written by ItemsLifetime and read by the filters of the lifetime subscriptions above.
		/// </summary>
		private static volatile bool m_SolutionLoaded;
    }
}
