using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using RALROVO.Diagrams.Wpf.ShapeTypes;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
    /// <summary>
    /// Applies selection operations to the diagram's logical selection and turns the tree highlight
    /// on or off to match whether anything is selected.
    /// </summary>
    public class SelectAction:AbstractDiagramAction, ISelectAction
    {
        /// <summary>
        /// Reused by the picking calls as the output list.
        /// </summary>
        private System.Collections.Generic.List<FrameworkElement> m_PickedObjects;

        public SelectAction()
        {
            m_PickedObjects = new List<FrameworkElement>();
        }

        public override void EndAction(DependencyObject o)
        {
            // The selected-elements property is refreshed before the base end, once per action
            // rather than once per pick.
            DiagramComponent.UpdateSelectedElementsProperty();
            base.EndAction(o);
        }

        /// <summary>
        /// Point picking: each hit is applied in turn with the same operation kind and type.
        /// </summary>
        public void DoSelect(DependencyObject o, Point p, Selection.SelectedSetOperationKind selKind, Selection.SelectType selType)
        {
            // Check if the Action for the object has been started
            CheckAction(o);

            // doing the picking
            DiagramTree.PickByPoint(p, null, m_PickedObjects);

            foreach (FrameworkElement pickedObj in m_PickedObjects)
                DiagramComponent.LogicalSelection.PerformSelectOperation(pickedObj, selKind, selType);

            // The highlight follows the selection count after all operations, so removing the last
            // item switches it off.
            if (DiagramComponent.LogicalSelection.Count == 0)
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
            else
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, true);
        }

        /// <summary>
        /// Rectangle picking uses SelectionIntersectionDetail, which is always FullyInside.
        /// </summary>
        public void DoSelect(DependencyObject o, Rect r, Selection.SelectedSetOperationKind selKind, Selection.SelectType selType)
        {
            // Check if the Action for the object has been started
            CheckAction(o);

            // doing the picking
            DiagramTree.PickByRectangle(r, null, SelectionIntersectionDetail, m_PickedObjects);

            foreach (FrameworkElement pickedObj in m_PickedObjects)
                DiagramComponent.LogicalSelection.PerformSelectOperation(pickedObj, selKind, selType);

            if (DiagramComponent.LogicalSelection.Count == 0)
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
            else
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, true);
        }

        /// <summary>
        /// Does the select.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="elems">The elements.</param>
        /// <param name="selKind">Kind of the sel.</param>
        /// <param name="selType">Type of the sel.</param>
        public virtual void DoSelect(DependencyObject o, List<DependencyObject> elems, Selection.SelectedSetOperationKind selKind,
            Selection.SelectType selType)
        {
            // Check if the Action for the object has been started
            CheckAction(o);
            // Every element in the list is cast to FrameworkElement; an item of another type
            // throws InvalidCastException.
            foreach (FrameworkElement pickedObj in elems)
                DiagramComponent.LogicalSelection.PerformSelectOperation(pickedObj, selKind, selType);

            if (DiagramComponent.LogicalSelection.Count == 0)
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
            else
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, true);
        }

        /// <summary>
        /// Does the select.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="elem">The element.</param>
        /// <param name="selKind">Kind of the sel.</param>
        /// <param name="selType">Type of the sel.</param>
        public void DoSelect(DependencyObject o, DependencyObject elem, Selection.SelectedSetOperationKind selKind, Selection.SelectType selType)
        {
            // Check if the Action for the object has been started
            CheckAction(o);
            // Like the other overloads, the highlight follows the selection count.
            DiagramComponent.LogicalSelection.PerformSelectOperation(elem, selKind, selType);

            if (DiagramComponent.LogicalSelection.Count == 0)
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
            else
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, true);
        }

        /// <summary>
        /// Selects the specified component.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="elem">The element.</param>
        /// <param name="selKind">Kind of the sel.</param>
        /// <param name="selType">Type of the sel.</param>
        public void Select(DependencyObject o, DependencyObject elem, Selection.SelectedSetOperationKind selKind,
            Selection.SelectType selType)
        {
            // A complete start, select and end cycle for a single element, so the
            // selected-elements property is refreshed at the end.
            StartAction(o);
            DoSelect(o, elem, selKind, selType);
            EndAction(o);
        }

        /// <summary>
        /// Clears the specified component.
        /// </summary>
        /// <param name="o">The o.</param>
        public void Clear(DependencyObject o)
        {
            // Check if the Action for the object has been started
            CheckAction(o);
            // Clearing always switches the highlight off.
            DiagramComponent.LogicalSelection.Clear();
            DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
        }

        /// <summary>
        /// Gets or sets the selection intersection detail.
        /// </summary>
        /// <value>The selection intersection detail.</value>
        /// <exception cref="System.NotImplementedException"></exception>
        public IntersectionDetail SelectionIntersectionDetail
        {
            get
            {
                // Fixed value: a rectangle only picks elements that lie fully inside it.
                return IntersectionDetail.FullyInside;
            }
            set
            {
                // The setter always throws, so the value cannot be changed.
                throw new System.NotImplementedException();
            }
        }
    }
}
