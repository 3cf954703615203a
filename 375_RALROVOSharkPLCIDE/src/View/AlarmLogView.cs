/*
 * Presents a controller's alarm log document as an editor view model. On construction it copies
 * the document's Items into Children, one AlarmLogItemView per entry, and keeps that list in step
 * through a collection-changed handler. It also sets up a lookup that names the document as active
 * and this view as the selection, and registers four commands. Refresh asks the controller to
 * download the alarm log, Save exports the sorted children to a text file, and two sort commands
 * edit UserSort. When the controller item is removed, the matching editor is disposed. Dispose
 * takes the lookup back out of the UI context and releases subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.IO;
using System.Text;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Views.Alarms;
using RALROVO.Controls.Wpf;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.View
    {
    public partial class AlarmLogView : ModelViewModel<AlarmLogDocument>,
        IColumnProvider
        {
        public const string DataGridSessionKey = "AlarmLog";

        /// <summary>
        /// Display list that mirrors the document's Items, built in the constructor and then
        /// updated only by OnSourceChildrenCollectionChanged. The Save command exports from it and
        /// CollectionViewRefresh refreshes its default view.
        /// </summary>
        private ObservableCollectionImpl<AlarmLogItemView> m_Children;
        private AlarmLogDocument m_WrappedItem;
        /// <summary>
        /// Reference to the document's controller, taken once through GetRefSafe. It supplies the
        /// Name, drives the Refresh command and its enablement, and is matched against
        /// ItemRemovedEvent payloads.
        /// </summary>
        private ItemReference m_Controller;

        /// <summary>
        /// Handle returned when the collection-changed handler is attached to the document's Items.
        /// </summary>
        private IDisposable m_ChildrenSubscription;

        public string Id
            {
            get { return "ALARM_LOG"; }
            }

        public string Name
            {
            // The translated format is filled with the controller's name, so a controller named
            // "Main" gives "Main - Alarm Log" when no translation applies.
            get { return SH.Format( GT._("{0} - Alarm Log"), m_Controller.GetName() ); }
            }

        private BitmapSource m_Icon;

        public BitmapSource Icon
            {
            get
                {
                // The bitmap is loaded through BitmapCache on the first read only; later reads
                // return the value held in m_Icon.
                return m_Icon ?? ( m_Icon = BitmapCache.GetCreate( "pack://application:,,,/RALROVO.SharkPLC.IDE.HwTools;component/Resources/Images/alarmLog_16_enabled.png",
                                                                   BitmapCachingOptions.DownscaleToFullHD,
                                                                   true ) );
                }
            }

        /// <summary>
        /// Fixed to false, so the log view never reports itself as locked.
        /// </summary>
        public bool IsLocked
            {
            get { return false; }
            }

        /// <summary>
        /// Fixed to false, so the log view never reports unsaved changes.
        /// </summary>
        public bool HasChange
            {
            get { return false; }
            }

        public ObservableCollectionImpl<AlarmLogItemView> Children
            {
            get { return this.m_Children; }
            }

        public AlarmLogView( AlarmLogDocument wrappedItem )
            : base( "editor", wrappedItem )
            {
            this.m_WrappedItem = wrappedItem;
            this.m_Controller = wrappedItem.Controller.GetRefSafe();

            // Children start as a copy of the entries already in the document, in the same order.
            this.m_Children = new ObservableCollectionImpl<AlarmLogItemView>();
            foreach( AlarmLogItem i in this.m_WrappedItem.Items )
                {
                this.m_Children.Add( new AlarmLogItemView(i) );
                }

            // Attaches OnSourceChildrenCollectionChanged to the document's Items so later adds,
            // removals and resets reach Children. The returned handle is kept in
            // m_ChildrenSubscription.
            this.m_ChildrenSubscription = WeakExtensions.AddCollectionChangedHandler( wrappedItem.Items,
                                                                                      this.OnSourceChildrenCollectionChanged );

            #region Lookup

            // The factory lambda creates a CompositeLookup for this view model.
            this.m_Lookup = GlobalContext.LookupManager.GetLookup( this,
                                                                   x => new CompositeLookup(),
                                                                   true );

            // Publishes the document as the active document and a one-element array holding this
            // view as the selection. Other code sees these values once OnFocused adds the lookup
            // to the UI context.
            this.m_Lookup.SetValue( "ActiveDocument",
                                    wrappedItem );
            this.m_Lookup.SetValue( "ISelectable",
                                    new object[] { this } );

            #endregion

            #region Commands

            this.CommandList.AddRange( new ICommand[]
                                           {
                                               new RoutedCommandModel<object>( AlarmLogCommands.Refresh,
                                                                       x => {
                                                                            // The controller is re-resolved on every run. The
                                                                            // download is invoked only when the reference
                                                                            // resolves and the controller accepts
                                                                            // DownloadAlarmLog; otherwise nothing happens. The
                                                                            // command is enabled only while the reference
                                                                            // resolves.
                                                                            Item controller = this.m_Controller.GetElementSafe( null );
                                                                            if( controller != null  &&  controller.CanInvoke( ControllerCommands.DownloadAlarmLog, null ) )
                                                                                {
                                                                                controller.Invoke( ControllerCommands.DownloadAlarmLog, null );
                                                                                }
                                                                       },
                                                                       x => this.m_Controller.GetIsResolvedSafe() ),

                                               new RoutedCommandModel<object>( AlarmLogCommands.Save,
                                                                       async x => {
                                                                            // Suggests "<controller name>_AlarmLog.csv" in the
                                                                            // controller's nearest definition stream directory.
                                                                            // For example, controller "Main" in directory D
                                                                            // gives D\Main_AlarmLog.csv. Without a controller
                                                                            // the dialog gets a null path.
                                                                            string initialPath = null;
                                                                            Item controller = this.m_WrappedItem.Controller;
                                                                            if( controller != null )
                                                                                {
                                                                                string directory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get( controller );
                                                                                string controllerName = controller.GetName();
                                                                                initialPath = Path.Combine( directory, string.Format( "{0}_AlarmLog.csv", controllerName ) );
                                                                                }

                                                                            Option<ExportItemDialogResult> dialogResult;
                                                                            // Only the ResourceColumnDataGridRules among m_Rules
                                                                            // are offered as exportable columns. The dialog is
                                                                            // disposed as soon as ShowAsync completes, and only
                                                                            // a result with a value leads to any file being
                                                                            // written.
                                                                            using( ExportItemDialog dialog = new ExportItemDialog( GT._("Save AlarmLog"),
                                                                                                                                   initialPath,
                                                                                                                                   this.m_Rules.OfType<ResourceColumnDataGridRules>() ) )
                                                                                {
                                                                                dialogResult = await dialog.ShowAsync( GT._("Save AlarmLog"), null, null, false );
                                                                                }

                                                                            if( dialogResult.HasValue )
                                                                                {
                                                                                ExportItemDialogResult result = dialogResult.Value;
                                                                                // A sorted copy of Children is taken under
                                                                                // CurrentSort, so rows are written in the current
                                                                                // sort order rather than in list order.
                                                                                SortingList<AlarmLogItemView> sortedList = new SortingList<AlarmLogItemView>( this.CurrentSort, 4 );
                                                                                sortedList.AddRange( this.Children );
                                                                                string separator = result.ColumnSeparator.ToString() ?? "";
                                                                                // The header text is built at most once, and only
                                                                                // when the header or footer is requested; the same
                                                                                // text is reused as the footer.
                                                                                Lazy<string> header = new Lazy<string>( () => ExportItemTask.CreateHeader( dialogResult, separator ) );
                                                                                FileInfo file = null;
                                                                                // If no FileInfo can be made, file stays null and
                                                                                // PerformActionSafe receives that null.
                                                                                ExportItemDialog.TryGetFileInfo( result.OutputPath, out file );
                                                                                FileAccessLock.PerformActionSafe( file,
                                                                                                                  fs => {
                                                                                                                       if( fs != null )
                                                                                                                           {
                                                                                                                           // Rewinding and truncating the stream drops any
                                                                                                                           // earlier content, so a shorter export leaves no
                                                                                                                           // stale bytes at the end.
                                                                                                                           fs.Position = 0L;
                                                                                                                           fs.SetLength( 0L );
                                                                                                                           // Encoding.UTF8 makes the writer emit a UTF-8
                                                                                                                           // byte-order mark before the first line.
                                                                                                                           using( StreamWriter writer = new StreamWriter( fs, Encoding.UTF8 ) )
                                                                                                                               {
                                                                                                                               if( result.IncludeHeader )
                                                                                                                                   {
                                                                                                                                   writer.WriteLine( header.Value );
                                                                                                                                   }
                                                                                                                               foreach( AlarmLogItemView child in sortedList )
                                                                                                                                   {
                                                                                                                                   // Each row joins the cell strings of the selected
                                                                                                                                   // columns with the chosen separator. For example,
                                                                                                                                   // three columns and ";" give "a;b;c".
                                                                                                                                   writer.WriteLine( string.Join( separator,
                                                                                                                                                                  result.Columns.Select( r => CellStringFormat.GetCellStringFormat( r, child ) ).ToArray() ) );
                                                                                                                                   }
                                                                                                                               if( result.IncludeFooter )
                                                                                                                                   {
                                                                                                                                   writer.WriteLine( header.Value );
                                                                                                                                   }
                                                                                                                               }
                                                                                                                           }
                                                                                                                       else
                                                                                                                           {
                                                                                                                           // A null stream is reported as a missing file, using
                                                                                                                           // the user-friendly form of the path.
                                                                                                                           throw new FileNotFoundException( string.Empty, FilePathHelpers.GetUserFriendlyPath( file ) );
                                                                                                                           }
                                                                                                                  },
                                                                                                                  FileMode.Create,
                                                                                                                  FileAccess.Write,
                                                                                                                  FileShare.Inheritable,
                                                                                                                  GT._("Error during export of Item"),
                                                                                                                  ( option, e ) => {
                                                                                                                       // The error is rethrown with its original stack only
                                                                                                                       // when the handling option is Throw; any other
                                                                                                                       // option ends the export without rethrowing.
                                                                                                                       if( option == ExceptionHandlingOption.Throw )
                                                                                                                           {
                                                                                                                           ExceptionExtensions.ThrowPreserved( e );
                                                                                                                           }
                                                                                                                  } );
                                                                                }
                                                                       },
                                                                       x => this.m_Rules != null  &&  this.m_WrappedItem.Controller != null ),

                                               new RoutedCommandModel<object>( BaseCommands.Sort,
                                                                       x => RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(this.UserSort, x as SortBase),
                                                                       x => true ),

                                               new RoutedCommandModel<object>( BaseCommands.SortMultiselect,
                                                                       x => RALROVO.ApplicationModel.View.Sorting.Helper.SetSortMultiselect(this.UserSort, x as SortBase),
                                                                       x => true )
                                           } );

            #endregion

            #region Event Subscriptions

            // The filter lets through only removals whose payload is this view's controller
            // element. The handler runs on the UI thread, looks up the global "editor" entry whose
            // ViewModel is this instance, and disposes that editor if one is found.
            this.m_EditorLookupSubscription = SolutionEvents.ItemRemovedEvent.Subscribe( x => {
                                                                                             Editor editor = GlobalContext.LookupManager.GlobalLookup["editor"].OfType<Editor>().FirstOrDefault( e => e.ViewModel == this );
                                                                                             if( editor != null )
                                                                                                 {
                                                                                                 editor.Dispose();
                                                                                                 }
                                                                                         },
                                                                                         ThreadOption.UIThread,
                                                                                         x => ( this.m_Controller != null  &&  this.m_Controller.Element == x )
                                                                                        );

            #endregion

            // Registers this view model in its own contexts list.
            this.ContextsList.Add( this );
            }

        /// <summary>
        /// Mirrors changes of the document's Items into Children for the Add, Remove and Reset
        /// actions. Any other action leaves Children as it is.
        /// </summary>
        private void OnSourceChildrenCollectionChanged( INotifyCollectionChanged sender,
                                                        NotifyCollectionChangedEventArgs args )
            {
            if( args.Action == NotifyCollectionChangedAction.Add  &&  args.NewItems != null )
                {
                for( int i = 0;  i < args.NewItems.Count;  ++i )
                    {
                    // New entries are always appended to the end of Children, whatever index the
                    // source reports.
                    this.m_Children.Add( new AlarmLogItemView( (AlarmLogItem)args.NewItems[i] ) );
                    }
                }
            if( args.Action == NotifyCollectionChangedAction.Remove  &&  args.OldItems != null )
                {
                for( int i = 0;  i < args.OldItems.Count;  ++i )
                    {
                    // For each removed entry, only the first child whose wrapped item is Equal to
                    // it is removed. Two equal removed entries therefore remove two matching
                    // children, and an entry with no match removes nothing.
                    for( int j = 0;  j < this.m_Children.Count;  ++j )
                        {
                        if( this.m_Children[j].WrappedItem.Equals( (AlarmLogItem)args.OldItems[i] ) )
                            {
                            this.m_Children.RemoveAt(j);
                            break;
                            }
                        }
                    }
                }
            if( args.Action == NotifyCollectionChangedAction.Reset )
                {
                // A reset rebuilds Children completely from the document's current Items.
                this.m_Children.Clear();
                foreach( var x in this.WrappedItem.Items )
                    {
                    this.m_Children.Add( new AlarmLogItemView(x) );
                    }
                }
            }

        protected override void OnFocused()
            {
            // Reads the field into a local because Dispose can set m_Lookup to null at any time.
            LookupBase lookup = this.m_Lookup;
            if( lookup != null )
                {
                GlobalContext.LookupManager.UIContextLookup.AddChild( lookup );
                }
            }

        /// <summary>
        /// The column data is cleaned up first. The lookup is then swapped out atomically, so only
        /// one caller removes it from the UI context. Finally the document reference and the
        /// item-removed subscription are released.
        /// </summary>
        public void Dispose()
            {
            this.CleanupColumnData();

            LookupBase l = Interlocked.Exchange( ref this.m_Lookup,
                                                 null );
            if( l != null )
                {
                GlobalContext.LookupManager.UIContextLookup.RemoveChild( l );
                }

            this.m_WrappedItem = null;

            if( this.m_EditorLookupSubscription != null )
                {
                this.m_EditorLookupSubscription.Dispose();
                this.m_EditorLookupSubscription = null;
                }
            }

        #region IColumnProvider

        private DataGridSession m_DataGridSession;

        private LookupBase m_Lookup;

        private IDisposable m_ColumnDisposeCallback;

        private IDisposable m_EditorLookupSubscription;

        private IObservableEnumerable<SimpleDataGridColumnRules> m_Rules;

        public FilterBase CurrentFilter
            {
            get;
            private set;
            }

        public SortUnion UserSort
            {
            get;
            private set;
            }

        public SortUnion CurrentSort
            {
            get;
            private set;
            }

        /// <summary>
        /// Disposes the data grid session and the column callback when they are set. It also
        /// detaches this view's handlers from CurrentFilter and CurrentSort so they stop triggering
        /// refreshes.
        /// </summary>
        private void CleanupColumnData()
            {
            if( this.m_DataGridSession != null )
                {
                this.m_DataGridSession.Dispose();
                }
            if( this.m_ColumnDisposeCallback != null )
                {
                this.m_ColumnDisposeCallback.Dispose();
                }
            if( this.CurrentFilter != null )
                {
                this.CurrentFilter.PropertyChanged -= OnCurrentFilterPropertyChanged;
                }
            if( this.CurrentSort != null )
                {
                this.CurrentSort.PropertyChanged -= OnCurrentSortPropertyChanged;
                }
            }

        private void OnCurrentSortPropertyChanged( object sender, PropertyChangedEventArgs e )
            {
            // A change to the sort re-applies the view so rows are reordered.
            this.CollectionViewRefresh();
            }

        private void OnCurrentFilterPropertyChanged( object sender, PropertyChangedEventArgs e )
            {
            // A change to the filter re-applies the view so rows are shown or hidden again.
            this.CollectionViewRefresh();
            }

        private Tuple<object, IViewModel> TranslateIdataItem( object dataItem )
            {
            // Pairs the model entry with its view model. The data item must be an
            // AlarmLogItemView, or the cast throws.
            return new Tuple<object, IViewModel>( ( (AlarmLogItemView)dataItem ).WrappedItem, (IViewModel)dataItem );
            }

        private void CollectionViewRefresh()
            {
            // Refreshes the default collection view of Children, which is the one shared by every
            // binding that uses that collection's default view.
            CollectionViewSource.GetDefaultView( this.Children ).Refresh();
            }

        #endregion
        }
    }
