/*
 * Lookup actions that keep the GUI in step with the global lookup collections. Newly added
 * solution items are adapted into a document context. Selection changes rebuild the PropertyView
 * editor through a deferred, coalesced UI post. Removing an item closes its editors, and adding or
 * removing an editor adds or removes its view model in the matching region. New dialogs are shown
 * either at once or by a post to the UI context.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
    using System.Windows;
	using System.ComponentModel.Composition;
	using Microsoft.Practices.Composite.Presentation.Events;
	using Microsoft.Practices.Composite.Regions;

	using RALROVO.ApplicationModel;
	using RALROVO.ApplicationModel.Data;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.Lookup;
	using RALROVO.ApplicationModel.View;
	using RALROVO.ApplicationModel.View.Dialog;
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.Compiler;
	using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
	using RALROVO.SharkPLC.IDE.Definitions.Tasks;
	using RALROVO.SharkPLC.ImageParser;
	using RALROVO.SharkPLC.ImageParser.Utilities;

	internal static partial class SolutionEventHandlers
	{
		/// <summary>
		/// Runs when items are added to the solution_items lookup, so each new item is registered
		/// with a document context.
		/// </summary>
		[LookupAction("solution_items", "adapt new items")]
        private static readonly LookupAction<Item> m_AdaptNewItems =
            ( x, args ) =>
				{
				    if ( args.NewItems == null )
				        return;

					foreach ( Item newitem in args.NewItems )
                    {
                        // An item that carries its own context adapts itself into it; otherwise
                        // the context comes from its parents.
                        if (newitem is IDocumentContextAware)
                        {
                            ((IDocumentContextAware)newitem).Context.AdaptDocumentPart((object)newitem);
                        }
                        else
                        {
                            // no IDocument part but context needed
                            var parentContext =
                            newitem.Parents().Select(parent => ItemProperties.DocumentContext.Get(parent)).FirstOrDefault(context => context != null) ??
                            newitem.Parents().OfType<IDocumentContextAware>().Select(parent => parent.Context).FirstOrDefault();

                            // The context is taken first from the DocumentContext property of the
                            // parents, in Parents() order, then from the first
                            // IDocumentContextAware parent. It is used without a null check, so
                            // some parent must supply one.
                            parentContext.AdaptDocumentPart((object)newitem);
                        }
                    }
				};

		/////////////////////////////////////////////////////////////////////////////////////////

		[LookupAction("ISelectable", "update property view ..")]
        private static LookupAction<object> m_SelectableLookupAction =
			( x, args ) =>
				{
				    // While a posted update is pending, further selection notifications are
				    // dropped. Many changes in a row therefore yield one property view rebuild.
				    if ( m_Updating)
				    {
                        return;
				    }

					m_Updating = true;

					GlobalContext.UIContext.Post(_ =>
						{
							// The flag is cleared before the work starts, so a selection change
							// made during the rebuild schedules a new update.
							m_Updating = false;

							// x is only enumerated here, when the posted callback runs, so it
							// reflects the selection at that time and not at notification time.
							var lx = x.Where( y => MetadataProperties.EditableInPropertyGrid.Get( y.GetType() ) ).ToArray();
							// With nothing editable selected, the property view is left unchanged
							// only when all of these hold: no IDocument is in the IContext lookup,
							// no IContext object is editable, and a SolutionDocument is loaded. In
							// every other case the code falls through and opens an editor for the
							// empty array.
							if ( lx.Length == 0 )
							{
								if ( GlobalContext.LookupManager.GlobalLookup[ "IContext" ].OfType<IDocument>().FirstOrDefault() == null )
								{
									var anySupported = GlobalContext.LookupManager.GlobalLookup[ "IContext" ]
										.Any( xx => MetadataProperties.EditableInPropertyGrid.Get( xx.GetType() ) );
									if ( anySupported )
									{
										// unselecting view since its context activated
									}
									else
									{
										var solution = GlobalContext.LookupManager.GlobalLookup[ "IDocument" ].OfType<SolutionDocument>().FirstOrDefault();
										if ( solution != null )
										{
                                            return;
										}
									}
								}
							}

							var regionManager = GlobalContext.RegionManager;

							using ( new LookupTransactionContext( GlobalContext.LookupManager.GlobalLookup ) )
							{
								// Nothing happens unless a PropertyView region is registered.
								if ( regionManager.Regions.ContainsRegionWithName( "PropertyView" ) )
								{
									var found = false;
                                    // The editor lookup is copied first because disposing editors
                                    // inside the loop changes that lookup.
                                    foreach (Editor editor in GlobalContext.LookupManager.GlobalLookup[ "editor" ].ToArray() )
                                    {
										// Editors in the PropertyView region whose Document is not
										// lx are disposed. A new propertyeditor is opened for lx
										// unless a matching one was found.
										if ( editor.Document == lx && editor.RegionName == "PropertyView" )
											found = true;
										else if ( editor.RegionName == "PropertyView" && editor.Document != lx )
											editor.Dispose();
                                    }
                                    if (!found && lx != null)
										Editor.Open( ViewsManager.GetView( "propertyeditor", lx ), lx, region: "PropertyView" );
								}
							}

						}, 0 );
				};

        /////////////////////////////////////////////////////////////////////////////////////////

        [LookupAction("solution_items", "close removed item's view ..")]
        private static LookupAction<Item> m_ItemLookupAction =
        ( x, args ) =>
            {
                var regionManager = GlobalContext.RegionManager;
                // The transaction groups all the editor disposals caused by one removal batch.
                GlobalContext.LookupManager.GlobalLookup.StartTransaction();
                if (args.OldItems != null)
                    foreach (Item oi in args.OldItems)
                    {
                        // The item's document is used, or the item itself when it has none, so
                        // editors opened on either one are closed.
                        var document = oi.GetDocument() ?? oi;
                        // The editor list is copied before the loop because Dispose changes the
                        // editor lookup.
                        foreach (var editor in GlobalContext.LookupManager.GlobalLookup["editor"].ToArray().OfType<Editor>().Where(editor => editor.Document == document).ToArray())
                        {
                            editor.Dispose();
                        }
                    }
                GlobalContext.LookupManager.GlobalLookup.StopTransaction();
            };

        /////////////////////////////////////////////////////////////////////////////////////////

        [LookupAction("editor", false)]
        private static LookupAction<Editor> m_EditorLookupAction =
			( x, args ) =>
				{
					// GUI IMPLEMETNATION
					var regionManager = GlobalContext.RegionManager;
					// Removals are handled before additions. Editors whose region name is not
					// registered are skipped on both sides, so their view model never enters any
					// region.
					if ( args.OldItems != null )
						foreach ( Editor ed in args.OldItems )
							if ( regionManager.Regions.ContainsRegionWithName( ed.RegionName ) )
								regionManager.Regions[ ed.RegionName ].Remove( ed.ViewModel );

					if ( args.NewItems != null )
						foreach ( Editor ed in args.NewItems )
							if ( regionManager.Regions.ContainsRegionWithName( ed.RegionName ) )
								regionManager.Regions[ ed.RegionName ].Add( ed.ViewModel );
				};

        /////////////////////////////////////////////////////////////////////////////////////////

        [LookupAction("IDialog", false)]
        private static LookupAction<IDialogLogic> m_DialogLookupAction =
	        ( x, args ) =>
		        {
					// Only DialogRoot entries are shown; any other IDialogLogic added here is
					// ignored.
					if (args.NewItems == null)
					    return;

					// Dialogs flagged InvokeDirectly are shown at once, inside this lookup
					// notification. The rest are posted to the UI context and shown later as one
					// batch.
					var invDirectly = args.NewItems.OfType<DialogRoot>().Where(dd => dd.InvokeDirectly).ToArray();
			        var invInCtx = args.NewItems.OfType<DialogRoot>().Except(invDirectly).ToArray();
                
			        // The posted batch is queued before the direct dialogs are shown, and it runs
			        // when the UI context processes posted work.
			        if (invInCtx.Length > 0)
						GlobalContext.UIContext.Post(_toBePosted =>ShowDialog((IEnumerable<DialogRoot>)_toBePosted), invInCtx);

					// ShowDialog blocks on each window in turn, so direct dialogs are shown one
					// after another.
					if (invDirectly.Length > 0)
				        ShowDialog( invDirectly );
				};

        /////////////////////////////////////////////////////////////////////////////////////////
    }
}
