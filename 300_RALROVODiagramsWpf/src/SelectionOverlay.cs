/*
 * A templated overlay that draws a Selection's frame. It holds a back-reference to that selection,
 * set by the selection's Overlay and Underlay setters. It forwards its EditMode value to the
 * templated child whenever the child exists, and when the child is created.
 * OnDiagramTreeTransformChanged re-coerces the selection's transformed bounds so the frame follows
 * the diagram transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Diagrams.Wpf
{
    public class SelectionOverlay : TemplatedOverlay, ITreeTransformObserver
    {
        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.RegisterAttached("EditMode", typeof(bool),
            typeof(SelectionOverlay), new PropertyMetadata(false));

        public static bool GetEditMode(DependencyObject obj)
        {
            return (bool)obj.GetValue(EditModeProperty);
        }

        public static void SetEditMode(DependencyObject obj, bool value)
        {
            obj.SetValue(EditModeProperty, value);
        }

        public bool EditMode
        {
            get { return GetEditMode(this); }
            set { SetEditMode(this, value); }
        }

        protected override void OnPropertyChangedOverride(DependencyPropertyChangedEventArgs e)
        {
            // Child is null until a decoration property has been set; OnChildCreated then passes
            // the EditMode set before it on.
            if (e.Property == EditModeProperty && Child != null)
                SetEditMode(Child, (bool)e.NewValue);
        }

        /// <summary>
        /// Called once, when the first decoration property creates the child, so an EditMode set
        /// earlier reaches the child.
        /// </summary>
        protected override void OnChildCreated()
        {
            SetEditMode(Child, EditMode);
        }


        private Selection m_LogicalSelection;
        public Selection LogicalSelection
        {
            get { return m_LogicalSelection; }
            internal set { m_LogicalSelection = value; }
        }

        [Obsolete("this stuff is temporary, it will be removed when event system will be written")]
        public virtual void OnDiagramTreeTransformChanged()
        {
            // Recomputes the frame rectangle from the current transform; it requires the overlay
            // to be attached to a Selection.
            this.LogicalSelection.CoerceValue(Selection.TransformedSelectionBoundsProperty);
        }
    }
}
