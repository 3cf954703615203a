/*
 * Keeps the ordered set of selected diagram elements behind an IList interface and keeps a frame
 * around them up to date. Every add or remove goes through PrepareElementToAdd or
 * PrepareElementToRemove. These set the element's selected flag on the DiagramComponent and attach
 * or detach a BindingObserver on its Bounds, so a selected element that moves also triggers
 * UpdateBounds. UpdateBounds stores the union of the element bounds in SelectionBounds. Its change
 * callback coerces TransformedSelectionBounds through the diagram-tree transform, and
 * OnPropertyChanged then positions, sizes, shows or hides the overlay and underlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// The list order is the selection order, and UpdateBounds starts its union from this[0].
    /// </summary>
    public class Selection : DependencyObject, IList<DependencyObject>
    {
        #region resolution flags
        public enum SelectType
        {
            AddElementsOnly,
            AddTopMostGroup,
            AddLeastTopGroup,
            // The names the FBD editor (369) gives the element itself (selType is not consulted)
            Element = AddElementsOnly,
            Single = AddElementsOnly
        }

        /// <summary>
        /// PerformSelectOperation handles only these three values; OnlyAdd and Set share Add's
        /// value, so the switch treats them as Add.
        /// </summary>
        public enum SelectedSetOperationKind
        {
            Toggle,
            Add,
            Remove,
            // The names the FBD editor (369) uses right after clearing the selection, where
            // they add the element as Add does
            OnlyAdd = Add,
            Set = Add
        }
        #endregion


        #region private fields
        /// <summary>
        /// Set once by the constructor, which rejects null, so it is non-null for the object's
        /// lifetime.
        /// </summary>
        private DiagramComponent m_DiagramComponent;
        protected SelectionOverlay m_Overlay;
        protected SelectionOverlay m_Underlay;
        protected List<DependencyObject> m_SelectedElements;
        /// <summary>
        /// One observer per selected element; a key exists exactly while its element is in
        /// m_SelectedElements, because every list change goes through the Prepare methods.
        /// </summary>
        protected Dictionary<DependencyObject, BindingObserver> m_Elems2Obs;
        protected bool m_editMode = false;
        #endregion

        #region dependency property fields

        /// <summary>
        /// OnBoundsChanged fires on every change of this value and keeps TransformedSelectionBounds
        /// derived from it.
        /// </summary>
        private static readonly DependencyPropertyKey SelectionBoundsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "SelectionBounds", typeof(Rect), typeof(Selection), new FrameworkPropertyMetadata(
                Rect.Empty, OnBoundsChanged));

        public static readonly DependencyProperty SelectionBoundsProperty =
            SelectionBoundsPropertyKey.DependencyProperty;


        public Rect SelectionBounds
        {
            get { return (Rect)GetValue(SelectionBoundsProperty); }
            private set { SetValue(SelectionBoundsPropertyKey, value); }
        }


        /// <summary>
        /// Nothing sets this read-only value through its key; it only changes when
        /// CoerceTransformationBounds runs after a CoerceValue call.
        /// </summary>
        private static readonly DependencyPropertyKey TransformedSelectionBoundsPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "TransformedSelectionBounds", typeof(Rect), typeof(Selection), new FrameworkPropertyMetadata(
                Rect.Empty, null, new CoerceValueCallback(CoerceTransformationBounds)));

        public static readonly DependencyProperty TransformedSelectionBoundsProperty =
            TransformedSelectionBoundsPropertyKey.DependencyProperty;

        public Rect TransformedSelectionBounds
        {
            get { return (Rect)GetValue(TransformedSelectionBoundsProperty); }
        }
        #endregion

        #region constructor + destructor
        static Selection()
        {
        }

        /// <summary>
        /// Attaches the move, scale, resize and rotate actions to this selection through
        /// ActionsResolver.
        /// </summary>
        internal Selection(DiagramComponent diagram)
        {
            if (diagram == null)
                throw new Exception("diagram cannot be null");

            m_DiagramComponent = diagram;
            m_SelectedElements = new List<DependencyObject>();
            ActionsResolver.SetActions(this, new List<ActionsBase.IAction>
            {
                new ActionsBase.DefaultActionsImplementation.SelectionMoveAction(this),
                new ActionsBase.DefaultActionsImplementation.SelectionScaleAction(this),
                new ActionsBase.DefaultActionsImplementation.SelectionResizeAction(this),
                new ActionsBase.DefaultActionsImplementation.SelectionRotateAction(this)
            });

            m_Elems2Obs = new Dictionary<DependencyObject, BindingObserver>();
        }
        #endregion

        #region overlay property
        /// <summary>
        /// The old overlay is detached and removed from ToolOverlay before the new one is checked.
        /// If the new one already belongs to a selection, the exception leaves Overlay null.
        /// </summary>
        public SelectionOverlay Overlay
        {
            get { return m_Overlay; }
            set
            {
                if (Overlay != null)
                {
                    DiagramComponent.ToolOverlay.RemoveElement(m_Overlay);
                    Overlay.LogicalSelection = null;
                    m_Overlay = null;
                }

                if (value != null)
                {
                    if (value.LogicalSelection != null)
                        throw new ArgumentException("provided selection overlay is already part of an other visual selection");

                    m_Overlay = value;
                    Overlay.LogicalSelection = this;
                    DiagramComponent.ToolOverlay.AddElement(m_Overlay);
                }
            }
        }

        /// <summary>
        /// Same protocol as Overlay, but it registers with ToolUnderlay.
        /// </summary>
        public SelectionOverlay Underlay
        {
            get { return m_Underlay; }
            set
            {
                if (Underlay != null)
                {
                    DiagramComponent.ToolUnderlay.RemoveElement(m_Underlay);
                    Underlay.LogicalSelection = null;
                    m_Underlay = null;
                }

                if (value != null)
                {
                    if (value.LogicalSelection != null)
                        throw new ArgumentException("provided selection overlay is already part of an other visual selection");

                    m_Underlay = value;
                    Underlay.LogicalSelection = this;
                    DiagramComponent.ToolUnderlay.AddElement(m_Underlay);
                }
            }
        }
        #endregion

        public DiagramComponent DiagramComponent
        {
            get
            {
                return m_DiagramComponent;
            }
        }

        /// <summary>
        /// Clearing Target before dropping the observer stops later Bounds changes of the
        /// deselected element from calling UpdateBounds.
        /// </summary>
        protected void PrepareElementToRemove(DependencyObject o)
        {
            DiagramComponent.SetSelected(o, false);

            if (m_Elems2Obs.ContainsKey(o))
            {
                m_Elems2Obs[o].Target = null;
                m_Elems2Obs.Remove(o);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if o already has an observer. A direct Add,
        /// Insert or indexer set of an already selected element therefore fails before the list
        /// changes; PerformSelectOperation avoids this by checking Contains first.
        /// </summary>
        protected void PrepareElementToAdd(DependencyObject o)
        {
            DiagramComponent.SetSelected(o, true);

            m_Elems2Obs.Add(o, new BindingObserver());
            m_Elems2Obs[o].Target = o;
            m_Elems2Obs[o].AddBinding(DiagramElementBase.BoundsProperty);
            m_Elems2Obs[o].Changed += Selection_Bounds_Changed;
        }

        private void Selection_Bounds_Changed(object sender, EventArgs e)
        {
            UpdateBounds();
        }

        /// <summary>
        /// Elements are handled one at a time, so UpdateBounds runs once per element that changes
        /// membership.
        /// </summary>
        public void PerformSelectOperation(IEnumerable<DependencyObject> elems, SelectedSetOperationKind setOpType, Selection.SelectType selType)
        {
            foreach (DependencyObject o in elems)
                PerformSelectOperation(o, setOpType, selType);
        }

        public void PerformSelectOperation(DependencyObject element, SelectedSetOperationKind setOpType, Selection.SelectType selType)
        {
            DependencyObject elem = element;

            // Toggle flips membership, Add only adds absent elements and Remove only removes
            // present ones, so no case ever adds a duplicate.
            switch (setOpType)
            {
                case SelectedSetOperationKind.Toggle:
                    if (Contains(elem))
                        Remove(elem);
                    else
                        Add(elem);
                    break;
                case SelectedSetOperationKind.Add:
                    if (!Contains(elem))
                        Add(elem);
                    break;
                case SelectedSetOperationKind.Remove:
                    if (Contains(elem))
                        Remove(elem);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Bounds are taken exactly in layer coordinates and unioned. For example, elements at
        /// (0,0,10,10) and (20,5,10,10) give (0,0,30,15). An empty selection yields Rect.Empty,
        /// which later hides the overlays.
        /// </summary>
        public void UpdateBounds()
        {
            Rect bounds = Rect.Empty;

            if (Count > 0)
            {
                bounds = TransformationsHelper.ComputeBounds(this[0], TransformationsHelper.CoordinatesFrameType.Layer, TransformationsHelper.BoundingBoxAccuracyType.Exact);

                for (int i = 1; i < Count; i++)
                {
                    bounds = Rect.Union(bounds,
                        TransformationsHelper.ComputeBounds(this[i], TransformationsHelper.CoordinatesFrameType.Layer, TransformationsHelper.BoundingBoxAccuracyType.Exact));
                }
            }

            this.SelectionBounds = bounds;
        }

        #region dependency property overriding handlers
        /// <summary>
        /// Only TransformedSelectionBounds is handled. Its location becomes a translation in the
        /// parent frame for both overlay and underlay, and both get the same size so they cover the
        /// same rectangle.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == TransformedSelectionBoundsProperty)
            {
                if (Overlay != null)
                {
                    if (TransformedSelectionBounds == Rect.Empty)
                    {
                        Overlay.Visibility = Visibility.Hidden;
                        Underlay.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        Overlay.Visibility = Visibility.Visible;
                        Underlay.Visibility = Visibility.Visible;

                        TransformationsHelper.TranslationSet(Overlay,
                            (Vector)TransformedSelectionBounds.Location, TransformationsHelper.CoordinatesFrameType.Parent);
                        TransformationsHelper.TranslationSet(Underlay,
                            (Vector)TransformedSelectionBounds.Location, TransformationsHelper.CoordinatesFrameType.Parent);

                        Underlay.Size = Overlay.Size = TransformedSelectionBounds.Size;
                    }
                }
            }

            base.OnPropertyChanged(e);
        }



        /// <summary>
        /// Re-coercion recomputes the transformed rectangle from the new SelectionBounds and, if it
        /// changes, reaches OnPropertyChanged.
        /// </summary>
        protected static void OnBoundsChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs args)
        {
            o.CoerceValue(TransformedSelectionBoundsProperty);
        }
        #endregion

        /// <summary>
        /// The incoming value is ignored; the result is always rebuilt from SelectionBounds and the
        /// current diagram-tree transform. Rect.Empty is returned untransformed, which keeps the
        /// overlays hidden.
        /// </summary>
        protected static object CoerceTransformationBounds(DependencyObject o, object value)
        {
            Selection select = (Selection)o;
            Rect r = select.SelectionBounds;

            if (select.DiagramComponent != null && r != Rect.Empty)
                r = TransformationsHelper.GetTransformFromDiagramTree(select.DiagramComponent).TransformBounds(r);

            return r;
        }

        #region IList implementation of selected elements set
        public int IndexOf(DependencyObject item)
        {
            return m_SelectedElements.IndexOf(item);
        }

        /// <summary>
        /// The element is flagged and observed before it enters the list, so the UpdateBounds call
        /// includes it.
        /// </summary>
        public void Insert(int index, DependencyObject item)
        {
            PrepareElementToAdd(item);
            m_SelectedElements.Insert(index, item);
            UpdateBounds();
        }

        public void RemoveAt(int index)
        {
            // The element is read before RemoveAt so its flag and observer can still be cleared.
            PrepareElementToRemove(m_SelectedElements[index]);
            m_SelectedElements.RemoveAt(index);
            UpdateBounds();
        }

        public DependencyObject this[int index]
        {
            get
            {
                return m_SelectedElements[index];
            }
            set
            {
                // The old element is released before the new one is prepared; the new one must not
                // already be selected.
                PrepareElementToRemove(m_SelectedElements[index]);
                PrepareElementToAdd(value);
                m_SelectedElements[index] = value;
                UpdateBounds();
            }
        }

        public void Add(DependencyObject item)
        {
            PrepareElementToAdd(item);
            m_SelectedElements.Add(item);
            UpdateBounds();
        }

        /// <summary>
        /// Releases every element first, then empties the list, so bounds are recomputed only once.
        /// </summary>
        public void Clear()
        {
            foreach (DependencyObject o in m_SelectedElements)
                PrepareElementToRemove(o);

            m_SelectedElements.Clear();
            UpdateBounds();
        }

        public bool Contains(DependencyObject item)
        {
            return m_SelectedElements.Contains(item);
        }

        public void CopyTo(DependencyObject[] array, int arrayIndex)
        {
            m_SelectedElements.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_SelectedElements.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The return value reports whether item was in the list, but the flag reset and bounds
        /// update run in both cases.
        /// </summary>
        public bool Remove(DependencyObject item)
        {
            bool b = m_SelectedElements.Remove(item);
            PrepareElementToRemove(item);
            UpdateBounds();

            return b;
        }

        /// <summary>
        /// Returns the live list's enumerator, so changing the selection while enumerating it
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerator<DependencyObject> GetEnumerator()
        {
            return m_SelectedElements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
