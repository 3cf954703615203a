/*
 * Supplies the view-to-view-model adapters for the HMI graphic editor, with one extra
 * "drop_adapter" placed ahead of the general defaults. That adapter attaches an
 * HmiPageSwitchDragHelper to a framework element whose view model is a GraphicEditorPageView, and
 * returns the helper's Dispose as the detach action. The helper listens to preview drag events.
 * Resting over an unselected page for 400 ms selects that page, and a drop creates gadgets on the
 * page, either from dragged gadget definitions or as image gadgets from dragged solution items. A
 * lock guards the timer and the switch flag because the System.Threading.Timer callback runs on a
 * pool thread; selection changes are marshalled back through the element's dispatcher.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf.HmiDragAndDrop;
using RALROVO.Core.Extensions;
using RALROVO.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using RALROVO.Controls.Wpf.HmiDragAndDrop;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class HmiGraphicDragAndDropAdapters
    {
        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters;

        #region Drop

        private static readonly ViewToViewModelAdapter[] m_Adapters =
        [
            new(
                "drop_adapter", static (element, viewModel) =>
                {
                    // Stays null when the element or view model does not match, so the adapter
                    // does nothing for them.
                    Action? result = null;

                    if (element is System.Windows.FrameworkElement frameworkElement && viewModel is GraphicEditorPageView)
                        result = new HmiPageSwitchDragHelper(
                            frameworkElement as System.Windows.FrameworkElement,
                            viewModel as GraphicEditorPageView
                        ).Dispose;

                    return result;
                }
            )
        ];

        static HmiGraphicDragAndDropAdapters()
        {
            // This adapter comes first, then ViewToViewModelAdapters.DefaultAdapters. Concat is
            // deferred, so the general list is read each time DefaultAdapters is enumerated.
            DefaultAdapters = m_Adapters.Concat(ViewToViewModelAdapters.DefaultAdapters);
        }

        public class HmiPageSwitchDragHelper : IDisposable
        {
            private readonly object m_Lock = new object();

            public HmiPageSwitchDragHelper(FrameworkElement frameworkElement, GraphicEditorPageView graphicEditorPage)
            {
                // Throws before any handler is hooked.
                if (frameworkElement == null || graphicEditorPage == null)
                    throw new ArgumentNullException();

                m_Element = frameworkElement;
                m_Page = graphicEditorPage;

                m_Element.PreviewDragEnter  += Element_PreviewDragEnter;
                m_Element.PreviewDragOver   += Element_PreviewDragOver;
                m_Element.PreviewDragLeave  += Element_PreviewDragLeave;
                m_Element.PreviewDrop       += Element_PreviewDrop;
                // The element only receives drag events when AllowDrop is true.
                m_Element.AllowDrop          = true;
            }


            /// <summary>
            /// Items arrive as an XML string in their own data format. CopyHelper.FromXml rebuilds
            /// them, and only Item instances are kept. Without that format the result is empty.
            /// </summary>
            private IEnumerable<Item> GetDraggedItems(DragEventArgs e)
            {
                string? itemsAsXml = e.Data.GetData("{04EA63E6-98D0-4D06-96F6-8E98FD0923B2}") as string;

                return  itemsAsXml == null
                        ? Enumerable.Empty<Item>()
                        : CopyHelper.FromXml(itemsAsXml)
                                    .OfType<Item>();
            }

            /// <summary>
            /// Gadget definitions arrive in a DragAndDropDataContext; only drag targets that are
            /// HmiGraphicGadgetDefinition count.
            /// </summary>
            private IEnumerable<HmiGraphicGadgetDefinition> GetDraggedDefinitions(DragEventArgs e)
            {
                if (e.Data.GetData("{A8636D1F-6900-4AE5-85F4-4AA41E86997A}") is DragAndDropDataContext ddc)
                {
                    return ddc.DraggedEntries.Select(item => item.DragTarget).OfType<HmiGraphicGadgetDefinition>();
                }

                return Enumerable.Empty<HmiGraphicGadgetDefinition>();
            }

            /// <summary>
            /// Stops any pending switch timer first. Definitions take priority, and solution items
            /// are looked at only when no definitions are present.
            /// </summary>
            private void Element_PreviewDrop(object sender, DragEventArgs e)
            {
                lock (m_Lock)
                {
                    if (m_Timer != null)
                    {
                        m_Timer.Dispose();
                        m_Timer = null;
                    }

                    if (m_Element == null)
                        return;

                    var page        = m_Page;
                    var createdAny  = false;

                    if (GetDraggedDefinitions(e) is {} hmiDefinitions && hmiDefinitions.Any())
                    {
                        e.Handled   = true;

                        // The current selection is cleared, then each gadget is created at 0,0
                        // inside one ChangeContext named for the kind of drop.
                        page.SelectAllGadgets(false);

                        using var _ = new ChangeContext("HmiGraphicEditor-DropFromGadgetExplorer");

                        foreach (var definition in hmiDefinitions.OfType<HmiGraphicGadgetDefinition>())
                            page.CreateGadgetInstance(definition, 0, 0, null);
                    }
                    else if (GetDraggedItems(e) is {} items && items.Any())
                    {
                        e.Handled       = true;
                        createdAny      = true;
                        // Move is removed from the effects, so the drag is reported as a copy or
                        // link, never as a move of the source.
                        e.Effects      &= ~DragDropEffects.Move;

                        page.SelectAllGadgets(false);

                        using var _ = new ChangeContext("HmiGraphicEditor-DropFromSolutionExplorer");

                        foreach (var item in items)
                        {
                            var docReference    = item.GetRef();
                            // Each item becomes an image gadget whose Source is the item's
                            // reference. Image resources also pass their size, truncated by the
                            // int cast; for example, 120.7 by 80.2 gives 120 by 80.
                            var propertyValues  = new Dictionary<PropertyDefinitionBase, object?>
                            {
                                {GadgetProperties.SourceProperty, docReference}
                            };

                            if (item.IsItem("hmi_resources_image"))
                            {
                                var imageResContent = HmiResourcesManager.Current.GetImageResource(docReference)?.Content;

                                if (imageResContent != null)
                                {
                                    propertyValues[GadgetProperties.WidthProperty] = (int) imageResContent.Width;
                                    propertyValues[GadgetProperties.HeightProperty] = (int) imageResContent.Height;
                                }
                            }

                            page.CreateGadgetInstance(HmiGraphicGadgetDefinitions.ImageGadget, 0, 0, propertyValues);
                        }
                    }

                    // createdAny is set only by the solution-item branch. If the hover timer has
                    // not already switched, the page is then selected asynchronously: other
                    // selected pages of the same editor are deselected, and focus is reclaimed for
                    // this page.
                    if (createdAny && !m_FinishedSwitch)
                    {
                        m_Element.Dispatcher?.InvokeAsync(() =>
                        {
                            if (page == null)
                                return;

                            var editorView = page.Editor;

                            if (editorView == null)
                                return;

                            editorView.ReclaimFocus   = page;
                            var switchedPage = page;
                        
                            foreach (var p in editorView.Pages.Where(p => p.IsSelected && p != switchedPage))
                                p.IsSelected = false;

                            page.IsSelected = true;
                        });
                    }
                }

                // Reset after each drop so the next drag over this page can switch again.
                m_FinishedSwitch = false;
            }

            /// <summary>
            /// For recognised data, leaving cancels the pending switch and shows no effect. The
            /// event is marked handled in every case.
            /// </summary>
            private void Element_PreviewDragLeave(object sender, DragEventArgs e)
            {
                if (    GetDraggedDefinitions(e).Any()
                    ||  GetDraggedItems(e).Any()
                )
                {
                    e.Effects = DragDropEffects.None;

                    lock (m_Lock)
                    {
                        if (m_Timer != null)
                        {
                            m_Timer.Dispose();
                            m_Timer = null;
                        }

                        m_FinishedSwitch = false;
                    }
                }

                e.Handled = true;
            }

            private void Element_PreviewDragOver(object sender, DragEventArgs e)
            {
                bool contains = false;

                if (GetDraggedDefinitions(e).Any())
                {
                    // Definitions keep only the Copy and Move bits the source allows; for solution
                    // items, Move is removed.
                    e.Effects   = (e.AllowedEffects & DragDropEffects.Copy) | (e.AllowedEffects & DragDropEffects.Move);
                    contains    = true;
                }
                else if (GetDraggedItems(e).Any())
                {
                    e.Effects   &= ~DragDropEffects.Move;
                    contains    = true;
                }

                if (contains)
                {
                    lock (m_Lock)
                    {
                        // There is nothing to restart if no timer is pending (the page was already
                        // selected on enter) or the switch has already happened.
                        if (m_Timer == null || m_FinishedSwitch)
                            return;

                        var point = e.GetPosition(m_Element);

                        // Moving more than one unit from the last rest point restarts the 400 ms
                        // countdown, so the switch fires only after the pointer pauses. For
                        // example, a move from (10,10) to (10.5,10.5) is about 0.71 and keeps the
                        // timer running, while a move to (12,10) is 2 and restarts it.
                        if (Distance(point, m_InitialPoint) > 1)
                        {
                            m_Timer.Change(400, Timeout.Infinite);
                            m_InitialPoint = point;
                        }
                    }

                    e.Handled = true;
                }
            }

            private void Element_PreviewDragEnter(object sender, DragEventArgs e)
            {
                var contains = false;
                if (GetDraggedDefinitions(e).Any())
                {
                    e.Effects   = (e.AllowedEffects & DragDropEffects.Copy) | (e.AllowedEffects & DragDropEffects.Move);
                    contains    = true;
                }
                else if (GetDraggedItems(e).Any())
                {
                    e.Effects  &= ~DragDropEffects.Move;
                    contains    = true;
                }

                if (contains)
                {
                    // sends focus to tabcontrol if outside focus
                    var tabControl = VisualTreeHelpers.FindVisualParent<TabControl>(m_Element);
                    // Keyboard focus moves to the enclosing TabControl when it is not already
                    // inside it.
                    if (tabControl != null && !tabControl.IsKeyboardFocusWithin)
                        tabControl.Focus();

                    // An already selected page needs no switch timer.
                    if (m_Page.IsSelected)
                        return;

                    lock (m_Lock)
                    {
                        if (m_Timer != null)
                        {
                            m_Timer.Dispose();
                            m_Timer = null;
                        }

                        // Any earlier timer has been disposed. The new one is due in 400 ms with
                        // an Infinite period, so it fires once unless DragOver moves it again.
                        m_Timer = new Timer(PageSwitchTimerCallback);
                        m_InitialPoint = e.GetPosition(m_Element);

                        m_Timer.Change(400, Timeout.Infinite);
                    }

                    e.Handled = true;
                }
            }

            /// <summary>
            /// Euclidean distance; for example, (0,0) to (3,4) gives 5.
            /// </summary>
            private double Distance(Point p1, Point p2)
            {
                var dx = p1.X - p2.X;
                var dy = p1.Y - p2.Y;

                return Math.Sqrt(dx * dx + dy * dy);
            }

            /// <summary>
            /// Runs on a pool thread. The flag is set under the lock before scheduling, so a second
            /// tick or a later drop does not switch again. The page change itself runs on the
            /// element's dispatcher.
            /// </summary>
            private void PageSwitchTimerCallback(object state)
            {
                lock (m_Lock)
                {
                    if (m_FinishedSwitch)
                        return;

                    m_FinishedSwitch = true;

                    if (m_Element == null)
                        return;

                    var page = m_Page;

                    var dispatcher = m_Element.Dispatcher;

                    dispatcher?.InvokeAsync(() =>
                    {
                        if (page == null)
                            return;

                        var currentEditor = page.Editor;

                        if (currentEditor == null)
                            return;

                        currentEditor.ReclaimFocus = page;

                        VisualTreeHelpers.FindVisualParent<TabControl>(m_Element);

                        foreach (var otherPage in currentEditor.Pages.Where(t => t.IsSelected && t != page))
                            otherPage.IsSelected = false;

                        page.IsSelected = true;
                        currentEditor.ReclaimFocus = page;
                    });
                }
            }
            #endregion

            /// <summary>
            /// Both become null after Dispose; the drop and timer paths return early when m_Element
            /// is null.
            /// </summary>
            private FrameworkElement? m_Element;
            private GraphicEditorPageView? m_Page;
            private Timer? m_Timer;
            /// <summary>
            /// True once the page has switched for the current drag. It is cleared on leave and
            /// after a drop.
            /// </summary>
            private bool m_FinishedSwitch;
            private Point m_InitialPoint;

            /// <summary>
            /// Under the lock, marks the switch as finished, stops the timer, unhooks the drag
            /// enter, leave and over handlers, and drops the references to the element and page.
            /// </summary>
            public void Dispose()
            {
                lock (m_Lock)
                {
                    m_FinishedSwitch = true;

                    if (m_Timer != null)
                    {
                        m_Timer.Dispose();
                        m_Timer = null;
                    }

                    m_Element.PreviewDragEnter -= Element_PreviewDragEnter;
                    m_Element.PreviewDragLeave -= Element_PreviewDragLeave;
                    m_Element.PreviewDragOver  -= Element_PreviewDragOver;

                    m_Element = null;
                    m_Page = null;
                }
            }
        }
    }
}
