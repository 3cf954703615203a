using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// issue 32: the view of a mirrored page (a page showing another template's page), written from its
    /// callers with only what they use: the lookup each such view gets and the mirrored-page menu
    /// predicate.
    /// </summary>
    public class MirroredGraphicEditorPageView : ModelViewModel<MirroredGraphicEditorPage>
    {
        public MirroredGraphicEditorPageView(MirroredGraphicEditorPage page)
            : base(HmiGraphicTemplateEditorView.DefaultViewKey, page)
        {
        }
    }
}
