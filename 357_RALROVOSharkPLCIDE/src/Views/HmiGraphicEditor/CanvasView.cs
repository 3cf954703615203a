/*
 * Wraps a Canvas in a panel view, creating a new Canvas when none is supplied.
 */
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{

  public class CanvasView : PanelView<Canvas>
  {
    #region Constructors

    public CanvasView() : this(new Canvas()) { }

    public CanvasView(Canvas panel) : base(panel) { }

    #endregion//Constructors
  }

}
