/*
 * Handles popup requests and exposes the popups as a flat observable collection of PopupNode
 * entries.
 */
using System.Collections.ObjectModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Popups
{
    public interface IPopupService
    {
        ObservableCollection<PopupNode> FlatView { get; }
        void Handle(PopupRequest request);
    }
}
