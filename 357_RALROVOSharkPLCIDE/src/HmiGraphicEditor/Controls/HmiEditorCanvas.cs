/*
 * Hosts an HMI page on a WPF canvas and turns mouse, drag-and-drop and arrow-key input into edits
 * on the bound page view. Setting PageView links the view back to this canvas, and a locked page
 * rejects drags. Drops create gadget instances at the cursor, each later one offset by one grid
 * step, inside one change context. Arrow keys move the selected top-level gadgets as previews, and
 * a one-shot 500 ms timer, guarded by m_TimerLocker and m_SupressTimerTick, commits them to
 * history once keys are released or no key event arrives in time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf.HmiDragAndDrop;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls
{
    /// <summary>   The hmi editor canvas. </summary>
    public class HmiEditorCanvas : Canvas
    {
        #region Internal data

        /// <summary>   Identifies the <see cref="ScrollViewer"/> dependency property. </summary>
        public static readonly DependencyProperty ScrollViewerProperty = DependencyProperty.Register(nameof(ScrollViewer), typeof(ScrollViewer), typeof(HmiEditorCanvas));

        /// <summary>   Identifies the <see cref="PageView"/> dependency property. </summary>
        public static readonly DependencyProperty PageViewProperty = DependencyProperty.Register(nameof(PageView), typeof(IGraphicEditorGraphicPageView), typeof(HmiEditorCanvas), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPageViewChanged));

        /// <summary> The rubberband start point. </summary>
        private Point? m_rubberbandStartPoint;

        /// <summary>
        /// One-shot timer that exists only while a keyboard move is pending; its callback or a key
        /// event with no arrow key held commits the previewed moves and disposes it.
        /// </summary>
        private Timer m_CommitMoveTimer;
        /// <summary>
        /// When true, a timer callback that takes the lock returns without committing; it is set
        /// around timer resets and key-driven commits so the callback skips a commit there.
        /// </summary>
        private bool m_SupressTimerTick;

        /// <summary>
        /// Guards the timer, the suppress flag and m_CurrentGadgets, because System.Threading.Timer
        /// callbacks run on a thread-pool thread while the key handlers run on the UI thread.
        /// </summary>
        private readonly object m_TimerLocker = new object();
        /// <summary>
        /// Gadgets whose previews await commit for the current keyboard move; null when no move is
        /// pending.
        /// </summary>
        private List<IGraphicGadgetView> m_CurrentGadgets;


        #endregion
        #region Public properties

        /// <summary> Gets or sets
        /// a reference to the scroll-viewer containing this canvas.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
            set { SetValue(ScrollViewerProperty, value); }
        }


        /// <summary>
        /// Forgets the start point stored by OnMouseLeftButtonDown, so no rubberband gesture is
        /// left in progress.
        /// </summary>
        internal void OnRubberbandEnded(RubberbandAdorner rubberbandAdorner)
        {
            m_rubberbandStartPoint = null;
        }


        /// <summary> Gets or sets the page view associated with this canvas. </summary>
        /// <value> The page view. </value>
        public IGraphicEditorGraphicPageView PageView
        {
            get { return (IGraphicEditorGraphicPageView)GetValue(PageViewProperty); }
            set { SetValue(PageViewProperty, value); }
        }


        #endregion
        #region Construction


        /// <summary> Creates a new instance of <see cref="HmiEditorCanvas"/>. </summary>
        public HmiEditorCanvas()
        {
            // Without AllowDrop WPF does not raise the drag and drop overrides below for this
            // canvas.
            AllowDrop = true;
        }


        /// <summary>   Executes the create automation peer action. </summary>
        /// <returns>   an automation peer. </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FrameworkElementAutomationPeer(this);
        }


        /// <summary>   Executes the page view changed action. </summary>
        /// <param name="d">    The dependency object. </param>
        /// <param name="e">    Dependency property changed event information. </param>
        private static void OnPageViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a non-null new view is wired to this canvas; a replaced view keeps its old
            // Canvas reference.
            if(e.NewValue is IGraphicEditorGraphicPageView pageView)
            {
                pageView.Canvas = d as HmiEditorCanvas;
            }
        }

        /// <summary>   Determines if we can page locked. </summary>
        /// <returns>   True if page locked, false if not. </returns>
        private bool IsPageLocked()
        {
            // Any other view type, including null, counts as unlocked.
            return !(PageView is GraphicEditorPageView view) ? false : view.IsLocked;
        }


        /// <summary>   Executes the preview drag enter action. </summary>
        /// <param name="e">    Drag event information. </param>
        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);

            // A locked page refuses every drag. Otherwise gadget definitions are accepted as they
            // are, while a solution-explorer drag needs at least one item and every item must be
            // an image resource.
            if(IsPageLocked())
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
            else if(!GetDraggedDefinitions(e).Any())
            {
                IEnumerable<Item> draggedItems = GetDraggedItems(e);
                if(!draggedItems.Any() || !draggedItems.All(item => item.IsAnyItemOf("hmi_resources_default_image", "hmi_resources_image")))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>   Executes the drag over action. </summary>
        /// <param name="e">    Drag event information. </param>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            if(IsPageLocked())
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if(!GetDraggedDefinitions(e).Any())
            {
                IEnumerable<Item> draggedItems = GetDraggedItems(e);
                if(!draggedItems.Any() || !draggedItems.All(item => item.IsAnyItemOf("hmi_resources_default_image", "hmi_resources_image")))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                // Unlike the enter handler, an accepted image drag is marked handled here;
                // definition drags are left unhandled.
                e.Handled = true;
            }
        }

        /// <summary>   Executes the drop action. </summary>
        /// <param name="e">    Drag event information. </param>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // Drops do nothing unless the page view is a GraphicEditorPageView.
            if(!(PageView is GraphicEditorPageView view))
            {
                return;
            }

            // Drop point in canvas coordinates; it becomes the position of the first created
            // gadget.
            Point position = e.GetPosition(this);

            IEnumerable<HmiGraphicGadgetDefinition> draggedDefinitions = GetDraggedDefinitions(e);
            if(draggedDefinitions.Any())
            {
                view.SelectAllGadgets(false);
                int gridSize = view.GridSize;
                // All instances from one drop are created inside one named change context.
                using(new ChangeContext("HmiGraphicEditor-DropFromGadgetExplorer"))
                {
                    foreach(HmiGraphicGadgetDefinition definition in draggedDefinitions.OfType<HmiGraphicGadgetDefinition>())
                    {
                        view.CreateGadgetInstance(definition, (int)position.X, (int)position.Y, null);
                        // Each later gadget shifts diagonally by one grid step: with grid 10 and a
                        // drop at (100, 40), three definitions land at (100, 40), (110, 50) and
                        // (120, 60).
                        position.X += gridSize;
                        position.Y += gridSize;
                    }
                }
            }
            else
            {
                IEnumerable<Item> draggedItems = GetDraggedItems(e);
                if(draggedItems.Any() && draggedItems.All(item => item.IsAnyItemOf("hmi_resources_default_image", "hmi_resources_image")))
                {
                    view.SelectAllGadgets(false);
                    int gridSize = view.GridSize;
                    int pageWidth = view.Width;
                    int pageHeight = view.Height;

                    // Link is removed from the effect reported back to the drag source, so only
                    // the other allowed effects remain.
                    e.Effects &= ~DragDropEffects.Link;
                    using(new ChangeContext("HmiGraphicEditor-DropFromSolutionExplorer"))
                    {
                        foreach(Item solItem in draggedItems)
                        {
                            ItemReference reference = solItem.GetRef();

                            // The image gadget's Source property is set to a reference to the
                            // dropped solution item.
                            Dictionary<PropertyDefinitionBase, object> propertyValuesByDefinition = new Dictionary<PropertyDefinitionBase, object>
                            {
                                { GadgetProperties.SourceProperty, reference }
                            };

                            // Acquire the resource.
                            IHmiImageResourceContent imageContent = HmiResourcesManager.Current.GetImageResource(reference)?.Content;
                            // When the resource content is found, the gadget takes the image's
                            // size truncated to int; otherwise only Source is passed.
                            if(imageContent != null)
                            {
                                propertyValuesByDefinition[GadgetProperties.WidthProperty] = (int)imageContent.Width;
                                propertyValuesByDefinition[GadgetProperties.HeightProperty] = (int)imageContent.Height;
                            }

                            view.CreateGadgetInstance(HmiGraphicGadgetDefinitions.ImageGadget, (int)position.X, (int)position.Y, propertyValuesByDefinition);

                            // And increase the position for the next gadget
                            position.X += gridSize;
                            position.Y += gridSize;
                        }
                    }
                }
            }

            // Takes keyboard focus so the arrow-key handlers get input right after a drop.
            if(!this.IsFocused)
                this.Focus();
        }

        /// <summary>   Gets the dragged items. </summary>
        /// <param name="e">    Drag event information. </param>
        /// <returns>   The dragged items. </returns>
        private IEnumerable<Item> GetDraggedItems(DragEventArgs e)
        {
            // The solution-explorer payload arrives as an XML string under a custom data format; a
            // missing or non-string payload yields no items.
            string xml = e.Data.GetData("{04EA63E6-98D0-4D06-96F6-8E98FD0923B2}") as string;
            if(xml == null)
            {
                return Enumerable.Empty<Item>();
            }

            // CopyHelper turns the XML back into objects, and only those that are Items are kept.
            var copyData = CopyHelper.FromXml(xml);
            return copyData.OfType<Item>();
        }

        /// <summary>   Gets the dragged definitions. </summary>
        /// <param name="e">    Drag event information. </param>
        /// <returns>   The dragged definitions. </returns>
        private IEnumerable<HmiGraphicGadgetDefinition> GetDraggedDefinitions(DragEventArgs e)
        {
            // no content, no definition
            if(!(e.Data.GetData("{A8636D1F-6900-4AE5-85F4-4AA41E86997A}") is DragAndDropDataContext dataContext)) { return Enumerable.Empty<HmiGraphicGadgetDefinition>(); }
            // Only entries whose DragTarget is a gadget definition are kept; casting to object
            // first lets OfType filter any DragTarget type.
            return dataContext.DraggedEntries.Select(item => (object)item.DragTarget).OfType<HmiGraphicGadgetDefinition>();
        }


        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown" /> event
        /// occurs.
        /// </summary>
        /// <param name="e">    The event data. </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Only clicks whose source is the canvas itself start a rubberband and clear the
            // selection; clicks on child elements just focus the canvas.
            if(e.Source == this)
            {
                m_rubberbandStartPoint = e.GetPosition(this);

                // Clear selection unless the Ctrl key is pressed.
                if(!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Here the DataContext, not PageView, serves as the page view, as in the key
                    // handler; deselection runs inside a RubberbandSelectionContext.
                    if(this.DataContext is IGraphicEditorGraphicPageView graphicView)
                    {
                        using(new RubberbandSelectionContext())
                        {
                            graphicView.SelectAllGadgets(false);
                        }
                    }
                }

                // The adorner is added only if an adorner layer exists above the canvas, and it
                // gets the start point of the gesture.
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if(adornerLayer != null)
                {
                    RubberbandAdorner adorner = new RubberbandAdorner(this, m_rubberbandStartPoint);
                    adornerLayer.Add(adorner);
                }
            }
            if(!this.IsFocused)
                this.Focus();
        }


        /// <summary>
        /// Ends a keyboard move once no arrow key is held, committing the pending previews; while
        /// another arrow key is still down it pushes the commit deadline back another 500 ms.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // Read after the release, so it says whether any other arrow key is still held.
            bool keyDown = Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Right) || Keyboard.IsKeyDown(Key.Down);

            lock(m_TimerLocker)
            {
                if(m_CommitMoveTimer != null)
                {
                    if(!keyDown)
                    { 
                        m_SupressTimerTick = true;
                        // Change(0, -1) schedules an immediate single tick; with the flag set,
                        // that tick returns without committing once it gets the lock.
                        m_CommitMoveTimer.Change(0, -1);
                        // Releasing and retaking the lock lets a callback already waiting on it
                        // run and exit before the commit.
                        Monitor.Exit(m_TimerLocker);
                        Monitor.Enter(m_TimerLocker);
                        CommitChanges();
                        // Checked again because the lock was released in between.
                        if(m_CommitMoveTimer != null)
                        {
                            m_CommitMoveTimer.Dispose();
                            m_CommitMoveTimer = null;
                        }
                        m_SupressTimerTick = true;
                        return;
                    }                    
                    
                    // key repeat received, reset timer
                    m_SupressTimerTick = true;
                    // The lock is released while resetting so a callback blocked on it can finish;
                    // the flag stays true over that window, so such a callback skips its commit.
                    Monitor.Exit(m_TimerLocker);
                    m_CommitMoveTimer.Change(500, -1);
                    Monitor.Enter(m_TimerLocker);
                    m_SupressTimerTick = false;
                }
            }
           
        }

        /// <summary>
        /// Moves the selected top-level gadgets one grid step per arrow-key press or repeat, as
        /// previews, and keeps the commit deadline 500 ms after the last key event.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Only accept key events when our data context is an instance of GraphicEditorPageView.
            GraphicEditorPageView pageView = this.DataContext as GraphicEditorPageView;
            if(pageView == null) { return; }

            // The key move distance is equal to the grid size, and must NEVER cause gadgets to
            // exceed the page boundaries.
            int keyMoveDistance = pageView.GridSize;
            int pageWidth = pageView.Width;
            int pageHeight = pageView.Height;


            // True if any arrow key is down now, not only the key that raised this event.
            bool keyDown = Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Right) || Keyboard.IsKeyDown(Key.Down);
            lock(m_TimerLocker)
            {
                if(m_CommitMoveTimer != null)
                {
                    if(!keyDown) // gadget moved but keys are no longer pressed, stop timer and apply changes to history
                    {                        
                        m_SupressTimerTick = true;
                        m_CommitMoveTimer.Change(0, -1);
                        Monitor.Exit(m_TimerLocker);
                        Monitor.Enter(m_TimerLocker);
                        CommitChanges();
                        if(m_CommitMoveTimer != null)
                        {
                            m_CommitMoveTimer.Dispose();
                            m_CommitMoveTimer = null;
                        }
                        m_SupressTimerTick = true;
                        return;
                    }
                    // key repeat received, reset timer & check for changes

                    // Collect selected gadget views
                    List<IGraphicGadgetView> selectedItems = ((IGraphicEditorGraphicPageView)pageView).Gadgets.OfType<IGraphicGadgetView>().Where(g => g.IsSelected && g.ParentGroupId.Equals(Guid.Empty)).ToList();
                    
                    // If the selection changed mid-move, gadgets that left it have their previews
                    // committed in their own change context and tracking switches to the new list.
                    // Order counts: tracked [A, B] against [B, C] commits A and tracks [B, C].
                    if(m_CurrentGadgets == null || m_CurrentGadgets.Count != selectedItems.Count || !m_CurrentGadgets.SequenceEqual(selectedItems))
                    {
                        if(m_CurrentGadgets != null)
                        {                            
                            var missingItems = m_CurrentGadgets.Where(gadget => !selectedItems.Contains(gadget)).ToList();
                            if(missingItems.Count > 0)
                            {
                                using(new ChangeContext("HmiGraphicEditor - Move Gadgets (keyboard)"))
                                {
                                    foreach(IGraphicGadgetView view in missingItems)
                                    {
                                        view.CommitPreview();
                                    }
                                }
                            }
                        }                        
                        
                        m_CurrentGadgets = selectedItems;
                    }

                    // Move the selection
                    m_SupressTimerTick = true;
                    // Same reset pattern as in the key-up handler: the flag covers the unlocked
                    // window while the deadline moves back to 500 ms.
                    Monitor.Exit(m_TimerLocker);
                    m_CommitMoveTimer.Change(500, -1);
                    Monitor.Enter(m_TimerLocker);
                    m_SupressTimerTick = false;
                    // Only gadgets not yet previewing start one, so gadgets that just joined the
                    // selection begin previewing without restarting the others.
                    foreach(IGraphicGadgetView gadget in selectedItems.Where(gadget => !gadget.IsInPreview))
                    {
                        gadget.StartPreview();
                    }

                    MoveGadgets(selectedItems, pageWidth, pageHeight, keyMoveDistance, ScrollViewer);
                    e.Handled = true;
                    return;
                }

                // No move pending and no arrow key held: nothing to do.
                if(!keyDown) { return; }

                #region Existing Code
                // Collect selected gadget views
                List<IGraphicGadgetView> newlySelectedItems = ((IGraphicEditorGraphicPageView)pageView).Gadgets.OfType<IGraphicGadgetView>().Where(g => g.IsSelected && g.ParentGroupId.Equals(Guid.Empty)).ToList();
                // Nothing selected means no move and no timer.
                if(newlySelectedItems.Count == 0)
                    return;

                m_CurrentGadgets = newlySelectedItems;

                m_CurrentGadgets.ForEach(gadget => gadget.StartPreview());

                // After 500 ms without a reset, the callback commits the tracked previews on a
                // thread-pool thread unless suppressed, then disposes the timer.
                m_CommitMoveTimer = new Timer(state =>
                {
                    lock(m_TimerLocker)
                    {
                        if(m_SupressTimerTick) return;                        
                        CommitChanges();
                        if(m_CommitMoveTimer != null)
                        {
                            m_CommitMoveTimer.Dispose();
                            m_CommitMoveTimer = null;
                        }                       
                        
                    }
                }, null, 500, -1);
                MoveGadgets(newlySelectedItems, pageWidth, pageHeight, keyMoveDistance, ScrollViewer);           

                e.Handled = true;
                // Cleared only after the timer exists; the lock held here keeps the callback from
                // reading the flag earlier.
                m_SupressTimerTick = false;
                #endregion
            }
        }

        /// <summary>
        /// Commits each tracked preview inside one change context and drops the list; callers hold
        /// m_TimerLocker, and nothing happens when no move is pending.
        /// </summary>
        private void CommitChanges()
        {
            if(m_CurrentGadgets != null)
            {
                using(new ChangeContext("HmiGraphicEditor - Move Gadgets (keyboard)"))
                {
                    m_CurrentGadgets.ForEach(gadget => gadget.CommitPreview());
                }
                m_CurrentGadgets = null;
            }
        }

        /// <summary>
        /// Builds one shared delta from the arrow keys held now, clamps it so the selection's outer
        /// edges stay on the page, shifts and grid-snaps each gadget, then scrolls the viewer
        /// along.
        /// </summary>
        private static void MoveGadgets(List<IGraphicGadgetView> selectedItems, int pageWidth, int pageHeight, int gridSize, ScrollViewer scrollViewer)
        {
            if(selectedItems.Count == 0) { return; }
            int horizontalMoveDelta = 0;
            int verticalMoveDelta = 0;

            int horizontalMinDelta = 0;
            int verticalMinDelta = 0;

            int horizontalMaxDelta = int.MaxValue;
            int verticalMaxDelta = int.MaxValue;

            // We must make sure that the move delta remains within the constraints of the page, i.e.
            // the leftmost/top/rightmost/bottom-most gadgets of the moved selection must NEVER move
            // outside the page.
            IGraphicGadgetView leftMostItem = selectedItems.OrderBy(g => g.Left).First();
            IGraphicGadgetView rightMostItem = selectedItems.OrderBy(g => g.Right).Last();

            IGraphicGadgetView topMostItem = selectedItems.OrderBy(g => g.Top).First();
            IGraphicGadgetView bottomMostItem = selectedItems.OrderBy(g => g.Bottom).Last();

            // Example: page width 800, leftmost Left 5, rightmost Left 700 and Width 95 give a
            // minimum of -5 and a maximum of 5, so Left with grid 10 yields -10 clamped to -5.
            horizontalMinDelta = -leftMostItem.Left;
            verticalMinDelta = -topMostItem.Top;
            horizontalMaxDelta = pageWidth - rightMostItem.Width - rightMostItem.Left;
            verticalMaxDelta = pageHeight - bottomMostItem.Height - bottomMostItem.Top;

            // Compute the horizontal/vertical adjustment steps taking the maximum bounds into account.
            if(Keyboard.IsKeyDown(Key.Up))
            {
                // Opposite keys cancel: Up and Down together give a vertical delta of 0.
                verticalMoveDelta -= gridSize;
            }

            if(Keyboard.IsKeyDown(Key.Down))
            {
                verticalMoveDelta += gridSize;
            }

            if(Keyboard.IsKeyDown(Key.Left))
            {
                horizontalMoveDelta -= gridSize;
            }

            if(Keyboard.IsKeyDown(Key.Right))
            {
                horizontalMoveDelta += gridSize;
            }

            horizontalMoveDelta = Math.Max(horizontalMinDelta, Math.Min(horizontalMaxDelta, horizontalMoveDelta));
            verticalMoveDelta = Math.Max(verticalMinDelta, Math.Min(verticalMaxDelta, verticalMoveDelta));

            foreach(IGraphicGadgetView item in selectedItems.OfType<IGraphicGadgetView>())
            {
                // We must treat the X and Y coordinates separately in case the user causes the
                // selection to shift in one of the four directions.
                if(horizontalMoveDelta != 0)
                {
                    // The shifted value is written to item.Left first, then replaced by the result
                    // of SnapEdgeToGrid for that position, width, grid and page width.
                    int nextLeft = item.Left += horizontalMoveDelta;
                    item.Left = PageGridHelpers.SnapEdgeToGrid(nextLeft, item.Width, gridSize, pageWidth);
                }

                if(verticalMoveDelta != 0)
                {
                    int nextTop = item.Top += verticalMoveDelta;
                    item.Top = PageGridHelpers.SnapEdgeToGrid(nextTop, item.Height, gridSize, pageHeight);
                }
            }

            // The scroll offset moves by the delta scaled from page units to extent units: extent
            // 1600 on a page width of 800 gives factor 2, so a 10-unit move scrolls 20, capped at
            // the scrollable width.
            if(scrollViewer != null)
            {
                if(horizontalMoveDelta != 0)
                {
                    double horizontalScrollWidth = scrollViewer.ScrollableWidth;
                    // Skipped when the content needs no horizontal scrolling.
                    if(horizontalScrollWidth > 0)
                    {
                        double scrollSize = scrollViewer.ExtentWidth / pageWidth;
                        double currentOffset = scrollViewer.HorizontalOffset;
                        scrollViewer.ScrollToHorizontalOffset(Math.Min(horizontalScrollWidth, currentOffset + horizontalMoveDelta * scrollSize));
                    }
                }

                if(verticalMoveDelta != 0)
                {
                    double verticalScrollWidth = scrollViewer.ScrollableHeight;
                    if(verticalScrollWidth > 0)
                    {
                        double scrollSize = scrollViewer.ExtentHeight / pageHeight;
                        double currentOffset = scrollViewer.VerticalOffset;
                        scrollViewer.ScrollToVerticalOffset(Math.Min(verticalScrollWidth, currentOffset + verticalMoveDelta * scrollSize));
                    }
                }
            }
        }


        #endregion
    }
}
