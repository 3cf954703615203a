/*
 * Canvas view for live display that keeps a viewport size alongside its Width and Height, and
 * raises a change notification through ChangeProperty when either viewport value changes.
 */
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements
{
  public sealed class LiveCanvasView : CanvasView
  {
    private int m_ViewportWidth;
    private int m_ViewportHeight;

    public int ViewportWidth
    {
      get { return m_ViewportWidth; }
      set { ChangeProperty(ref m_ViewportWidth, value); }
    }

    public int ViewportHeight
    {
      get { return m_ViewportHeight; }
      set { ChangeProperty(ref m_ViewportHeight, value); }
    }

    public LiveCanvasView(int width, int height)
    {
      Width = width;
      Height = height;

      ViewportWidth = width;
      ViewportHeight = height;
    }
    /// <summary>
    /// Lets the viewport differ from the canvas size; for example, (1600, 1200, 800, 600) keeps an
    /// 800 by 600 viewport on a 1600 by 1200 canvas.
    /// </summary>
    public LiveCanvasView(int width, int height, int viewportWidth, int viewportHeight)
    {
      Width = width;
      Height = height;

      ViewportWidth = viewportWidth;
      ViewportHeight = viewportHeight;
    }
  }
}
