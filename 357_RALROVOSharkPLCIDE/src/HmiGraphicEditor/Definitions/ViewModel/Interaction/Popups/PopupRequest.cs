namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Popups
{
    /// <summary>
    /// This class represents a request object which a popup can send to its <see cref="IPopupService"/>
    /// to organize visibility and nesting of popups.
    /// 
    /// What a <see cref="IPopupService"/> user has to do with <see cref="PopupRequest"/>s:
    /// 
    /// <list type="number">
    /// <item>
    /// Create at least one popup provider <see cref="Document.HmiGraphicEditor.MirroredGadget"/> in the HMI definition.
    /// </item>
    /// <item>
    /// Store a <see cref="IPopupService"/> on which the mirrors and mirrored gadgets can handle <see cref="PopupRequest"/>s.
    /// </item>
    /// <item>
    /// Make <see cref="IPopupProvider"/> handle their visibility logic via a <see cref="PopupRequest"/> on this service instance.
    /// When the (proto-)children of a creator of a popup requests the popup to show that creator has to request to become visibile,
    /// otherwise it must request to become invisible.
    /// </item>
    /// </list>
    /// </summary>
    public sealed class PopupRequest
    {
        /// <summary>
        /// ParentProvider may be null, or may be a provider with no node yet. In either case the
        /// new node becomes a root.
        /// </summary>
        public PopupRequest(IPopupProvider self, IPopupProvider parentProvider, int absoluteLeft, int absoluteTop, bool desiresVisibility)
        {
            this.PopupProvider = self;
            this.ParentProvider = parentProvider;
            this.AbsoluteLeft = absoluteLeft;
            this.AbsoluteTop = absoluteTop;
            this.DesiresVisibility = desiresVisibility;
        }

        /// <summary>
        /// <see cref="IPopupProvider"/> sending this request.
        /// </summary>
        public IPopupProvider PopupProvider { get; }

        /// <summary>
        /// Parent of <see cref="PopupProvider"/> in the extended mirror relation (see <seealso cref="PopupService.FindMirrorPredecessor"/>).
        /// </summary>
        public ILiveMirrorProvider ParentProvider { get; }

        /// <summary>
        /// Absolute (page) left position of the <see cref="PopupProvider"/>'s view.
        /// </summary>
        public int AbsoluteLeft { get; }

        /// <summary>
        /// Absolute (page) top position of the <see cref="PopupProvider"/>'s view.
        /// </summary>
        public int AbsoluteTop { get; }

        /// <summary>
        /// Flag indicating whether a popup wants to be visible or invisible.
        /// Should always be set to the logical "AND" of the content/view's own DesiresVisibility property and the parents visibility.
        /// </summary>
        public bool DesiresVisibility { get; }
    }
}
