using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets;
using GadgetBase = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetBase;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Popups
{
    /// <summary>
    /// This class serves as a service that manages visibility and nesting of popups
    /// defined using the
    /// <see cref="Document.HmiGraphicEditor.MirroredGadget"/>. When
    /// popups in the actual editor/view should be shown and removed this instance should
    /// be informed (see <see cref="Handle"/>).
    /// </summary>
    public sealed class PopupService : IPopupService
    {
        /// <summary>
        /// This method traverses the extended mirror graph in the up direction and halts
        /// on the first encountered subclass of <see cref="ILiveMirrorProvider"/>.
        /// </summary>
        /// <param name="definition">Definition of a live gadget.</param>
        public static ILiveMirrorProvider FindMirrorPredecessor(GadgetBase definition)
        {
            // Only a LiveMirroredGadget has a mirror predecessor. Any other definition yields
            // null.
            if (!(definition is LiveMirroredGadget liveMirroredGadget))
                return null;

            return liveMirroredGadget.MirrorProvider;
        }

        /// <summary>
        /// This method performs the same function as
        /// <see cref="FindMirrorPredecessor"/>, but verifies that the result is an
        /// <see cref="IPopupProvider"/>.
        /// </summary>
        public static IPopupProvider FindPopupPredecessor(GadgetBase definition)
        {
            // The walk climbs MirrorPredecessor links until it reaches the first provider that is
            // also a popup provider, or until it runs out of links.
            for (ILiveMirrorProvider provider = PopupService.FindMirrorPredecessor(definition);
                 provider != null;
                 provider = provider.MirrorPredecessor)
                if (provider is IPopupProvider popupProvider)
                    return popupProvider;

            return null;
        }

        /// <summary>
        /// This method traverses the extended mirror (<see cref="LiveMirroredGadget"/>) graph
        /// as long as possible.
        /// </summary>
        /// <param name="definition">Definition of a live gadget.</param>
        public static GadgetBase FindMirrorRoot(GadgetBase definition)
        {
            GadgetBase current = definition;

            // The walk follows each provider's MirrorRoot until it reaches a definition that is
            // not mirrored.
            while (current is LiveMirroredGadget liveMirroredGadget)
                current = liveMirroredGadget.MirrorProvider.MirrorRoot;

            return current;
        }
        
        // Constructors.
        public PopupService()
        {
            this.FlatView = new ObservableCollectionEx<PopupNode>();
        }

        /// <summary>
        /// Single level flat collection of all currently known popup nodes view.
        /// Can be used as item source for an <see cref="System.Windows.Controls.ItemsControl"/> to
        /// show all popups created by this service.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PopupNode> FlatView { get; }

        /// <summary>
        /// This method handles one <see cref="PopupRequest"/>.
        /// </summary>
        public void Handle(PopupRequest request)
        {
            PopupNode parent = null;

            // The whole list is scanned, so a parent node is found wherever it sits in FlatView.
            foreach (PopupNode node in this.FlatView)
            {
                if (node.PopupProvider == request.PopupProvider)
                {
                    // A provider that already has a node only updates its visibility. Position and
                    // parent from later requests are ignored.
                    node.DesiresVisibility = request.DesiresVisibility;
                    return;
                }

                if (node.PopupProvider == request.ParentProvider)
                    parent = node;
            }

            // A parent not found in FlatView makes the new node a root, and the node is never
            // reattached later.
            PopupNode newPopup = new PopupNode(request.PopupProvider, request.AbsoluteLeft,
                request.AbsoluteTop, request.DesiresVisibility, parent);

            parent?.Children.Add(newPopup);
            this.FlatView.Add(newPopup);
        }
    }
}
