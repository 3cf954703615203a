/*
 * A solution tree node for default gadget styles that stays hidden and inert. The constructor
 * makes it invisible and does not keep the item it is passed. Every name, icon, depth and
 * expansion member returns null, false or zero. CanCopy, CanDelete and CanPaste all return false,
 * and Copy, Delete and Paste throw NotImplementedException. It has no children and does nothing
 * when it is added to or removed from the solution document view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    public class DefaultGadgetStylesItemView : ViewModelBase, ISolutionItemView, IFocusSelectOnLoad
    {
        /// <summary>
        /// Created once in the constructor and only exposed through ParentInfo; it is never
        /// replaced.
        /// </summary>
        private ParentInfo m_ParentInfo;

        #region INamedItem Members
        public string Name                                          { get { return null; } }
        /// <summary>
        /// The setter discards the value, so a rename has no effect and Name stays null.
        /// </summary>
        public string EditName                                      { get { return null; } set { } }
        #endregion

        #region IIconItem Members
        public System.Windows.Media.Imaging.BitmapSource Icon                               { get { return null; } }
        public System.Windows.Media.Imaging.BitmapSource OverlayIcon                        { get { return null; } }
        public System.Windows.Media.SolidColorBrush IconColorOverlay                        { get { return null; } }
        #endregion

        #region IEditNameItem Members
        public bool EditNameMode                                    { get { return false; } }
        #endregion

        /// <summary>The view's name, as the HMI base's tree views give theirs.</summary>
        public string AutomationId => "DefaultGadgetStylesItemView";

        #region Testing ViewModelGraphFunc
        public int Depth                                            { get { return 0; } }
        public int AbsoluteOrder                                    { get { return 0; } }
        public IParentInfo<Object> ParentInfo                       { get { return m_ParentInfo; } }
        #endregion

        #region Expand properties
        // Expand properties
        public bool ExpandAllowed                                   { get; set; }
        public bool IsExpandable                                    { get { return false; } }
        /// <summary>
        /// The setter ignores the value, so the node always reports that it is collapsed.
        /// </summary>
        public bool IsExpanded                                      { get { return false; } set { } }
        #endregion

        public DefaultGadgetStylesItemView (Item wrappedItem)
        {
            // The node is hidden from the moment it is built.
            IsVisible                                         = false;
            m_ParentInfo                                      = new ParentInfo ();
        }
        #region ISolutionItemView members
        /// <summary>
        /// Empty, so neither the node nor any children are added to the root.
        /// </summary>
        public void AddSelfAndVisibleChildren(SolutionDocumentView root)
        {            
        }

        public void RemoveSelfAndVisibleChildren(SolutionDocumentView root)
        {
        }
        #endregion

        public bool CanCopy ()
        {
            return false;
        }

        public bool CanDelete ()
        {
            return false;
        }

        /// <summary>
        /// Rejects every object, including null, so Paste below is never offered by this node.
        /// </summary>
        public bool CanPaste (IRalrovoSerializable o)
        {
            return false;
        }

        public IRalrovoSerializable Copy ()
        {
            throw new NotImplementedException ();
        }

        public void Delete ()
        {
            throw new NotImplementedException ();
        }

        public void Paste (IRalrovoSerializable o)
        {
            throw new NotImplementedException ();
        }

        public bool FocusOnLoad { get; set; }
        public bool SelectOnLoad { get; set; }

        /// <summary>
        /// Returns an empty sequence rather than null.
        /// </summary>
        public IEnumerable<IViewModel> GetChildrenViews ()
        {
            return Enumerable.Empty<IViewModel> ();
        }
    }
}
