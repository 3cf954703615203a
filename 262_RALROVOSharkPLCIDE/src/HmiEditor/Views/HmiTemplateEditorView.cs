/*
 * View model for the HMI text template editor: it wraps one HmiTextTemplate, keeps a tree of
 * HmiTextMenuEntryView under a single root view, and exposes those rows as a flat list for a data
 * grid. Selection changes published to the lookup under ISelectable, and requests to refresh the
 * shared preview tool, both go through context floodgates instead of running inline. Memory
 * validator figures from the template are passed through with progress bar brushes, and are
 * re-announced when the template swaps its validator. The move, drop and paste operations turn
 * editor-level requests into drops on concrete entry views. Dispose detaches the lookup, nulls the
 * floodgates and releases the subscriptions.
 */
using RALROVO.AplicationModel.Hmi.Base;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Controls.Wpf.HmiDragAndDrop;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions;
using RALROVO.SharkPLC.IDE.HmiEditor.Resources;
using RALROVO.SharkPLC.IDE.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using Vma = RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextTemplateMemoryValidatorBase;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    public partial class HmiTemplateEditorView : ListViewModelBase<HmiTextMenuEntryView>, IFlatListView<HmiTextMenuEntryView>, IHmiDropTarget
    {
        public FilterBase CurrentFilter { get; private set; }
        public SortBase CurrentSort { get; private set; }

        public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
        {
            // Builds one DataGrid column per rule in m_ColumnRules, in array order, and gives each
            // rule a row adapter that passes the row itself as the view model; the columns are
            // created once per call and wrapped with AsObservable.
            return m_ColumnRules.Select(c => c.CreateColumn(view, r => Tuple.Create<object, IViewModel>(default(object), (IViewModel)r)).Item1).ToArray().AsObservable(false);
        }

        #region ColumnRules

        /// <summary>
        /// Each rule reads one string property of a row for its contains-filter, names that
        /// property as its ComparisonKey and carries a Priority; the four rules use 600, 400, 300
        /// and 200. The filter lambdas cast the row to HmiTextMenuEntryView.
        /// </summary>
        ResourceColumnDataGridRules ColumnRules_FormatForLcd = new ResourceColumnDataGridRules("HmiTemplateEditorView_FormatForLcd") {
            Filter = ContainFilter.Create<String>(entry => { return Tuple.Create((entry as HmiTextMenuEntryView).FormatForLcd, true); }),
            ComparisonKey = Tuple.Create("FormatForLcd"),
            Priority = 600
        };
        ResourceColumnDataGridRules ColumnRules_Variable = new ResourceColumnDataGridRules("HmiTemplateEditorView_Variable") {
            Filter = ContainFilter.Create<String>(entry => { return Tuple.Create((entry as HmiTextMenuEntryView).Variable, true); }),
            ComparisonKey = Tuple.Create("Variable"),
            Priority = 400
        };
        ResourceColumnDataGridRules ColumnRules_TextGadgetType = new ResourceColumnDataGridRules("HmiTemplateEditorView_TextGadgetType") {
            Filter = ContainFilter.Create<String>(entry => { return Tuple.Create((entry as HmiTextMenuEntryView).TextGadgetType, true); }),
            ComparisonKey = Tuple.Create("TextGadgetType"),
            Priority = 300
        };
        ResourceColumnDataGridRules ColumnRules_Plc = new ResourceColumnDataGridRules("HmiTemplateEditorView_Plc") {
            Filter = ContainFilter.Create<String>(entry => { return Tuple.Create((entry as HmiTextMenuEntryView).Plc, true); }),
            ComparisonKey = Tuple.Create("Plc"),
            Priority = 200
        };

        /// <summary>
        /// Rules that GetColumns turns into grid columns.
        /// </summary>
        ResourceColumnDataGridRules[] m_ColumnRules;

        /// <summary>
        /// Asks the default collection view over FlatView to refresh through DelayedRefresh with a
        /// delay argument of 200; the cast assumes that default view is a ListCollectionView.
        /// </summary>
        public void IssueViewCollRefresh()
        {
            (CollectionViewSource.GetDefaultView(FlatView) as ListCollectionView).DelayedRefresh(200);
        }

        #endregion

        public const String DefaultViewKey = "HMI_TEMPLATE_EDITOR_VIEW";

        HmiTextTemplate m_Template;
        LookupBase m_Lookup;
        /// <summary>
        /// Read and written only under m_LookupLock, together with m_Lookup, so OnFocused cannot
        /// re-attach the lookup once Dispose has detached it.
        /// </summary>
        bool m_IsDisposed = false;

        IDisposable m_LookupSubscription;
        /// <summary>
        /// Handle of the hook that re-raises Name; Dispose releases it.
        /// </summary>
        IDisposable m_NameSubscription;

        /// <summary>
        /// The first handle watches the template's MemoryValidator property; the second watches the
        /// current validator object and is replaced each time that property changes.
        /// </summary>
        IDisposable MemoryValidatorChangedSubscription;
        IDisposable MemoryValidatorSubscription;

        /// <summary>
        /// Flat list of entry views that FindNextEntry, FindNextEntryInSameDepth and
        /// CreatePreviewData search instead of walking the tree; InitChildren passes this view to
        /// the root view's AddSelfAndVisibleChildren when it is built.
        /// </summary>
        public IObservableList<HmiTextMenuEntryView> FlatView { get; private set; }

        static HmiTemplateEditorView()
        {
            // Runs once per type, before any instance, and registers the mapping from
            // HmiTextMenuEntry to HmiTextMenuEntryView under its view key.
            ViewsManager.RegisterView<HmiTextMenuEntry, HmiTextMenuEntryView>("HMI_TEMPLATE_EDITOR_TEXT_ENTRY_VIEW", null, true);
        }

        /// <summary>
        /// Setup order matters: the floodgates are created before InitializeLookup subscribes to
        /// ISelectable, because that handler skips its work while LookupUpdateHelper is null; the
        /// tree is built before the lookup and the columns.
        /// </summary>
        public HmiTemplateEditorView(HmiTextTemplate template) : base(true)
        {
            m_Template = template;
            var any = Template.RootMenuEntry.Children.Any();

            ParentInfo = new ParentInfo();

            this.InitializeFloodgates();

            this.InitializeTreeModelView();
            this.InitializeCommands();
            this.InitializeLookup();
            this.InitializeColumns();

            // Name reads through to the template's parent item, so a change of that item's name
            // property is re-raised here as Name.
            m_NameSubscription
                = template.ParentItem.AddPropertyChangedHandler(item => {
                    RaisePropertyChanged("Name");
                }, HmiTextTemplateItemProperties.NameProperty.Name);

            // When the template replaces its validator, every binding that reads the validator is
            // refreshed and the per-validator subscription is moved to the new object.
            MemoryValidatorChangedSubscription = m_Template.AddPropertyChangedHandler<HmiTextTemplate>(
                obj => {
                    RaisePropertyChanged("ShowAppHeap");
                    RaisePropertyChanged("ShowOsHeap");
                    RaisePropertyChanged("ShowRowCount");

                    RaisePropertyChanged("OsHeapMax");
                    RaisePropertyChanged("AppHeapMax");
                    RaisePropertyChanged("RowCountMax");
                    
                    InitMemoryValidatorSubscription();
                    return;
                },
                "MemoryValidator"
            );

            // Hooks the validator present at construction; later replacements are handled by the
            // handler above.
            this.InitMemoryValidatorSubscription();

            // Requests an initial preview with no specific entry; once the floodgate runs it,
            // CreatePreviewData falls back to the last selected row in FlatView.
            this.UpdateHmiPreview( null, false );
        }

        private void InitMemoryValidatorSubscription()
        {
            // Drops the subscription on the previous validator first, so at most one validator
            // forwards its changes to this view.
            if( MemoryValidatorSubscription != null ) {
                MemoryValidatorSubscription.Dispose();
                MemoryValidatorSubscription = null;
            }

            var mv = MemoryValidator;
            if( mv != null ) {
                // Every property change of the validator is re-raised under the same name, which
                // the pass-through properties below share; a change of one of the three Pct values
                // also re-raises the matching brush property, because each brush is computed from
                // its percentage.
                MemoryValidatorSubscription = mv.AddPropertyChangedHandler<Vma>(
                    ( obj, property ) => {
                        RaisePropertyChanged( property );
                        if( property == "AppHeapPct" ) {
                            RaisePropertyChanged( "AppHeapProgressBarColor" );
                        }
                        if( property == "OsHeapPct" ) {
                            RaisePropertyChanged( "OsHeapProgressBarColor" );
                        }
                        if( property == "RowCountPct" ) {
                            RaisePropertyChanged( "RowCountProgressBarColor" );
                        }
                    }, 
                    String.Empty
                );
            }
        }


        #region Floodgates

        /// <summary>
        /// Deferred runners for lookup and preview updates: callers hand an item to
        /// ProceedWhenPossible instead of calling the delegates directly. Dispose sets both to
        /// null, and every caller checks for null first.
        /// </summary>
        ContextFloodgateForSingleItem<IEnumerable<object>> LookupUpdateHelper;
        ContextFloodgateForSingleItem<WeakReferenceKey<HmiTextMenuEntryView>> HmiPreviewHelper;
        /// <summary>
        /// Serializes attaching m_Lookup to the UI-context lookup in OnFocused with detaching it in
        /// Dispose.
        /// </summary>
        object m_LookupLock = new object();

        /// <summary>
        /// Both helpers track the same two contexts: DragAndDropContext and the keyed activity
        /// context for the selectable adapter token.
        /// </summary>
        private void InitializeFloodgates()
        {
            LookupUpdateHelper = new ContextFloodgateForSingleItem<IEnumerable<object>>(LookupUpdateHelperDelegate);
            LookupUpdateHelper.TrackContext<DragAndDropContext>();
            LookupUpdateHelper.TrackContext<KeyedSingletonActivityContext>(ViewToViewModelAdapters.SelectableAdapterApplicationToken);

            HmiPreviewHelper = new ContextFloodgateForSingleItem<WeakReferenceKey<HmiTextMenuEntryView>>(HmiPreviewHelperDelegate);
            HmiPreviewHelper.TrackContext<DragAndDropContext>();
            HmiPreviewHelper.TrackContext<KeyedSingletonActivityContext>(ViewToViewModelAdapters.SelectableAdapterApplicationToken);
        }

        private void HmiPreviewHelperDelegate( WeakReferenceKey<HmiTextMenuEntryView> obj )
        {
            // The entry view is held by weak reference; if it has been collected before the update
            // runs, the preview takes the not-selected path, which picks the last selected row of
            // FlatView.
            if( obj.IsAlive ) {
                this._UpdateHmiPreview( obj.Target, true );
            }
            else {
                this._UpdateHmiPreview( null, false );
            }
        }

        /// <summary>
        /// Handles a new ISelectable value inside one lookup transaction. No non-root menu entry
        /// and no Item selected: the template's parent item and this view are published again as
        /// ISelectable and IContext. A non-root entry plus an Item selected: both keys are set
        /// empty. The other two combinations leave the lookup untouched. Failures from SetValue are
        /// caught, so the focus step below still runs. Example: an empty selection republishes the
        /// template and raises StealFocus.
        /// </summary>
        private void LookupUpdateHelperDelegate(IEnumerable<object> selected)
        {
            if (selected == null) { return; }
            using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
            {
                if (null == selected.OfType<HmiTextMenuEntry>().Where(entry => !(entry is HmiTextRootMenuEntry)).FirstOrDefault())
                {
                    if (null == selected.OfType<Item>().FirstOrDefault())
                    {
                        try
                        {
                            m_Lookup.SetValue("ISelectable", new object[] { m_Template.ParentItem, this });
                            m_Lookup.SetValue("IContext", new object[] { this });
                        }
                        catch { }
                    }
                }
                else if (null != selected.OfType<Item>().FirstOrDefault())
                {
                    try
                    {
                        m_Lookup.SetValue("ISelectable", new object[] { });
                        m_Lookup.SetValue("IContext", new object[] { });
                    }
                    catch { }
                }
            }
            // Raises StealFocus whenever the selection holds no HmiTextMenuEntry at all, the root
            // entry included.
            if (!selected.OfType<HmiTextMenuEntry>().Any()) { StealFocus = true; }
        }

        #endregion

        #region Initialize

        private void InitializeTreeModelView()
        {
            // FlatView and Children are created empty before InitChildren fills them.
            FlatView = new ObservableCollectionImpl<HmiTextMenuEntryView>();
            base.Children = new ObservableCollectionImpl<HmiTextMenuEntryView>();
            this.InitChildren();
        }

        private void InitChildren()
        {
            // Add the root entry and its children
            var root = HmiTextMenuEntryView.GetView(m_Template.RootMenuEntry, this);
            Children.Add(root);

            // Children holds only the root view at this point, so AddSelfAndVisibleChildren is
            // called once, on the root.
            foreach ( var child in base.Children )
            {
                child.AddSelfAndVisibleChildren(this);
            }
        }

        private void InitializeCommands()
        {
            // Registers the command that selects an entry by a (line, column) tuple; its
            // can-execute predicate admits only non-null Tuple<int, int> parameters.
            CommandList.AddRange(
                new[] {
                    new RoutedCommandModel<object>(
                            HmiEditorCommands.ChangeSelectedVariableFromResults,
                            obj =>
                            {
                                var result = obj as Tuple<int, int>;
                                // select the text gadget from row, column
                                ChangeSelectedEntry(result.Item1, result.Item2);
                            },
                            obj => { return (obj != null && obj is Tuple<int, int>); }
                        )
                }
            );
        }

        private void InitializeLookup()
        {
            // Adds every command assigned to the template's definition, each instantiated for this
            // template, then creates or fetches this view's CompositeLookup and seeds it with the
            // template as ActiveDocument and the parent item plus this view as ISelectable.
            CommandList.AddRange(
                    DefinitionManager.Current.GetDefinition(m_Template).AssignedCommands
                        .Select( cmd => cmd.GetCommandInstance( m_Template ) ) );

            m_Lookup = GlobalContext.LookupManager.GetLookup<HmiTemplateEditorView, CompositeLookup>( this, x => new CompositeLookup(), true );

            m_Lookup.SetValue( "ActiveDocument", m_Template );
            m_Lookup.SetValue( "ISelectable", new object[] { m_Template.ParentItem, this } );
            // Changes to ISelectable are routed through LookupUpdateHelper instead of being
            // handled inline.
            m_LookupSubscription = m_Lookup.Subscribe<object>( "ISelectable", ( selected, args ) => {
                if( LookupUpdateHelper != null ) {
                    LookupUpdateHelper.ProceedWhenPossible( selected );
                }
            } );

            ContextsList.Add(this);
        }

        #endregion

        public HmiTextRootMenuEntryView Root
        {
            get
            {
                // The first element of Children, set by InitChildren to the root view; null when
                // Children is empty, as after Dispose, or when that element is not a root view.
                // Paste, CanPaste, Drop and CanDrop all bail out on null.
                return Children.FirstOrDefault() as HmiTextRootMenuEntryView;
            }
        }

        public bool StealFocus
        {
            // Trigger-only property: the getter is constant true, and any assignment, true or
            // false, just raises the change notification.
            get { return true; }
            set { RaisePropertyChanged("StealFocus"); }
        }

        /// <summary>
        /// Read once from Template.TemplateType on first use and then reused by every later call.
        /// </summary>
        HmiTemplateType? m_TemplateType;
        private HmiTemplateType TemplateType
        {
            get
            {
                if (m_TemplateType.HasValue)
                {
                    return m_TemplateType.Value;
                }
                else
                {
                    return (m_TemplateType = Template.TemplateType).Value;
                }
            }
        }

        public String Name { get { return ItemProperties.NameProperty.Get(m_Template.ParentItem); } }
        BitmapSource m_Icon;
        public System.Windows.Media.Imaging.BitmapSource Icon { 
            get
            {
                // Created once on first read and reused afterwards.
                if (m_Icon == null) { m_Icon = new BitmapImage(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmiLcdMenuTemplate_16_enabled.png")); }
                return m_Icon;
            }
        }

        /// <summary>
        /// True whenever the default editing mode is not the current one.
        /// </summary>
        public bool IsLocked { get { return !EditingModes.Default.IsCurrent(); } }
        /// <summary>
        /// Constant false; passed as-is into every HmiEditorUpdate.
        /// </summary>
        public bool HasChange { get { return false; } }

        public HmiTextTemplate Template
        {
            get
            {
                return m_Template;
            }
        }

        public bool ResetSelection
        {
            get { return true; }
            // Trigger-only like StealFocus, but only an assignment of true raises the
            // notification; DeselectAll uses it.
            set { if (value) { RaisePropertyChanged("ResetSelection"); } }
        }

        object m_ScrollIntoView;
        public object ScrollIntoView {
            get { return m_ScrollIntoView; }
            set {
                // Pulse property: a non-null value is stored and announced, then the field is set
                // back to null at once. After every set the stored value is null again, so
                // assigning the same entry later is still a change from null.
                if (value != null)
                {
                    DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", value);
                }
                DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", null);
            }
        }

        object m_GiveFocusToCell;

        /// <summary>
        /// Vertical gradient picked by band: a value from 0 up to but not including 50 gives green,
        /// from 50 up to but not including 90 gives yellow fading to orange, and anything else
        /// gives red, including 90 and above, negative values and NaN. The lower stop uses alpha
        /// 80. Example: OsHeapPct 72.5 gives the yellow-orange brush. A new brush is built on every
        /// read.
        /// </summary>
        public System.Windows.Media.LinearGradientBrush OsHeapProgressBarColor { get {
            var value = OsHeapPct;
            LinearGradientBrush gradBrush = new LinearGradientBrush();
            gradBrush.StartPoint = new Point(0.5, 0);
            gradBrush.EndPoint = new Point(0.5, 1);
            if (value >= 0 && value < 50)
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(92, 184, 92), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 92, 184, 92), 1));
            }
            else if (value >= 50 && value < 90)
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(255, 213, 29), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 255, 113, 29), 1));
            }
            else
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(213, 77, 73), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 213, 77, 73), 1));
            }
            return gradBrush;
        } }
        
        /// <summary>
        /// Same banding as OsHeapProgressBarColor, applied to AppHeapPct.
        /// </summary>
        public System.Windows.Media.LinearGradientBrush AppHeapProgressBarColor { get {
            var value = AppHeapPct;
            LinearGradientBrush gradBrush = new LinearGradientBrush();
            gradBrush.StartPoint = new Point(0.5, 0);
            gradBrush.EndPoint = new Point(0.5, 1);
            if (value >= 0 && value < 50)
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(92, 184, 92), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 92, 184, 92), 1));
            }
            else if (value >= 50 && value < 90)
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(255, 213, 29), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 255, 113, 29), 1));
            }
            else
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(213, 77, 73), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 213, 77, 73), 1));
            }
            return gradBrush;
        } }
        
        /// <summary>
        /// Same banding as OsHeapProgressBarColor, applied to RowCountPct.
        /// </summary>
        public System.Windows.Media.LinearGradientBrush RowCountProgressBarColor { get {
            var value = RowCountPct;
            LinearGradientBrush gradBrush = new LinearGradientBrush();
            gradBrush.StartPoint = new Point(0.5, 0);
            gradBrush.EndPoint = new Point(0.5, 1);
            if (value >= 0 && value < 50)
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(92, 184, 92), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 92, 184, 92), 1));
            }
            else if (value >= 50 && value < 90)
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(255, 213, 29), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 255, 113, 29), 1));
            }
            else
            {
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(213, 77, 73), 0));
                gradBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(80, 213, 77, 73), 1));
            }
            return gradBrush;
        } }
        /// <summary>
        /// Pulse property with the same set-then-null pattern as ScrollIntoView.
        /// </summary>
        public object GiveFocusToCell {
            get
            {
                return m_GiveFocusToCell;
            }
            set
            {
                if (value != null)
                {
                    DoPropertyChange(ref m_GiveFocusToCell, "GiveFocusToCell", value);
                }
                DoPropertyChange(ref m_GiveFocusToCell, "GiveFocusToCell", null);
            }
        }

        protected override void OnFocused()
        {
            // Attaches this view's lookup to the UI-context lookup unless Dispose has already run.
            lock (m_LookupLock)
            {
                if (m_IsDisposed) { return; }
                if (m_Lookup != null) {
                    GlobalContext.LookupManager.UIContextLookup.AddChild(m_Lookup);
                }
            }
            // Refreshes the preview without a specific entry, so it shows the last selected row of
            // this editor.
            UpdateHmiPreview(null, false);
        }

        #region IParentInfo
        public IParentInfo<object> ParentInfo { get; private set; }
        #endregion

        #region IViewModel

        public object ViewManager { get; private set; }

        #endregion

        #region IDisposable

        /// <summary>
        /// Only the first call does any work: the flag is checked and set under m_LookupLock. The
        /// lookup is detached first, then the entry views are released, the floodgates are nulled,
        /// both lists are cleared, the preview is blanked and the subscriptions are disposed.
        /// </summary>
        public void Dispose()
        {
            lock( m_LookupLock )
            {
                if( m_IsDisposed ) { return; }
                m_IsDisposed = true;

                if( m_Lookup != null ) {
                    GlobalContext.LookupManager.UIContextLookup.RemoveChild( m_Lookup );
                    m_Lookup = null;
                }
            }

            foreach (var viewModel in Children) { viewModel.ReleaseViews(); }

            // With the helpers gone, UpdateHmiPreview and the ISelectable handler do nothing from
            // here on.
            HmiPreviewHelper = null;
            LookupUpdateHelper = null;

            Children.Clear();
            FlatView.Clear();

            // Blanks the shared preview tool, which may still be showing an entry of this
            // template.
            HmiEditorPreviewView phv = GetHmiPreviewView();
            if (phv != null) { phv.UpdatePreview(null); }

            if (m_NameSubscription != null) {
                m_NameSubscription.Dispose();
                m_NameSubscription = null;
            }

            if (MemoryValidatorSubscription != null) {
                MemoryValidatorSubscription.Dispose();
                MemoryValidatorSubscription = null;
            }

            if (MemoryValidatorChangedSubscription != null) {
                MemoryValidatorChangedSubscription.Dispose();
                MemoryValidatorChangedSubscription = null;
            }
        }

        #endregion

        #region IPasteable

        public bool CanCopy()
        {
            // Copying from the editor surface is never offered.
            return false;
        }

        public void Paste(IRalrovoSerializable o)
        {
            // Pasting on the editor surface is delegated to the root view.
            var root = Root; if (root == null) { return; }
            root.Paste(o);
        }

        public bool CanPaste(IRalrovoSerializable o)
        {
            var root = Root; if (root == null) { return false; }
            return root.CanPaste(o);
        }
        #endregion

        #region IDropTarget
        public void Drop(IHmiDragSource[] dragged, HmiDragAndDropMode dropMode, DragDropEffects effects, bool selectOnDrop)
        {
            // A drop on the editor surface becomes a drop on a concrete entry: Before targets the
            // root's first child, After targets its last child, and any other mode, or a root
            // without children, drops On the root. Example: a Before drop on a template with
            // children A and B lands before A.
            var root = Root; if (root == null) { return; }
            HmiTextMenuEntryView targetItem = null;
            if (dropMode == HmiDragAndDropMode.Before)
            {
                targetItem = root.Children.FirstOrDefault();
            }
            else if (dropMode == HmiDragAndDropMode.After)
            {
                targetItem = root.Children.LastOrDefault();
            }
            if (targetItem != null)
            {
                targetItem.Drop(dragged, dropMode, effects, selectOnDrop);
            }
            else
            {
                // If we are empty, drop in the root entry
                root.Drop(dragged, HmiDragAndDropMode.On, effects, selectOnDrop);
            }
        }

        public bool CanDrop(IHmiDragSource[] dragged, HmiDragAndDropMode dropMode, DragDropEffects effects)
        {
            // Uses the same target choice as Drop, so the answer matches what Drop will do.
            var root = Root; if (root == null) { return false; }
            HmiTextMenuEntryView targetItem = null;
            if (dropMode == HmiDragAndDropMode.Before)
            {
                targetItem = root.Children.FirstOrDefault();
            }
            else if (dropMode == HmiDragAndDropMode.After)
            {
                targetItem = root.Children.LastOrDefault();
            }
            if (targetItem != null)
            {
                return targetItem.CanDrop(dragged, dropMode, effects);
            }
            else
            {
                // If we are empty, drop in the root entry
                return root.CanDrop(dragged, HmiDragAndDropMode.On, effects);
            }
        }

        #endregion

        #region Util
        public static IEnumerable<HmiTextMenuEntry> GetFlattenedChildren( HmiTextMenuEntry sauce )
        {
            if (!(sauce is HmiTextRootMenuEntry)) { yield return sauce; }
            foreach (var child in sauce.ChildrenEx)
            {
                foreach (HmiTextMenuEntry entry in GetFlattenedChildren(child)) { yield return entry; }
            }
        }

        public static IEnumerable<HmiTextMenuEntryView> GetFlattenedChildren(HmiTextMenuEntryView sauce)
        {
            // Same pre-order walk over view Children, skipping the root view.
            if (!(sauce is HmiTextRootMenuEntryView)) { 
                yield return sauce;
            }
            foreach (var child in sauce.Children)
            {
                foreach (HmiTextMenuEntryView entry in GetFlattenedChildren(child)) { 
                    yield return entry;
                }
            }
        }
        #endregion

        #region Actions

        /// <summary>
        /// Maps a zero-based line to an entry through the flattened model order, builds the entry's
        /// ancestor chain, then walks the view tree one level per ancestor by matching WrappedItem.
        /// Only the view of the entry itself is selected: its parents are expanded, it is scrolled
        /// into view, and it is selected at once if active or marked SelectOnLoad otherwise. A line
        /// past the end yields a null entry, so only the deselection happens.
        /// </summary>
        private void ChangeSelectedEntry(int line, int column = -1)
        {
            // first deselect
            DeselectAll();

            IEnumerable<IViewModel> vml = Children;

            // obtain the entry (or its parent)
            // the indices all start at 0
            var entry = GetFlattenedChildren((HmiTextMenuEntry)Template.RootMenuEntry).ElementAtOrDefault(line);

            // first create a list of parents from the text gadget to the root for easy lookup
            List<HmiTextMenuEntry> parents = new List<HmiTextMenuEntry>();
            while (entry != null)
            {
                parents.Add(entry);
                entry = entry.ParentEntry;
            }
            // Reversed so the chain runs from the root down to the entry, matching the top-down
            // walk through the view children below.
            parents.Reverse();
            HmiTextMenuEntryView furthestAncestor = null;
            for (int i = 0; i < parents.Count; ++i)
            {
                var sup = vml
                    .OfType<HmiTextMenuEntryView>()
                    .Where(entryView => entryView.WrappedItem == parents[i])
                    .FirstOrDefault();
                if (sup != null)
                {
                    // select the last entry
                    if (i + 1 == parents.Count)
                    {
                        // Extend parent entries
                        this.ExtendParentEntries(sup, furthestAncestor);
                        ScrollIntoView = sup;
                        if (sup.IsActive)
                        {
                            sup.IsSelected = true;
                        }
                        else
                        {
                            sup.SelectOnLoad = true;
                        }
                    }
                    // The first matched view is kept as the stop point for ExtendParentEntries, so
                    // expansion goes no higher than it.
                    if (furthestAncestor == null) { furthestAncestor = sup; }
                    // The next ancestor is searched for only among this view's children.
                    vml = sup.Children;
                }
            }
        }

        /// <summary>
        /// Moves the entries one step down among their siblings, sorted by template index first. If
        /// the last one has a next sibling, the block is dropped after that sibling; when that
        /// sibling sits inside one of the moved entries, the next sibling of that moved entry is
        /// used instead. If the last one has no next sibling, the code walks up through the
        /// selected siblings directly above it and drops the rest after the first unselected
        /// sibling. Example: siblings A B C D with B and D selected give A C B D.
        /// </summary>
        public void MoveDown(IEnumerable<HmiTextMenuEntryView> entries)
        {
            if (entries == null || !entries.Any()) { return; }
            entries = entries.OrderBy(entry => ((HmiTextMenuEntry)entry.WrappedItem).GetIndexInTemplate()).ToList();
            // Put after the next same level item
            // If there is none, we need to:
            // put into folder below
            // put after folder below
            // move out and repeat
            var before = FindNextEntryInSameDepth(entries.Last(), false);
            if (before != null)
            {
                var p = null as HmiTextMenuEntryView;
                foreach ( var parent in before.Parents() )
                {
                    // p ends as the last element of before.Parents() that is one of the moved
                    // entries.
                    if ( entries.Contains( parent ) ) { p = parent as HmiTextMenuEntryView; }
                }
                if ( p == null) 
                {
                    before.Drop(entries.ToArray(), HmiDragAndDropMode.After, DragDropEffects.Move, true);
                }
                else
                {
                    before = FindNextEntryInSameDepth( p, false );
                    if ( before != null ) {
                        before.Drop(entries.ToArray(), HmiDragAndDropMode.After, DragDropEffects.Move, true);
                    }
                }
            }
            else
            {
                var ass = new List<HmiTextMenuEntryView>( entries.Reverse().Take( 1 ) );
                while (true)
                {
                    var before2 = FindNextEntryInSameDepth(ass.Last(), true);
                    if (!entries.Contains(before2))
                    {
                        // The trailing run already at the bottom stays put; the remaining entries
                        // are reversed before the drop.
                        var newr = entries.Except( ass ).Reverse().ToArray();
                        if ( newr.Any() && before2 != null ) {
                            before2.Drop(newr, HmiDragAndDropMode.After, DragDropEffects.Move, true);
                        }
                        return;
                    }
                    ass.Add(before2);
                }
            }
        }
        
        /// <summary>
        /// Mirror of MoveDown: if the first entry has a previous sibling, the whole block is
        /// dropped before it. Otherwise the code walks down through the selected siblings directly
        /// below it and drops the rest before the first unselected sibling. Example: siblings A B C
        /// D with A and C selected give A C B D.
        /// </summary>
        public void MoveUp(IEnumerable<HmiTextMenuEntryView> entries)
        {
            if (entries == null || !entries.Any()) { return; }
            entries = entries.OrderBy(entry => ((HmiTextMenuEntry)entry.WrappedItem).GetIndexInTemplate()).ToList();
            // Put before the next same level item
            // If there is none, we need to:
            // put into folder below
            // put before folder below
            // move out and repeat
            var before = FindNextEntryInSameDepth(entries.First(), true);
            if (before != null)
            {
                before.Drop(entries.ToArray(), HmiDragAndDropMode.Before, DragDropEffects.Move, true);
            }
            else
            {
                var ass = new List<HmiTextMenuEntryView>(entries.Take(1));
                while (true)
                {
                    var before2 = FindNextEntryInSameDepth(ass.Last(), false);
                    if (!entries.Contains(before2))
                    {
                        var newr = entries.Except( ass ).ToArray();
                        if ( newr.Any() && before2 != null ) {
                            before2.Drop(newr, HmiDragAndDropMode.Before, DragDropEffects.Move, true);
                        }
                        return;
                    }
                    ass.Add(before2);
                }
            }
        }

        public void MoveIn(IEnumerable<HmiTextMenuEntryView> entries)
        {
            if (entries == null || !entries.Any()) { return; }
            entries = entries.OrderBy(entry => ((HmiTextMenuEntry)entry.WrappedItem).GetIndexInTemplate()).ToList();
            // Put into the next same level, but higher item if it is a textgadget
            HmiTextMenuEntryView upperEntry = FindNextEntry(entries.First(), true);

            // Make sure upper entry is not parent of a member of entries already
            if (upperEntry != null)
            {
                // Entries already directly inside the target are left out, and the drop goes On
                // the target only if its model CanAddChildren and some entries remain.
                entries = entries.Where(view => view.WrappedItem.ParentEntry != upperEntry.WrappedItem);
            }

            if (upperEntry != null && upperEntry.WrappedItem.CanAddChildren && entries.Any())
            {
                upperEntry.Drop(entries.ToArray(), HmiDragAndDropMode.On, DragDropEffects.Move, true);
            }
        }

        public void MoveOut(IEnumerable<HmiTextMenuEntryView> entries)
        {
            if (entries == null || !entries.Any()) { return; }
            entries = entries.OrderBy(entry => ((HmiTextMenuEntry)entry.WrappedItem).GetIndexInTemplate()).ToList();
            // Drop after parent of the item which is next higher
            HmiTextMenuEntryView upperEntry = FindNextEntry(entries.First(), true, true);

            // Make sure upper entry is not parent of a member of entries already
            if (upperEntry != null)
            {
                entries = entries.Where(view => view.WrappedItem.ParentEntry != upperEntry.WrappedItem.ParentEntry);
            }

            if (upperEntry != null && entries.Any())
            {
                upperEntry.Drop(entries.ToArray(), HmiDragAndDropMode.After, DragDropEffects.Move, true);
            }
        }
        #endregion

        private void ExtendParentEntries(HmiTextMenuEntryView target, HmiTextMenuEntryView furthestAncestor)
        {
            // Recurses to the outermost ancestor first, so parents are expanded from the top down;
            // it stops at furthestAncestor or at a view with no parent view.
            if (target == furthestAncestor || target.ParentEntryView == null) { return; }

            this.ExtendParentEntries(target.ParentEntryView, furthestAncestor);

            if (target.ParentEntryView.IsExpandable && !target.ParentEntryView.IsExpanded)
            {
                // Scroll while expanding
                ScrollIntoView = target.ParentEntryView;

                target.ParentEntryView.IsExpanded = true;
            }
        }

        private HmiTextMenuEntryView FindNextEntry(HmiTextMenuEntryView current, bool dirUp, bool onlyHigher = false)
        {
            // Works on the model: takes the sibling before (dirUp) or after the current entry in
            // its parent's Children and maps it back to its view through FlatView. Upward, a
            // missing previous sibling, or onlyHigher, yields the parent instead. Downward, a
            // missing next sibling, or onlyHigher, moves up to the grandparent when there is one
            // and takes the entry that follows target's parent there. Returns null if the result
            // has no view in FlatView.
            var currentInner = current.WrappedItem as HmiTextMenuEntry;
            HmiTextMenuEntry target = null;
            var parent = currentInner.Parent as HmiTextMenuEntry;
            if (currentInner != null && parent != null)
            {
                var index = parent.Children.IndexOf(currentInner);
                if (dirUp)
                {
                    target = parent.Children.ElementAtOrDefault(index - 1) as HmiTextMenuEntry;
                    if (target == null || onlyHigher)
                    {
                        target = currentInner.Parent as HmiTextMenuEntry;
                    }
                }
                else
                {
                    target = parent.Children.ElementAtOrDefault(index + 1) as HmiTextMenuEntry;
                    if ((target == null || onlyHigher) && parent.Parent is HmiTextMenuEntry)
                    {
                        parent = parent.Parent as HmiTextMenuEntry;
                        index = parent.Children.IndexOf(target.Parent) + 1;
                        target = parent.Children.ElementAtOrDefault(index) as HmiTextMenuEntry;
                    }
                }
                if (target != null)
                {
                    return FlatView.FirstOrDefault(view => view.WrappedItem == target);
                }
            }
            return null;
        }

        private HmiTextMenuEntryView FindNextEntryInSameDepth(HmiTextMenuEntryView current, bool dirUp)
        {
            // Candidates are the other views in FlatView with the same VisualDepth and the same
            // ParentEntryView, meaning siblings. Those on the chosen side by AbsoluteOrder are
            // ranked by distance and the nearest one is returned, or null. Example: current at
            // order 5 with siblings at 2 and 4 gives 4 upward and null downward.
            var cands = FlatView.Where(vif => vif != current && vif.VisualDepth == current.VisualDepth);

            // check for same parent
            cands = cands.Where(vif => vif.ParentEntryView == current.ParentEntryView);

            // Sort by distance
            if (dirUp)
            {
                cands = cands.Where(vif => vif.AbsoluteOrder < current.AbsoluteOrder).OrderBy(vif => current.AbsoluteOrder - vif.AbsoluteOrder);
            }
            else
            {
                cands = cands.Where(vif => vif.AbsoluteOrder > current.AbsoluteOrder).OrderBy(vif => vif.AbsoluteOrder - current.AbsoluteOrder);
            }
            return cands.FirstOrDefault();
        }

        public void DeselectAll()
        {
            ResetSelection = true;
        }

        private HmiEditorPreviewView GetHmiPreviewView()
        {
            // Finds the preview tool among the views published under CoolToolView in the global
            // lookup, and returns null when no HmiEditorPreviewView is among them.
            var views = (IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["CoolToolView"];
            var preview = views.OfType<HmiEditorPreviewView>().FirstOrDefault();
            return preview;
        }

        public void UpdateHmiPreview(HmiTextMenuEntryView view, bool state)
        {
            // Does nothing once Dispose has nulled the helper. With state true, the view is passed
            // as a weak key, so a pending request does not hold it alive; otherwise
            // ProceedWhenPossible is called without an item.
            if (HmiPreviewHelper == null) { return; }
            if (state)
            {
                HmiPreviewHelper.ProceedWhenPossible(view.AsWeakKey());
            }
            else
            {
                HmiPreviewHelper.ProceedWhenPossible();
            }
        }

        private void _UpdateHmiPreview(HmiTextMenuEntryView view, bool wasSelected)
        {
            var hmiPreview = GetHmiPreviewView();
            if (hmiPreview != null)
            {
                // Only PackedMenu and TerminalMenu templates get a preview, aimed at the
                // associated PLC or the associated terminal respectively; any other type blanks
                // the preview.
                if (TemplateType == HmiTemplateType.PackedMenu || TemplateType == HmiTemplateType.TerminalMenu)
                {
                    var update = CreatePreviewData(view, wasSelected, TemplateType == HmiTemplateType.PackedMenu ? Template.AssociatedPlc : Template.AssociatedTerminal);

                    // If CreatePreviewData finds no row to show, the preview is left as it was.
                    if (update != null)
                    {
                        hmiPreview.UpdatePreview(update);
                    }
                }
                else
                {
                    hmiPreview.UpdatePreview(null);
                }
            }
        }

        private HmiEditorUpdate CreatePreviewData(HmiTextMenuEntryView view, bool isSelected, ItemReference target)
        {
            // Uses the given view when it has just been selected; otherwise it uses the last
            // selected row in FlatView other than the given one. Example: deselecting row C while
            // B is still selected previews B.
            HmiTextMenuEntryView replacement = null;
            if (view != null & isSelected)
            {
                replacement = view;
            }
            else
            {
                replacement = FlatView.LastOrDefault(vif => vif != view && vif.IsSelected);
            }

            if (replacement != null)
            {
                return new HmiEditorUpdate(replacement.WrappedItem, target, Template, HasChange);
            }
            return null;
        }

        #region Memory Validator

        /// <summary>
        /// Is the progressbar and its value to be shown?
        /// </summary>
        public bool ShowOsHeap {
            // Each memory getter casts the validator to the capability interface it needs; without
            // a validator, or when the validator lacks that interface, the value reads as hidden,
            // 0 or 0.0.
            get {
                var gg = MemoryValidator as IOsHeapMemoryValidator;
                if (gg != null && gg.ShowOsHeap)
                {
                    return true;
                }
                return false;
            }
        }

        public int OsHeap {
            get {
                var gg = MemoryValidator as IOsHeapMemoryValidator;
                if (gg != null)
                {
                    return gg.OsHeap;
                }
                return 0;
            }
        }

        public int OsHeapMax {
            get {
                var gg = MemoryValidator as IOsHeapMemoryValidator;
                if (gg != null)
                {
                    return gg.OsHeapMax;
                }
                return 0;
            }
        }

        /// <summary>
        /// Is the progressbar and its value to be shown?
        /// </summary>
        public bool ShowAppHeap
        {
            get
            {
                var gg = MemoryValidator as IAppHeapMemoryValidator;
                if (gg != null && gg.ShowAppHeap)
                {
                    return true;
                }
                return false;
            }
        }

        public int AppHeap {
            get {
                var gg = MemoryValidator as IAppHeapMemoryValidator;
                if (gg != null)
                {
                    return gg.AppHeap;
                }
                return 0;
            }
        }

        public int AppHeapMax
        {
            get
            {
                var gg = MemoryValidator as IAppHeapMemoryValidator;
                if (gg != null)
                {
                    return gg.AppHeapMax;
                }
                return 0;
            }
        }

        public HmiTextTemplateMemoryValidatorBase MemoryValidator
        {
            get
            {
                // Read through on every access, so once the template replaces its validator, every
                // getter here uses the new one.
                if ( m_Template != null )
                {
                    return m_Template.MemoryValidator;
                }
                return null;
            }
        }

        public double OsHeapPct
        {
            get
            {
                var gg = MemoryValidator as IOsHeapMemoryValidator;
                if (gg != null)
                {
                    return gg.OsHeapPct;
                }
                return 0.0;
            }
        }

        public double AppHeapPct
        {
            get
            {
                var gg = MemoryValidator as IAppHeapMemoryValidator;
                if (gg != null)
                {
                    return gg.AppHeapPct;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Is the progressbar and its value to be shown?
        /// </summary>
        public bool ShowRowCount
        {
            get
            {
                var gg = MemoryValidator as IRowCountMemoryValidator;
                if (gg != null && gg.ShowRowCount)
                {
                    return true;
                }
                return false;
            }
        }

        public double RowCount
        {
            get
            {
                var gg = MemoryValidator as IRowCountMemoryValidator;
                if (gg != null)
                {
                    return gg.RowCount;
                }
                return 0;
            }
        }

        public double RowCountMax
        {
            get
            {
                var gg = MemoryValidator as IRowCountMemoryValidator;
                if (gg != null)
                {
                    return gg.RowCountMax;
                }
                return 0;
            }
        }

        public double RowCountPct
        {
            get
            {
                // Feeds RowCountProgressBarColor; a RowCountPct change from the validator also
                // re-raises that brush.
                var gg = MemoryValidator as IRowCountMemoryValidator;
                if (gg != null)
                {
                    return gg.RowCountPct;
                }
                return 0;
            }
        }

        #endregion
    }
}
