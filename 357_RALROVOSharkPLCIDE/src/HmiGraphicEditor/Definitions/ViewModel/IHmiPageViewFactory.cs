/*
 * Wraps a GraphicEditorPageBase in a page view; the out modifier makes the factory covariant in
 * its view type.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel
{
    public interface IHmiPageViewFactory<out TPageView> where TPageView : IHmiPageView
    {
        TPageView CreatePageView(GraphicEditorPageBase page);
    }
}
