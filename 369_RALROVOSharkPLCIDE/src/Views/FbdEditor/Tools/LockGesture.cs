/*
 * Offers a single corner handle for a locked-edit session on a diagram and ends that session when
 * the action finishes. The handle is a 10×10 resource-drawn HandleBase whose stroke and fill are
 * bound to its own Highlight flag through a private converter. ComputeCustomTransform moves the
 * handle to the bottom-right corner of a node whose edit mode is Unlocked. EndAction resets the
 * edit mode of every layer child to None, clears the selection, switches the interaction to its
 * next set and stops the gesture. Handles are offered only while something is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Utilities;
using System.Windows;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using System.Windows.Media;
using System.Globalization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class LockGesture : SelectionGestureBase, IHandleProvider
    {
        #region Helper Class
        /// <summary>
        /// Maps a handle's Highlight flag to either a pen or a brush, depending on the target
        /// property's type: highlighted gives a 2-wide YellowGreen pen or the darker translucent
        /// magenta, otherwise a 1-wide black pen or the lighter one.
        /// </summary>
        private class HighlightToStrokeConverter : System.Windows.Data.IValueConverter
        {
            private Pen hPen = new Pen(Brushes.YellowGreen, 2.0);
            private Pen Pen = new Pen(Brushes.Black, 1.0);
            private Brush hBrush = new SolidColorBrush(Color.FromArgb(128, 196, 0, 196));
            private Brush Brush = new SolidColorBrush(Color.FromArgb(128, 240, 0, 240));

            public HighlightToStrokeConverter()
            {
                hPen.Freeze();
                Pen.Freeze();
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Any target type other than Pen is treated as a Brush request.
                if (targetType == typeof(Pen))
                    return ((bool)value) ? hPen : this.Pen;
                else
                    return ((bool)value) ? hBrush : Brush;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// The handle list is built once, so GetHandles always returns the same handle objects.
        /// </summary>
        public LockGesture()
        {
            m_Handles = new List<HandleBase>();
            CreateHandles();
        }

        private void CreateHandles()
        {
            // The shared binding must exist before CreateHandle runs, because each handle binds
            // Stroke and Fill to it.
            bnd = new Binding(); 
            bnd.RelativeSource = RelativeSource.Self;
            bnd.Path = new PropertyPath(HandleBase.HighlightProperty);
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = new HighlightToStrokeConverter();

            // One handle, placed at the right-bottom location kind.
            m_Handles.Add(CreateHandle(CenteredLocationKind.RightBottom, GeometryHandlesResourceHelper.ArrowRotNWKey, GeometryHandlesResourceHelper.ArrowRotNWGrayedKey));
        }

        #endregion

        IList<HandleBase> m_Handles;

        private HandleBase CreateHandle(CenteredLocationKind loc, string geomId, string geomIdH)
        {
            // Drawing and highlight drawing come from resource references, so they resolve against
            // the resources in scope for the handle.
            HandleBase handle = new HandleBase
            {
                Size = new System.Windows.Size(10, 10)
            };

            // Geometry is defined via Resource handles:
            handle.SetResourceReference(HandleBase.HighlightDrawingProperty, geomIdH);
            handle.SetResourceReference(HandleBase.DrawingProperty, geomId);

            SelectionGestureBase.SetLocationKind(handle, loc);
            BindingOperations.SetBinding(handle, GeometryHandle.StrokeProperty, bnd);
            BindingOperations.SetBinding(handle, GeometryHandle.FillProperty, bnd);
            return handle;
        }

        /// <summary>
        /// Translates the handle to the bottom-right corner of an Unlocked node's render bounds in
        /// parent coordinates; if no such node exists, the identity transform is returned.
        /// </summary>
        protected override System.Windows.Media.Transform ComputeCustomTransform(RALROVO.Diagrams.Wpf.HandlesBase.HandleBase hnd)
        {
            Diagrams.Graphs.Wpf.GraphicalNode node = null;
            Transform t = Transform.Identity;
            // The inner loop stops at the first Unlocked node of a layer, and a later layer with
            // such a node replaces the earlier match.
            foreach (var l in DiagramComponent.DiagramTree.Layers)
            {
                foreach (var n in l.Children.OfType<Diagrams.Graphs.Wpf.GraphicalNode>())
                {
                    if (n.GetEditMode() == LockStatus.Unlocked)
                    {
                        node = n;
                        break;
                    }
                }
            }
            if (node != null)
            {
                Rect bounds = TransformationsHelper.ComputeBounds(node, TransformationsHelper.CoordinatesFrameType.Parent, TransformationsHelper.BoundingBoxAccuracyType.RenderBounds);
                var s = bounds.Size;

                Vector v = (Vector)bounds.Location;
                v += new Vector(s.Width, s.Height); 
               
                // Example: bounds at (40,30) with size 120×80 give a translation of (160,110).
                t = new TranslateTransform(v.X, v.Y);
            }
            return t;
        }

        protected override void StartAction(MouseEventArgs e)
        {
        }

        protected override void DoAction(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Ending unlocks nothing in particular: it sets every layer child back to LockStatus.None.
        /// </summary>
        protected override void EndAction(MouseEventArgs e)
        {
            foreach (var l in DiagramComponent.DiagramTree.Layers)
            {
                foreach (var n in l.Children)
                {
                    n.SetEditMode(LockStatus.None);
                }
            }

            // The selection is cleared through the resolved select action, using its Start, Clear
            // and End order.
            var selAct = ActionsResolver.ResolveActionInterface(typeof(Diagrams.Wpf.ActionsBase.ISelectAction), DiagramComponent) as Diagrams.Wpf.ActionsBase.ISelectAction;
            selAct.StartAction(this.DiagramComponent);
            selAct.Clear(this.DiagramComponent);
            selAct.EndAction(this.DiagramComponent);

            // Hands the interaction over to the next gesture set before the gesture marks itself
            // stopped.
            DiagramComponent.DiagramInteraction.SwitchNextSet();
            HasStopped = true;
        }

        /// <summary>
        /// Lazy iterator: no handle is yielded while the logical selection is empty.
        /// </summary>
        public override IEnumerable<HandleBase> GetHandles()
        {
            if (LogicalSelection.Count > 0)
            {
                foreach (var hnd in m_Handles)
                {
                    yield return hnd;
                }
            }
        }

        public override bool HasChangedHandles
        {
            get
            {
                throw new NotImplementedException();
            }
        }
       
        /// <summary>
        /// Single binding instance applied to every handle's Stroke and Fill; RelativeSource.Self
        /// resolves to each target handle separately.
        /// </summary>
        Binding bnd; 
    }
}
