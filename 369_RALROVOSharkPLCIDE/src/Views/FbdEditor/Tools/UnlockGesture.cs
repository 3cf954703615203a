/*
 * Shows one handle at the right centre of the current selection. When the gesture ends, it puts
 * every element of every diagram-tree layer into LockStatus.Locked, sets only the first selected
 * element to Unlocked, and then calls SwitchNextSet on the diagram interaction. Starting and
 * dragging do nothing, so the whole effect happens on release.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf.Utilities;
using RALROVO.Diagrams.Wpf.Helpers;
using RALROVO.Diagrams.Wpf.Markings;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Drawings.DrawingsBase;

using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Markings;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class UnlockGesture : SelectionGestureBase, IHandleProvider
    {
        /// <summary>
        /// The gesture's handles. Currently only one handle, placed at CenteredLocationKind.Right,
        /// is stored here.
        /// </summary>
        private IList<HandleBase> m_Handles;
        private Binding bnd = null;

        /// <summary>
        /// The handle's Stroke and Fill are both bound through the shared binding to its own
        /// Highlight flag. The binding must therefore exist before this is called, which
        /// CreateHandles ensures by building it first.
        /// </summary>
        private HandleBase CreateHandle(CenteredLocationKind loc, string geomId, string geomIdH)
        {
            HandleBase hnd = new HandleBase
            {
                Size = new Size(10, 10)
            };
            hnd.SetResourceReference(HandleBase.HighlightDrawingProperty, geomIdH);
            hnd.SetResourceReference(HandleBase.DrawingProperty, geomId);
            SetLocationKind(hnd, loc);
            BindingOperations.SetBinding(hnd, GeometryHandle.StrokeProperty, bnd);
            BindingOperations.SetBinding(hnd, GeometryHandle.FillProperty, bnd);
            return hnd;
        }

        /// <summary>
        /// Builds the shared one-way binding from Highlight through the converter, then the single
        /// arrow handle that uses it.
        /// </summary>
        private void CreateHandles()
        {
            bnd = new Binding();
            bnd.RelativeSource = RelativeSource.Self;
            bnd.Path = new PropertyPath(HandleBase.HighlightProperty);
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = new HighlightToStrokeConverter();

            m_Handles.Add(CreateHandle(CenteredLocationKind.Right, GeometryHandlesResourceHelper.ArrowRotSEKey, GeometryHandlesResourceHelper.ArrowRotSEGrayedKey));

        }

        public UnlockGesture()
        {
            m_Handles = new List<HandleBase>();
            CreateHandles();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void StartAction(MouseEventArgs e)
        {
        }

     

        protected override void DoAction(MouseEventArgs e)
        {
        }

        protected override void EndAction(MouseEventArgs e)
        {            
            // Locks every child of every layer first, so after the next step exactly one element,
            // the first selected one, is unlocked.
            foreach (DiagramTreeLayer layer in DiagramComponent.DiagramTree.Layers)
            {
                foreach (var element in layer.Children)
                {
                    element.SetEditMode(LockStatus.Locked);
                }
            }
            // Indexes the selection without a count check. GetHandles exposes the handle only
            // while the selection has at least one element.
            LogicalSelection[0].SetEditMode(LockStatus.Unlocked);
            DiagramComponent.DiagramInteraction.SwitchNextSet();
            HasStopped = true;
        }

        /// <summary>
        /// Yields no handles while nothing is selected, so the gesture cannot be grabbed without a
        /// selection.
        /// </summary>
        public override IEnumerable<HandleBase> GetHandles()
        {
            if (LogicalSelection.Count > 0)
            {
                foreach (var h in m_Handles) yield return h;
            }            
        }

        public override bool HasChangedHandles
        {
            get { throw new NotImplementedException(); }
        }
       

        /// <summary>
        /// One-way converter from the Highlight flag to the handle's pen or fill brush, picked by
        /// target type. It returns a thicker pen and a different brush while the handle is
        /// highlighted.
        /// </summary>
        private class HighlightToStrokeConverter : System.Windows.Data.IValueConverter
        {
            private Pen hPen = new Pen(Brushes.YellowGreen, 2);
            private Pen Pen = new Pen(Brushes.Black, 1);

            private Brush hBrush = new SolidColorBrush(Color.FromArgb(128, 196, 0, 196));
            private Brush Brush = new SolidColorBrush(Color.FromArgb(128, 240, 0, 240));

            public HighlightToStrokeConverter()
            {
                // Frozen pens are read-only and can be shared by every Convert result.
                hPen.Freeze();
                Pen.Freeze();
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Any target type other than Pen gets a brush, so the same binding serves both
                // Stroke and Fill.
                if (targetType == typeof(Pen))
                {
                    if ((bool)value) return hPen;
                    return Pen;
                }
                if ((bool)value) return hBrush;
                return Brush;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }

        }
    }
}
