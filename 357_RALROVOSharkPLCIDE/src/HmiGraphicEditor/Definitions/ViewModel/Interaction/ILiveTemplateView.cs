/*
 * A live mirror provider that also exposes the GadgetBase definition of its template.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
    public interface ILiveTemplateView : ILiveMirrorProvider
    {
        public GadgetBase Definition { get; }
    }
}
