using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Popups
{
    /// <summary>
    /// This class is a node in the popup graph managed by a <see cref="PopupService"/>.
    /// 
    /// It stores view of the popup with its absolute page coordinates. It additionally manages
    /// information about its visibility. A popup is only considered visible if:
    /// 
    /// <list type="number">
    /// <item>
    /// It requests (via <see cref="DesiresVisibility"/>) to be visible itself.
    /// </item>
    /// <item>
    /// Its <see cref="Parent"/> is itself considered visible.
    /// </item>
    /// </list>
    /// 
    /// Because of this, each node raises property change notifications starting at itself and also
    /// informs each of its children transitively (depth-first).
    /// </summary>
    public sealed class PopupNode : PropertyChangedNotifierBase
    {
        private bool m_DesiresVisibility;

        /// <summary>
        /// Create a new popup node.
        /// </summary>
        /// <param name="popupProvider"><see cref="IPopupProvider"/> which requested this node to be created.</param>
        /// <param name="absoluteLeft">Absolute (page) left position of this node's view.</param>
        /// <param name="absoluteTop">Absolute (page) top position of this node's view.</param>
        /// <param name="desiresVisible">Requested visibility of this node.</param>
        /// <param name="parent">Parent of this node.</param>
        public PopupNode(IPopupProvider popupProvider, int absoluteLeft, int absoluteTop, bool desiresVisible, PopupNode parent = null)
        {
            this.m_DesiresVisibility = desiresVisible;
            this.PopupProvider = popupProvider;
            this.AbsoluteLeft = absoluteLeft;
            this.AbsoluteTop = absoluteTop;
            this.Parent = parent;
            this.Children = new List<PopupNode>();

            // The view is created once, after every field is set, and it is kept for the node's
            // lifetime.
            this.View = this.PopupProvider.CreatePopupView();
        }

        /// <summary>
        /// The provider of this popup node's view.
        /// </summary>
        public IPopupProvider PopupProvider { get; }

        /// <summary>
        /// Actual view of this popup node.
        /// </summary>
        public IHmiElementView View { get; }

        /// <summary>
        /// Absolute (page) top of this node's view.
        /// </summary>
        public int AbsoluteTop { get; }

        /// <summary>
        /// Absolute (page) left of this node's view.
        /// </summary>
        public int AbsoluteLeft { get; }

        /// <summary>
        /// Parent popup of this node.
        /// </summary>
        public PopupNode Parent { get; }

        /// <summary>
        /// Children popups of this node.
        /// </summary>
        public List<PopupNode> Children { get; }

        public bool DesiresVisibility
        {
            get => this.m_DesiresVisibility;
            set
            {
                // Setting the same value again causes no notification and no subtree walk.
                if (this.m_DesiresVisibility == value)
                    return;

                this.m_DesiresVisibility = value;
                RefreshVisibilitySubtree();
            }
        }

        /// <summary>
        /// Children are refreshed too, because their IsVisible depends on this node's. The walk
        /// notifies the whole subtree even when only the root changed.
        /// </summary>
        internal void RefreshVisibilitySubtree()
        {
            this.RaisePropertyChanged(nameof(this.IsVisible));
            foreach (PopupNode child in this.Children)
                child.RefreshVisibilitySubtree();
        }

        /// <summary>
        /// A node with no parent depends only on its own request. Otherwise every ancestor must
        /// also want to be visible.
        /// </summary>
        public bool IsVisible => this.DesiresVisibility && (this.Parent?.IsVisible ?? true);
    }
}
