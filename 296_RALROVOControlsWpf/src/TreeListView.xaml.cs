/*
 * Shows a tree whose rows can be laid out by a shared GridView column set, with Ctrl/Shift
 * multi-selection, scroll bars kept in step with inner scroll viewers, and drag support with
 * auto-scroll. Selected and Unselected events from item containers reach SelectedChanged_handler,
 * which keeps SelectedItems and mSelectedItemContainers in step. Shift ranges are computed over
 * FlatenedView, a list of visible items in display order; it is patched on expand and collapse,
 * and rebuilt lazily after item changes via mFlatViewDirty. Scroll bar commands are forwarded to
 * the scroll viewers with m_DisableNotifyChangedSCB set, so the next bar Scroll event does not
 * push a value back. A drag starts in OnMouseMove from the point saved in OnPreviewMouseDown,
 * while a timer scrolls using the position saved in OnDragOver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;


namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for TreeListView.xaml
    /// </summary>
    public partial class TreeListView : TreeView
    {
        /// <summary>
        /// Filled in by PrepareDrag handlers; OnMouseMove reads AllowDrag and DraggedData to decide
        /// whether to call DoDragDrop, and passes DragEffects to it.
        /// </summary>
        public class PrepareDragArgs : RoutedEventArgs
        {
            public IDataObject DraggedData;
            public object DraggedItem;
            /// <summary>
            /// Defaults to false, so no drag starts unless some handler sets it to true.
            /// </summary>
            public bool AllowDrag;
            public DragDropEffects DragEffects;
        }

        public delegate void PrepareDragHandler(object draggedItem, PrepareDragArgs args);

        /// <summary>
        /// Wraps the routed event; because it is registered with bubble routing and raised on this
        /// control, handlers on ancestor elements also receive it.
        /// </summary>
        public event PrepareDragHandler PrepareDrag
        {
            add
            {
                AddHandler(TreeListView.PrepareDragEvent, value);
            }
            remove
            {
                RemoveHandler(TreeListView.PrepareDragEvent, value);
            }
        }

        /// <summary>
        /// Enabled only for the duration of DoDragDrop; each tick may scroll one line when the drag
        /// pointer is near the top or bottom edge.
        /// </summary>
        DispatcherTimer m_autoScrollTimer = new DispatcherTimer();
        public static readonly RoutedEvent PrepareDragEvent = EventManager.RegisterRoutedEvent(
               "PrepareDrag", RoutingStrategy.Bubble, typeof(PrepareDragHandler), typeof(TreeListView));

        public TreeListView()
        {
            FlatenedView = new List<FlatViewItemRecord>();
            SelectedItems = new ObservableCollection<object>();
            mSelectedItemContainers = new List<TreeListViewItem>();
            Focusable = true;
            InitializeComponent();
            #region Event Handlers
            // Handlers registered on the tree catch these item events as they route up from any
            // descendant container, so one handler serves every row.
            AddHandler(TreeListViewItem.SelectedEvent, new RoutedEventHandler(SelectedChanged_handler));
            AddHandler(TreeListViewItem.UnselectedEvent, new RoutedEventHandler(SelectedChanged_handler));
            AddHandler(TreeListViewItem.ExpandedEvent, new RoutedEventHandler(Expanded_handler));
            AddHandler(TreeListViewItem.CollapsedEvent, new RoutedEventHandler(Collapsed_handler));
            #endregion
            // 100 ms gives at most ten line scrolls per second while dragging near an edge.
            m_autoScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            m_autoScrollTimer.Tick += new EventHandler(m_autoScrollTimer_TickHandler);
        }

        #region Property System
        /// <summary>
        /// Besides affecting measure, a change after initialization swaps the control template in
        /// OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register
          ("Columns", typeof(GridViewColumnCollection), typeof(TreeListView),
              new FrameworkPropertyMetadata((GridViewColumnCollection)null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Read-only to callers; only SelectedChanged_handler writes it through the key.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedItemContainerPropertyKey
          = DependencyProperty.RegisterReadOnly("SelectedItemContainer", typeof(TreeListViewItem),
            typeof(TreeListView), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemContainerProperty
          = SelectedItemContainerPropertyKey.DependencyProperty;

        /// <summary>
        /// The collection is created once in the constructor and afterwards only cleared and
        /// edited, never replaced.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedItemsPropertyKey
            = DependencyProperty.RegisterReadOnly("SelectedItems", typeof(IList),
            typeof(TreeListView), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemsProperty = SelectedItemsPropertyKey.DependencyProperty;

        /// <summary>
        /// Parallel to SelectedItems: ChangeMultiSelection adds and removes both together and
        /// ClearMultiSelection empties both.
        /// </summary>
        List<TreeListViewItem> mSelectedItemContainers;

        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public TreeListViewItem SelectedItemContainer
        {
            get { return (TreeListViewItem)GetValue(TreeListView.SelectedItemContainerProperty); }
            private set { this.SetValue(TreeListView.SelectedItemContainerPropertyKey, value); }
        }

        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            private set { SetValue(SelectedItemsPropertyKey, value); }
        }

        private void SelectedChanged_handler(Object sender, RoutedEventArgs e)
        {
            // Set for Unselected events too, so after an Unselected event this holds the container
            // that just lost selection.
            SelectedItemContainer = (TreeListViewItem)e.OriginalSource;

            //如果是鼠标右键并没有选中，则返回
            if (Mouse.RightButton== MouseButtonState.Pressed)
            {
                // With the right button held, the multi-selection lists and the
                // SelectedItemChanged notification are left untouched; only SelectedItemContainer
                // was updated above.
                return;
            }

            #region New Multi Select Code

            // No current selection: the lists are synced to mLastSelected's own IsSelectedMulti
            // flag, adding it if flagged and missing, removing it if unflagged and present.
            if (SelectedItem == null)
            {
                if (mLastSelected != null)
                    ChangeMultiSelection(mLastSelected, mLastSelected.IsSelectedMulti);
            }
            //Range based shift select
            else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // The flat view is rebuilt only here, and only when items changed since the last
                // rebuild; expand and collapse keep it current in between.
                if (mFlatViewDirty) { mFlatViewDirty = false; RebuildFlatView(); }
                ClearMultiSelection();
                if (mLastSelected != null && mLastSelected != SelectedItemContainer)
                {
                    // Records compare on Item alone, so a record built with only the data item
                    // finds the matching entry in FlatenedView.
                    FlatViewItemRecord lastSelectedRecord = new FlatViewItemRecord(
                        ItemsControl.ItemsControlFromItemContainer
                            (mLastSelected).
                              ItemContainerGenerator.ItemFromContainer(mLastSelected));

                    FlatViewItemRecord new_start_Record =
                        new FlatViewItemRecord(ItemsControl.ItemsControlFromItemContainer
                        (SelectedItemContainer).
                        ItemContainerGenerator.ItemFromContainer(SelectedItemContainer));

                    int lastIndex = FlatenedView.IndexOf(lastSelectedRecord);
                    int newIndex = FlatenedView.IndexOf(new_start_Record);
                    // If either item is missing from the flat view its index is -1, start becomes
                    // -1, the loop condition fails and only the clicked item ends up selected.
                    // Example: anchor at 5, click at 2 gives start 2, end 5, rows 2 to 5 selected.
                    int start = lastIndex < newIndex ? lastIndex : newIndex;
                    int end = lastIndex > newIndex ? lastIndex : newIndex;

                    for (int i = start; start >= 0 && i <= end; i++)
                    {
                        TreeListViewItem container = (TreeListViewItem)FlatenedView[i].ParentItemsControl.
                                ItemContainerGenerator.ContainerFromItem(FlatenedView[i].Item);

                        ChangeMultiSelection(container, true);
                    }
                }
                // The clicked item is added last; if the loop already added it, the Contains check
                // in ChangeMultiSelection skips the duplicate.
                ChangeMultiSelection(SelectedItemContainer, true);
            }
            else
            {
                // The Shift anchor moves only on plain and Ctrl clicks, so repeated Shift clicks
                // all extend from the same starting row.
                mLastSelected = SelectedItemContainer;
                //Control Select
                if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    // Without Ctrl the selection collapses to just the clicked row.
                    ClearMultiSelection();
                    ChangeMultiSelection(SelectedItemContainer, true);
                }
                else
                {
                    // With Ctrl, the lists follow the container's current IsSelectedMulti flag,
                    // adding or removing it accordingly.
                    ChangeMultiSelection(SelectedItemContainer, SelectedItemContainer.IsSelectedMulti);
                }
            }
            //end of new multi select code

            //bypass attached events of base class 
            OnSelectedItemChanged(new RoutedPropertyChangedEventArgs<object>(SelectedItem, SelectedItem,
                                                TreeView.SelectedItemChangedEvent));
            #endregion
        }

        /// <summary>
        /// Inserts the newly visible descendants into the flat view, then drops any multi-selection
        /// back to the single selected container.
        /// </summary>
        public void Expanded_handler(Object sender, RoutedEventArgs e)
        {
            TreeListViewItem expanded = (TreeListViewItem)e.OriginalSource;
            OnExpandedItemView(expanded, true);
            ClearMultiSelection();
            if (SelectedItem != null) ChangeMultiSelection(SelectedItemContainer, true);
        }

        /// <summary>
        /// Removes the hidden descendants from the flat view, then drops any multi-selection back
        /// to the single selected container.
        /// </summary>
        public void Collapsed_handler(Object sender, RoutedEventArgs e)
        {
            TreeListViewItem collapsed = (TreeListViewItem)e.OriginalSource;
            OnCollapsedItemView(collapsed, true);
            ClearMultiSelection();
            if (SelectedItem != null) ChangeMultiSelection(SelectedItemContainer, true);
        }
        #endregion

        /// <summary>
        /// For fixing double scrollbars when new columns added
        /// </summary>
        /// <returns></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each generated row gets its Columns bound to this control's Columns and a
            // back-reference, so every row lays out against the same column set.
            TreeListViewItem item = new TreeListViewItem();

            Binding columnBinding = new Binding("Columns");
            columnBinding.Source = this;
            BindingOperations.SetBinding(item, TreeListView.ColumnsProperty, columnBinding);
            item.ParentView = this;

            return item;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already TreeListViewItem get the same Columns binding and ParentView
            // as generated containers.
            if (item is TreeListViewItem)
            {
                Binding columnBinding = new Binding("Columns");
                columnBinding.Source = this;
                BindingOperations.SetBinding((TreeListViewItem)item, TreeListView.ColumnsProperty, columnBinding);
                ((TreeListViewItem)item).ParentView = this;
            }
            return (item is TreeListViewItem);
        }

        #region Internal Object Model
        /// <summary>
        /// One visible row: its data item, the parent data item and the ItemsControl that owns its
        /// container. Equality and hash use Item only, so IndexOf and Remove match the first entry
        /// whose Item is equal.
        /// </summary>
        internal class FlatViewItemRecord
        {
            public readonly Object Item;
            public readonly Object ParentItem;
            public readonly ItemsControl ParentItemsControl;

            public FlatViewItemRecord(Object item, Object parentItem, ItemsControl parent)
            {
                this.ParentItem = parentItem; this.Item = item; this.ParentItemsControl = parent;
            }
            public FlatViewItemRecord(Object item, ItemsControl parent)
            {
                this.Item = item; this.ParentItemsControl = parent;
            }
            public FlatViewItemRecord(Object item)
            {
                this.Item = item;
            }
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType()) return false;
                return this.Item.Equals(((FlatViewItemRecord)obj).Item);
            }
            public override int GetHashCode()
            {
                return this.Item.GetHashCode();
            }
        }
        #endregion
        /// <summary>
        /// Visible items top to bottom: root items, each followed directly by the visible
        /// descendants of an expanded container.
        /// </summary>
        internal IList<FlatViewItemRecord> FlatenedView;
        /// <summary>
        /// Anchor row for Shift range selection.
        /// </summary>
        TreeListViewItem mLastSelected;

        #region ScrollBar Handler
        /// <summary>
        /// Set just before a command or auto-scroll acts on a scroll viewer; the next Scroll
        /// handler on a bar then skips copying the bar value into the viewer and clears the flag.
        /// </summary>
        private bool m_DisableNotifyChangedSCB;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Reads the separate scroll bars and the two scroll viewers from the template by name;
            // the casts and event hookups below depend on these parts being present.
            ScrollBar vertSb = (ScrollBar)this.GetTemplateChild("PART_VerticalScrollBar");
            ScrollBar horizSb = (ScrollBar)this.GetTemplateChild("PART_HorizontalScrollBar");
            ScrollViewer vertSCV = (ScrollViewer)this.GetTemplateChild("vertSCV");
            ScrollViewer horizSCV = (ScrollViewer)this.GetTemplateChild("horizSCV");

            // Viewer offset changes are mirrored into the bars so their thumbs follow content
            // scrolling.
            vertSCV.ScrollChanged += new ScrollChangedEventHandler(ScrollViewerVertical_ScrollChanged);
            horizSCV.ScrollChanged += new ScrollChangedEventHandler(ScrollViewerHorizontal_ScrollChanged);

            // Bar button commands are caught here and re-executed against the matching scroll
            // viewer instead.
            vertSb.CommandBindings.Add(new CommandBinding(ScrollBar.PageUpCommand, new ExecutedRoutedEventHandler(ExecScrollbarCommandsHandler)));
            vertSb.CommandBindings.Add(new CommandBinding(ScrollBar.PageDownCommand, new ExecutedRoutedEventHandler(ExecScrollbarCommandsHandler)));
            vertSb.CommandBindings.Add(new CommandBinding(ScrollBar.LineDownCommand, new ExecutedRoutedEventHandler(ExecScrollbarCommandsHandler)));
            vertSb.CommandBindings.Add(new CommandBinding(ScrollBar.LineUpCommand, new ExecutedRoutedEventHandler(ExecScrollbarCommandsHandler)));

            horizSb.CommandBindings.Add(new CommandBinding(ScrollBar.PageLeftCommand, new ExecutedRoutedEventHandler(ExecScrollbarCommandsHandler)));
            horizSb.CommandBindings.Add(new CommandBinding(ScrollBar.PageLeftCommand, new ExecutedRoutedEventHandler(ExecScrollbarCommandsHandler)));
            horizSb.CommandBindings.Add(new CommandBinding(ScrollBar.LineLeftCommand, new ExecutedRoutedEventHandler(ExecScrollbarCommandsHandler)));
            horizSb.CommandBindings.Add(new CommandBinding(ScrollBar.LineRightCommand, new ExecutedRoutedEventHandler(ExecScrollbarCommandsHandler)));
        }

        private void ScrollViewerVertical_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollBar vertSb = (ScrollBar)this.GetTemplateChild("PART_VerticalScrollBar");
            // The bar's Value tracks the viewer's VerticalOffset directly, so both use the same
            // scroll units.
            vertSb.Value = ((ScrollViewer)sender).VerticalOffset;
        }

        private void ScrollViewerHorizontal_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollBar horizSb = (ScrollBar)this.GetTemplateChild("PART_HorizontalScrollBar");
            horizSb.Value = ((ScrollViewer)sender).HorizontalOffset;
        }

        // make exec method for each bubbled event
        private void ExecScrollbarCommandsHandler(object o, ExecutedRoutedEventArgs args)
        {
            // The command's source bar decides which viewer receives it.
            if (args.Source == this.GetTemplateChild("PART_VerticalScrollBar"))
            {
                ScrollViewer vertSCV = (ScrollViewer)this.GetTemplateChild("vertSCV");
                if (vertSCV != null)
                {
                    // Set before Execute so the bar's following Scroll event does not write its
                    // own value back into the viewer.
                    this.m_DisableNotifyChangedSCB = true;
                    ((RoutedCommand)args.Command).Execute(null, vertSCV);
                }
            }
            else if (args.Source == this.GetTemplateChild("PART_HorizontalScrollBar"))
            {
                ScrollViewer horizSCV = (ScrollViewer)this.GetTemplateChild("horizSCV");
                if (horizSCV != null)
                {
                    this.m_DisableNotifyChangedSCB = true;
                    ((RoutedCommand)args.Command).Execute(null, horizSCV);
                }
            }
        }

        /// <summary>
        /// Moves the viewer to the bar's value unless a forwarded command just did so; the flag is
        /// cleared either way, so only one Scroll event is skipped.
        /// </summary>
        private void PART_VerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            if (!m_DisableNotifyChangedSCB)
            {
                ScrollBar vertSB = (ScrollBar)sender;
                ScrollViewer vertSCV = (ScrollViewer)this.GetTemplateChild("vertSCV");
                if (vertSCV != null)
                {
                    vertSCV.ScrollToVerticalOffset(vertSB.Value);
                }
            }
            m_DisableNotifyChangedSCB = false;
        }

        /// <summary>
        /// Horizontal counterpart of the vertical Scroll handler, with the same one-shot
        /// suppression flag.
        /// </summary>
        private void PART_HorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            if (!m_DisableNotifyChangedSCB)
            {
                ScrollBar horizSB = (ScrollBar)sender;
                ScrollViewer horizSCV = (ScrollViewer)this.GetTemplateChild("horizSCV");
                if (horizSCV != null)
                {
                    horizSCV.ScrollToHorizontalOffset(horizSB.Value);
                }
            }
            m_DisableNotifyChangedSCB = false;
        }
        #endregion

        #region Drag and Drop Sorting
        Point m_startDragPoint;

        /// <summary>
        /// Over a row, records where a left-button press began; elsewhere, any press other than a
        /// right click unselects the current container.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            var container = GetItemContainerUnderCursor(e.GetPosition(this));
            if (container != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    m_startDragPoint = e.GetPosition(this);
                else
                    m_startDragPoint = new Point(Double.NaN, Double.NaN);

                return;
            }
            if (e.RightButton != MouseButtonState.Pressed)
            {
                // A click on empty space clears the single selection; right clicks leave it in
                // place.
                if (SelectedItemContainer != null) SelectedItemContainer.IsSelected = false;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            ScrollBar vertSB = (ScrollBar)this.GetTemplateChild("PART_VerticalScrollBar");
            ScrollBar horizSB = (ScrollBar)this.GetTemplateChild("PART_HorizontalScrollBar");

            // Offset from the press point; with NaN from a non-left press no threshold test can
            // pass.
            Vector diff = this.m_startDragPoint - e.GetPosition(this);
            // A drag starts when either axis passes the system threshold, so a purely horizontal
            // or vertical move also starts one.
            if (e.LeftButton == MouseButtonState.Pressed
                && SelectedItem != null
                && horizSB != null && !horizSB.IsMouseOver
                && vertSB != null && !vertSB.IsMouseOver
                && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // Handlers decide whether and what to drag; DraggedItem is the single
                // SelectedItem, not the multi-selection.
                PrepareDragArgs args = new PrepareDragArgs();
                args.DraggedItem = SelectedItem;
                args.RoutedEvent = TreeListView.PrepareDragEvent;
                this.RaiseEvent(args);

                if (args.AllowDrag && args.DraggedData != null)
                {
                    (SelectedItemContainer).IsDragged = true;
                    m_autoScrollTimer.IsEnabled = true;
                    // DoDragDrop blocks until drop or cancel, so the timer runs and the IsDragged
                    // flag stays set only for the length of the drag.
                    DragDrop.DoDragDrop(this, args.DraggedData, args.DragEffects);
                    m_autoScrollTimer.IsEnabled = false;
                    (SelectedItemContainer).IsDragged = false;
                }
            }
        }

        /// <summary>
        /// Uses the last drag position in this control's coordinates. Within 50 px of the top
        /// scrolls up one line, within 20 px of the bottom scrolls down. Example: height 400, Y 390
        /// is above 380, so one line down.
        /// </summary>
        void m_autoScrollTimer_TickHandler(object sender, EventArgs e)
        {
            ScrollViewer vertSCV = (ScrollViewer)this.GetTemplateChild("vertSCV");
            if (vertSCV != null)
            {
                Rect rect = new Rect(new Point(0, 0), this.RenderSize);
                if (rect.Contains(m_dragLastPos))
                {
                    if (m_dragLastPos.Y < 50)
                    {
                        // Keeps the bar's next Scroll event from writing back its value after the
                        // viewer moves.
                        m_DisableNotifyChangedSCB = true;
                        ScrollBar.LineUpCommand.Execute(null, vertSCV);
                    }
                    else if (m_dragLastPos.Y > this.RenderSize.Height - 20)
                    {
                        m_DisableNotifyChangedSCB = true;
                        ScrollBar.LineDownCommand.Execute(null, vertSCV);
                    }
                }
            }
        }

        /// <summary>
        /// Updated by OnDragOver while a drag is over this control and read by the auto-scroll
        /// timer.
        /// </summary>
        private Point m_dragLastPos;

        /// <summary>
        /// Gets item container at given position relative to this control
        /// </summary>
        /// <param name="relPoint"></param>
        /// <returns></returns>
        public TreeListViewItem GetItemContainerUnderCursor(Point relPoint)
        {
            TreeListViewItem item = null;
            FrameworkElement element = this.InputHitTest(relPoint) as FrameworkElement;
            while (element != null)
            {
                if (element is TreeListView || element is TreeListViewItem)
                {
                    break;
                }
                else
                {
                    element = VisualTreeHelper.GetParent(element) as FrameworkElement;
                }
            }

            if (element is TreeListViewItem)
            {
                item = element as TreeListViewItem;
            }
            return item;
        }
        #endregion

        #region Multi Select Code

        /// <summary>
        /// Read-only wrapper over the live list, so it reflects later selection changes.
        /// </summary>
        public IList<TreeListViewItem> SelectedItemContainers
        {
            get
            {
                return mSelectedItemContainers.AsReadOnly();
            }
        }

        /// <summary>
        /// Set whenever items or ItemsSource change; consumed and cleared by the next Shift
        /// selection, which rebuilds FlatenedView.
        /// </summary>
        bool mFlatViewDirty;

        internal void OnItemsChanged(ItemsControl container, IEnumerable oldValues, IEnumerable newValues)
        {
            // Only marks the flat view stale; the rebuild is deferred to the next Shift range
            // selection.
            mFlatViewDirty = true;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            OnItemsChanged(this, e.OldItems, e.NewItems);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            mFlatViewDirty = true;
        }

        /// <summary>
        /// Inserts the expanded item's direct children right after it, then recurses into children
        /// that are themselves expanded. Example: item at index 3 with two children puts them at 4
        /// and 5; the recursive call then looks up the child's new index before inserting.
        /// </summary>
        private void OnExpandedItemView(TreeListViewItem expanded, bool checkExpandedSubs)
        {
            if (expanded.HasItems)
            {
                // The parent's generator maps the container back to its data item, which is what
                // flat view records compare on.
                Object expandedItem = ItemsControl.ItemsControlFromItemContainer(
                                            expanded).ItemContainerGenerator.ItemFromContainer(expanded);

                FlatViewItemRecord expandedItemRecord = new FlatViewItemRecord(expandedItem);
                int expandedIndex = FlatenedView.IndexOf(expandedItemRecord);

                for (int i = 0; i < expanded.Items.Count; i++)
                {
                    FlatenedView.Insert(expandedIndex + i + 1,
                                        new FlatViewItemRecord(expanded.Items[i], expandedItem, expanded));

                }

                //find any exapnded subs and call this method on it
                for (int i = 0; i < expanded.Items.Count; i++)
                {
                    // Children without a generated container are skipped by the null check.
                    TreeListViewItem container = (TreeListViewItem)expanded.ItemContainerGenerator.ContainerFromItem(expanded.Items[i]);
                    if (checkExpandedSubs && container != null && container.IsExpanded && container.HasItems)
                    {
                        OnExpandedItemView(container, true);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the direct children's records, then recurses into expanded children so their
        /// descendants are removed too. Removal matches on Item only, so the parent argument in the
        /// record does not affect which entry goes.
        /// </summary>
        private void OnCollapsedItemView(TreeListViewItem collapsed, bool checkExpandedSubs)
        {

            if (collapsed.HasItems)
            {
                //remove their entrances
                for (int i = 0; i < collapsed.Items.Count; i++)
                {
                    FlatenedView.Remove(new FlatViewItemRecord(collapsed.Items[i], collapsed));
                }

                //find any exapnded sub and call this method on it
                for (int i = 0; i < collapsed.Items.Count; i++)
                {
                    TreeListViewItem container = (TreeListViewItem)collapsed.ItemContainerGenerator.ContainerFromItem(collapsed.Items[i]);
                    if (checkExpandedSubs && container != null && container.IsExpanded && container.HasItems)
                    {
                        OnCollapsedItemView(container, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first item which bubbles up to container
        /// </summary>
        /// <param name="container"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private object FindPreviousItem(ItemsControl container, object item)
        {
            int index = container.Items.IndexOf(item);
            if (index < container.Items.Count - 1) return container.Items[index + 1];
            else
            {
                ItemsControl newParentContainer = ItemsControl.ItemsControlFromItemContainer(container);
                if (newParentContainer != null)
                {
                    object parentItem = newParentContainer.ItemContainerGenerator.ItemFromContainer(container);
                    return FindPreviousItem(newParentContainer, parentItem);
                }
                return null;
            }
        }

        /// <summary>
        /// Starts from root items only, then reuses the expand logic so each expanded root
        /// contributes its visible subtree in order.
        /// </summary>
        private void RebuildFlatView()
        {
            FlatenedView.Clear();

            //build first level FlatTreeViewItemRecords
            for (int i = 0; i < this.Items.Count; i++)
            {
                FlatViewItemRecord r = new FlatViewItemRecord(this.Items[i], null, this);
                // Inserting at the item's own index keeps root items in their Items order.
                FlatenedView.Insert(this.Items.IndexOf(Items[i]), r);
            }


            //build expanded child items in this level
            for (int i = 0; i < this.Items.Count; i++)
            {
                TreeListViewItem container = (TreeListViewItem)this.ItemContainerGenerator.ContainerFromItem(Items[i]);
                // Only expanded roots add children; collapsed subtrees stay out of the flat view.
                if (container.IsExpanded)
                {
                    OnExpandedItemView(container, true);
                }
            }
        }

        /// <summary>
        /// Clears all the multi-seleced items
        /// </summary>
        private void ClearMultiSelection()
        {
            // Each container's flag is reset before both lists are emptied, so no row keeps the
            // multi-select look.
            foreach (TreeListViewItem item in mSelectedItemContainers)
                item.IsSelectedMulti = false;

            SelectedItems.Clear();
            mSelectedItemContainers.Clear();
        }

        /// <summary>
        /// Does nothing when the container is not in an ItemsControl. Add and remove are guarded by
        /// Contains, so repeated calls with the same state leave both lists unchanged.
        /// </summary>
        private void ChangeMultiSelection(TreeListViewItem container, bool selected)
        {
            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(container);
            if (parent == null) return;

            Object obj = parent.ItemContainerGenerator.ItemFromContainer(container);

            if (selected)
            {
                if (!SelectedItems.Contains(obj))
                {
                    container.IsSelectedMulti = selected;
                    SelectedItems.Add(obj);
                    mSelectedItemContainers.Add(container);
                }
            }
            else
            {
                if (SelectedItems.Contains(obj))
                {
                    container.IsSelectedMulti = false;
                    SelectedItems.Remove(obj);
                    mSelectedItemContainers.Remove(container);
                }
            }
        }
        #endregion

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Saves the pointer in this control's coordinates for the auto-scroll timer.
            m_dragLastPos = e.GetPosition(this);
        }
        /// <summary>
        /// Picks the template by whether Columns is set at initialization: tlv_template with
        /// columns, tlv_null without.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (this.Columns != null)
                this.Template = this.TryFindResource("tlv_template") as ControlTemplate;
            else
                this.Template = this.TryFindResource("tlv_null") as ControlTemplate;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Later Columns changes swap the template the same way; before initialization the
            // choice is left to OnInitialized.
            if (e.Property == ColumnsProperty && this.IsInitialized)
            {
                if (e.NewValue != null)
                    this.Template = this.TryFindResource("tlv_template") as ControlTemplate;
                else
                    this.Template = this.TryFindResource("tlv_null") as ControlTemplate;
            }
        }
    }
}
