/*
 * A template view that can create a popup element view and links to a predecessor popup provider,
 * forming a chain.
 */
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
    public interface IPopupProvider : ILiveTemplateView
    {
        public IPopupProvider PopupPredecessor { get; }
        public IHmiElementView CreatePopupView();
    }
}
