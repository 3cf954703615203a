/*
 * Base view model for a node in the solution explorer tree. It takes its name from the wrapped
 * item unless a subclass sets one, and it builds its children from the item's children. It also
 * keeps the explorer's flat list in step as nodes expand and collapse. Expanding adds the visible
 * descendants to the root view's FlatView, and collapsing or removing a node takes them out again,
 * recursing through each child's own add and remove methods. Copy, paste and delete checks and
 * actions are passed on to SolutionRules, given the wrapped item and, for paste, the parent view.
 */
namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

    /// <summary>
    /// Base of the solution explorer's item views: wraps a solution item, shows its children
    /// through the views registered under "default" (written from its callers and
    /// subclasses in 419 and the modules; the flat-view expansion follows the tree's other item
    /// views, 312's folder views and 375's network views, and copy/paste/delete go through
    /// SolutionRules as 357's image item view does).
    /// </summary>
    public class SolutionItemView : TreeModelViewModel<Item, object>, ISolutionItemView, IDisposable
    {
        #region Member Variables
        /// <summary>
        /// Each instance takes the next number from a counter shared across all views, and
        /// Interlocked makes the numbers unique even when views are created on several threads.
        /// </summary>
        private readonly int m_AbsoluteOrder = Interlocked.Increment(ref SolutionDocumentView.ABSOLUTE_ORDER_COUNTER);
        private string m_Name;
        private bool m_ExpandAllowed = true;
        private bool m_IsExpanded;
        #endregion

        #region Constructors
        public SolutionItemView(Item item)
            : this(item, null)
        {
        }

        /// <summary>
        /// A null item gives a null children source, which AddVisibleChildren and
        /// RemoveVisibleChildren allow for.
        /// </summary>
        public SolutionItemView(Item item, ChildrenTransform<object, object> transform)
            : base("default", item, item?.Children, transform)
        {
            ParentInfo = new ParentInfo();
        }
        #endregion

        #region ISolutionItemView
        public virtual string AutomationId { get { return "SolutionItemView"; } }

        public virtual string Name
        {
            // Until a subclass sets a name the item's own name is shown, and setting null goes
            // back to it.
            get { return m_Name ?? WrappedItem.GetName(); }
            protected set { DoPropertyChange(ref m_Name, "Name", value); }
        }

        public virtual string NamePostfix { get { return null; } }

        /// <summary>
        /// What a rename typed into the tree does shows in no caller: the setter keeps nothing.
        /// </summary>
        public string EditName { get { return Name; } set { } }

        public bool EditNameMode { get { return false; } }

        public BitmapSource Icon { get; protected set; }

        public BitmapSource OverlayIcon { get { return null; } }

        public SolidColorBrush IconColorOverlay { get { return null; } }

        public bool FocusOnLoad { get; set; }

        public bool SelectOnLoad { get; set; }

        public IEnumerable<IViewModel> GetChildrenViews()
        {
            return Children;
        }
        #endregion

        #region Tree order
        public IParentInfo<object> ParentInfo { get; private set; }

        public int Depth
        {
            // The root level sits at 0 and each level adds DEPTH_STEP, so a grandchild of a
            // top-level node is at twice DEPTH_STEP.
            get { return ParentInfo.Parent is ITreeOrder<object> p ? p.Depth + SolutionDocumentView.DEPTH_STEP : 0; }
        }

        public int AbsoluteOrder { get { return m_AbsoluteOrder; } }
        #endregion

        #region IExpandable
        public bool ExpandAllowed
        {
            get { return m_ExpandAllowed; }
            set
            {
                DoPropertyChange(ref m_ExpandAllowed, "ExpandAllowed", value);
                // IsExpandable is derived from ExpandAllowed, so its change is announced too.
                RaisePropertyChanged("IsExpandable");
            }
        }

        /// <summary>
        /// Expandable only when expansion is allowed and at least one child view exists.
        /// </summary>
        public bool IsExpandable { get { return ExpandAllowed && Children.Any(); } }

        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                // With no SolutionDocumentView ancestor, or an unchanged value, the setter does
                // nothing, and IsExpanded keeps its old value.
                SolutionDocumentView root = this.GetPredecessor<SolutionDocumentView>();
                if (root != null && m_IsExpanded != value)
                {
                    // The flat list is collected by IsExpanded: children are added before it turns
                    // true and removed after it turns false.
                    if (value)
                    {
                        AddVisibleChildren(root);
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                    }
                    else
                    {
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                        RemoveVisibleChildren(root);
                    }
                }
            }
        }
        #endregion

        #region IFlatViewItem
        /// <summary>
        /// A node is added before its descendants, and only an expanded node passes the call on to
        /// its children.
        /// </summary>
        public void AddSelfAndVisibleChildren(SolutionDocumentView root)
        {
            root.FlatView.Add(this);
            if (IsExpanded)
                AddVisibleChildren(root);
        }

        /// <summary>
        /// Descendants are removed whatever IsExpanded says, so a collapsed subtree is cleared as
        /// well.
        /// </summary>
        public void RemoveSelfAndVisibleChildren(SolutionDocumentView root)
        {
            root.FlatView.Remove(this);
            RemoveVisibleChildren(root);
        }

        private void AddVisibleChildren(SolutionDocumentView root)
        {
            if (Children != null)
            {
                // Children that are not ISolutionItemView are skipped and never appear in the flat
                // list.
                foreach (ISolutionItemView child in Children.OfType<ISolutionItemView>())
                    child.AddSelfAndVisibleChildren(root);
            }
        }

        private void RemoveVisibleChildren(SolutionDocumentView root)
        {
            if (Children != null)
            {
                foreach (ISolutionItemView child in Children.OfType<ISolutionItemView>())
                    child.RemoveSelfAndVisibleChildren(root);
            }
        }
        #endregion

        #region ICopyPaste, IDeletable
        public virtual bool CanCopy()
        {
            return SolutionRules.CanCopy(WrappedItem);
        }

        /// <summary>
        /// Returns the wrapped item itself, not a copy of it.
        /// </summary>
        public virtual IRalrovoSerializable Copy()
        {
            return WrappedItem;
        }

        public virtual bool CanPaste(IRalrovoSerializable o)
        {
            // Only an Item can be pasted. The parent view is passed as ICopyPaste, or null when it
            // is not one.
            return o is Item && SolutionRules.CanPaste(ParentInfo.Parent as ICopyPaste, WrappedItem, (Item)o);
        }

        public virtual void Paste(IRalrovoSerializable o)
        {
            // Anything other than an Item is ignored without error.
            if (o is Item)
                SolutionRules.Paste(ParentInfo.Parent as ICopyPaste, WrappedItem, (Item)o);
        }

        public virtual bool CanDelete()
        {
            return SolutionRules.CanDelete(WrappedItem);
        }

        public virtual void Delete()
        {
            SolutionRules.Delete(WrappedItem);
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Subclasses release their resources by overriding OnDispose; the base does nothing.
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
        #endregion
    }
}
