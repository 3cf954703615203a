/*
 * Selects diagram elements picked by a point, a rectangle or an explicit list, dropping every
 * GraphicalPort before the selection operation is applied to each element. Picked elements are
 * gathered in one reused list. A deferred LINQ view over that list is built once in the
 * constructor, so each enumeration reads whatever the list holds at that moment. After each
 * selection call, highlighting on the diagram tree is switched on or off by whether the logical
 * selection is empty. EndAction pushes the selection into the component's selected-elements
 * property before the base ends the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;


using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using System.Windows;
using System.Windows.Media;
using static RALROVO.Diagrams.Wpf.Selection;
using RALROVO.Diagrams.Graphs.Wpf;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
    /// <summary>
    /// Another implementation of "select" action for diagram components which looks for any object except registered port under mouse position or in a selected rect
    /// </summary>
    public class SelectExceptPortAction : AbstractDiagramAction, ISelectAction
    {
        /// <summary>
        /// Buffer that PickByPoint, PickByRectangle and the list overload write into;
        /// m_FilteredPickedObjects reads from it.
        /// </summary>
        private List<FrameworkElement> m_PickedObjects;
        /// <summary>
        /// Not a copy but a deferred Where query over m_PickedObjects, so it reflects the list's
        /// latest contents each time it is enumerated.
        /// </summary>
        private IEnumerable<FrameworkElement> m_FilteredPickedObjects;

        #region ISelector Members
        public override void EndAction(DependencyObject o)
        {
            DiagramComponent.UpdateSelectedElementsProperty();
            base.EndAction(o);
        }
        public void DoSelect(DependencyObject o, Point p, SelectedSetOperationKind selKind, SelectType selType)
        {
            CheckAction(o);
            // Fills m_PickedObjects, which the filtered view below then enumerates.
            DiagramTree.PickByPoint(p, null, m_PickedObjects);
            foreach (FrameworkElement t in m_FilteredPickedObjects)
            {
                DiagramComponent.LogicalSelection.PerformSelectOperation(t, selKind, selType);
            }
            // Checked after all operations, so an operation that removes the last selected element
            // turns highlighting off.
            if (DiagramComponent.LogicalSelection.Count == 0)
            {
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
            }
            else
            {
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, true);
            }
        }

        public void DoSelect(DependencyObject o, Rect r, SelectedSetOperationKind selKind, SelectType selType)
        {
            CheckAction(o);
            // Because SelectionIntersectionDetail is fixed at FullyInside, only elements wholly
            // inside r are picked.
            DiagramTree.PickByRectangle(r, null, SelectionIntersectionDetail, m_PickedObjects);
            foreach (FrameworkElement t in m_FilteredPickedObjects)
            {
                DiagramComponent.LogicalSelection.PerformSelectOperation(t, selKind, selType);
            }
            if (DiagramComponent.LogicalSelection.Count == 0)
            {
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
            }
            else
            {
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, true);
            }
        }

        public void DoSelect(DependencyObject o, List<DependencyObject> elems, SelectedSetOperationKind selKind, SelectType selType)
        {
            CheckAction(o);
            // Cleared first so elements from an earlier pick do not carry into this selection;
            // OfType drops any item in elems that is not a FrameworkElement.
            m_PickedObjects.Clear();
            m_PickedObjects.AddRange(elems.OfType<FrameworkElement>());

            // This overload goes over the filtered view of elems, so ports are never selected.
            foreach (FrameworkElement t in m_FilteredPickedObjects)
            {
                DiagramComponent.LogicalSelection.PerformSelectOperation(t, selKind, selType);
            }
            if (DiagramComponent.LogicalSelection.Count == 0)
            {
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
            }
            else
            {
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, true);
            }
        }

        /// <summary>
        /// This overload does no filtering; the highlight follows the selection count as in the others.
        /// </summary>
        public void DoSelect(DependencyObject o, DependencyObject elem, SelectedSetOperationKind selKind, SelectType selType)
        {
            CheckAction(o);
            DiagramComponent.LogicalSelection.PerformSelectOperation(elem, selKind, selType);
            if (DiagramComponent.LogicalSelection.Count == 0)
            {
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);
            }
            else
            {
                DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, true);
            }
        }

        /// <summary>
        /// One-shot selection: starts the action, selects elem without port filtering, then ends
        /// it, which also refreshes the selected-elements property.
        /// </summary>
        public void Select(DependencyObject o, DependencyObject elem, SelectedSetOperationKind selKind, SelectType selType)
        {
            base.StartAction(o);
            DoSelect(o, elem, selKind, selType);

            EndAction(o);
        }
        /// <summary>
        /// Empties the selection and turns highlighting off directly, without the count check used
        /// by the DoSelect overloads.
        /// </summary>
        public void Clear(DependencyObject o)
        {
            CheckAction(o);
            DiagramComponent.LogicalSelection.Clear();
            DiagramComponent.SetSelectedHighlightEnabled(DiagramComponent.DiagramTree, false);

        }
        /// <summary>
        /// Represents detail level for picking objects by region, which are fully(false) or partially(true) bounded by region
        /// </summary>
        public IntersectionDetail SelectionIntersectionDetail // select vs all items in selects rect
        {
            // Always FullyInside, so partial overlap with the rectangle never picks an element.
            get
            {
                return IntersectionDetail.FullyInside;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion
        /// <summary>
        /// Creates new "SelectExceptPort" action
        /// </summary>
        public SelectExceptPortAction()
        {
            m_PickedObjects = new List<FrameworkElement>();
            // The type test also excludes any subclass of GraphicalPort.
            m_FilteredPickedObjects = m_PickedObjects.Where(x => !(x is GraphicalPort));
        }
    }
}
