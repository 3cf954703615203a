using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
  public partial class GraphicEditorPageView : ModelViewModel<GraphicEditorPage>, IGraphicEditorPageView
  {
  }
}
