/*
 * Shows a tooltip for the diagram element under the mouse pointer and hides it when that is not
 * wanted. Elements opt in through two attached properties: DeferredToolTip holds the content and
 * ToolTipPlacement holds the placement. Each mouse move calls UpdateHandles, which scans the
 * picked elements, falls back from a port to its parent node, and then opens one ToolTip object
 * held on the DiagramComponent. A MouseLeave on the component posts a callback that closes that
 * same ToolTip. The gesture has no handles and its start, do and end actions are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class HoverGesture : HandleGestureBase
    {
        /// <summary>
        /// Tooltip content attached to a diagram element; the default null means the element shows
        /// no tooltip, and UpdateHandles skips it.
        /// </summary>
        public static readonly DependencyProperty DeferredToolTipProperty = DependencyProperty.RegisterAttached("DeferredToolTip", typeof (object), typeof (HoverGesture), new UIPropertyMetadata(null)); 
        /// <summary>
        /// Where the tooltip opens relative to its element; the default Bottom is also the fallback
        /// UpdateHandles starts from.
        /// </summary>
        public static readonly DependencyProperty ToolTipPlacementProperty = DependencyProperty.RegisterAttached("ToolTipPlacement", typeof (PlacementMode), typeof (HoverGesture), new UIPropertyMetadata(PlacementMode.Bottom)); 

        public static Object GetDeferredToolTip(DependencyObject o) 
        {
            return o.GetValue(DeferredToolTipProperty); 
        }

        public static void SetDeferredToolTip(DependencyObject o, Object tr) 
        {
            o.SetValue(DeferredToolTipProperty, tr); 
        }

        public static PlacementMode GetToolTipPlacement(DependencyObject obj)
        {
            return (PlacementMode)obj.GetValue(ToolTipPlacementProperty);
        }

        public static void SetToolTipPlacement(DependencyObject obj, PlacementMode value)
        {
            obj.SetValue(ToolTipPlacementProperty, value);
        }

        /// <summary>
        /// Recomputing on every move makes the tooltip follow whichever element is under the
        /// pointer, or close when none qualifies.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            UpdateHandles(); 
        }

        public override IEnumerable<HandleBase> GetHandles()
        {
            // no handles, just a tooltip
            return Enumerable.Empty<HandleBase>(); 
        }

        /// <summary>
        /// No handles are ever produced, so the handle set never changes.
        /// </summary>
        public override bool HasChangedHandles
        {
            get { return false; }
        }

        /// <summary>
        /// Only MouseLeave events raised by the DiagramComponent itself are handled; the close is
        /// posted to the UI context so it runs after the current event has been processed.
        /// </summary>
        public override void OnGeneralInput(RoutedEventArgs e)
        {
            if (e.RoutedEvent == Mouse.MouseLeaveEvent && e.Source is DiagramComponent)
            {
                GlobalContext.UIContext.Post(_ =>
                {
                    // now we close the tooltip
                    var dc = e.Source as DiagramComponent;
                    if (dc == null) return;

                    var tt = dc.ToolTip as ToolTip;
                    if (tt != null) tt.IsOpen = false;
                }, null);
            }
        }

        /// <summary>
        /// Finds the first picked element that carries tooltip content, then either closes the
        /// component's tooltip (nothing found, or a drag, rubber band, selection or link finish is
        /// active) or refills and opens it.
        /// </summary>
        public override void UpdateHandles()
        {
            DiagramElementBase picked = null;
            Object ttObj = null;
            object dc = null;
            PlacementMode ttp = PlacementMode.Bottom;

            // no tooltip while dragging, rubber-banding, selecting or linking
            bool noTooltipDueToDrag = Environment.CurrentManipulatorGesture is DraggingGesture || Environment.CurrentManipulatorGesture is RubberBandGesture || Environment.CurrentManipulatorGesture is RALROVO.Diagrams.Wpf.Tools.GesturesBase.SelectGesture || Environment.CurrentManipulatorGesture is FinishLinkingGesture;
            // search hit list for element to retrieve tooltip...
            foreach (var d in Environment.TreePickedObjects.OfType<DiagramElementBase>()) 
            {
                // Picked objects are examined in hit-list order; if none has content, picked ends
                // up as the last one examined and ttObj stays null.
                picked = d;
                ttObj = picked != null ? picked.GetValue(DeferredToolTipProperty) : null;
                if (picked != null) ttp = (PlacementMode)picked.GetValue(ToolTipPlacementProperty);
                dc = ((FrameworkElement)picked)?.DataContext;

                // Example: a port with no DeferredToolTip on a node that has one yields the node's
                // content, placement and DataContext, with the node as placement target.
                if (picked is Diagrams.Graphs.Wpf.GraphicalPort)
                {
                    picked = ((Diagrams.Graphs.Wpf.GraphicalPort)picked).ParentGraphicalNode;
                    if (ttObj==null)
                    {
                        ttObj = picked.GetValue(DeferredToolTipProperty); 
                        ttp = (PlacementMode)picked.GetValue(ToolTipPlacementProperty);
                        dc = ((FrameworkElement)picked).DataContext;
                    }
                }

                // The first element that yields content wins.
                if (ttObj!=null) break;
            }

            var dcn = DiagramComponent;
            // Without a component there is nowhere to host the tooltip.
            if (dcn == null) return;
            var tt = ((FrameworkElement)dcn)?.ToolTip as ToolTip;

            if (picked == null || ttObj == null || noTooltipDueToDrag)
            {
                if (tt != null) tt.IsOpen = false; // hide open tooltip
                return;
            }

            // kill parents
            var cc = (ttObj as FrameworkElement)?.Parent as ContentControl;
            // The content element may still be the Content of an earlier ContentControl; WPF lets
            // an element have only one logical parent, so it is detached before being placed in
            // the ToolTip.
            if (cc != null)
                cc.Content = null;

           
            // tooltips now work also for ports
            if (picked is Diagrams.Graphs.Wpf.GraphicalPort)
                picked = ((Diagrams.Graphs.Wpf.GraphicalPort)picked)?.ParentGraphicalNode;


            // One ToolTip instance is reused across moves and created only the first time.
            if (tt == null)
                tt = new ToolTip();

            // necessary to not redirect (i.e. don't destroy) extants:
            ((FrameworkElement)dcn).ToolTip = null;
            tt.Content = ttObj;
            tt.DataContext = dc;
            tt.PlacementTarget = picked;
            tt.Placement = ttp;
            ((FrameworkElement)dcn).ToolTip = tt;
            // Opened last, after content, DataContext, target and placement are all set.
            tt.IsOpen = true;
        }

        protected override void DoAction(MouseEventArgs e)
        {
        }

        protected override void EndAction(MouseEventArgs e)
        {
        }

        protected override void StartAction(MouseEventArgs e)
        {
        }
    }
}
