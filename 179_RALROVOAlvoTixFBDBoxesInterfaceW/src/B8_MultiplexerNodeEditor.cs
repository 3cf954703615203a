/*
 * Serves the drawing, icon and terminal help for one function block from resources loaded once at
 * construction. The help resources come from the IntegratedHelp.B9 set. DrawBox paints the PNG
 * scaled to the caller's bitmap, GetSmallImage hands back the cached GIF, and
 * GetTerminalDescription delegates to EditorHelper. GetGroupImage forwards to the shared
 * EditorAccess. Each load failure leaves only its own field null, and per-call failures in drawing
 * or help lookup are swallowed.
 */
using System;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
  public class B8_MultiplexerNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
  {
    /// <summary>
    /// Used only to forward group image requests.
    /// </summary>
    EditorAccess m_EditorAccess;
    private System.Collections.Hashtable m_terminal_strings;


    private System.Drawing.Image m_image;
    private System.Drawing.Image m_SMALL_image;

    private System.Resources.ResourceManager m_resources;



    public B8_MultiplexerNodeEditor(EditorAccess m_EditorAccess)
    {
      this.m_EditorAccess = m_EditorAccess;

      m_terminal_strings = new System.Collections.Hashtable();





      // Each resource has its own try, so one failure does not block the rest.
      try
      {

        m_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("B8_MultiplexerNode.png");
      }
      catch
      {
        m_image = null;
      }

      try
      {
        m_SMALL_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_B8_MultiplexerNode.gif");
      }
      catch
      {
        m_SMALL_image = null;

      }
      try
      {
        this.m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B9", System.Reflection.Assembly.GetExecutingAssembly());
      }
      catch
      {
        this.m_resources = null;
      }
    }

    public void DrawBox(object bitmap, EvaluationEngine.FBD.FunctionNode box)
    {
      System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap as System.Drawing.Bitmap);
      try
      {
        // The full-bitmap rectangle scales the image to fit, so a 90x30 bitmap gets the image
        // squeezed to 90x30. A null m_image throws and is ignored.
        g.DrawImage(this.m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
      }

      catch
      {
      }
      // Disposal happens after the try, which cannot rethrow because its catch is empty.
      g.Dispose();
    }

    public object GetSmallImage(EvaluationEngine.FBD.FunctionNode box)
    {
      return (object)this.m_SMALL_image;
    }

    public object GetGroupImage(string name)
    {
      return m_EditorAccess.GetGroupImage(name);
    }

    public string GetTerminalDescription(EvaluationEngine.FBD.FunctionNode box, string terminal_name)
    {
      try
      {
        return EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, this.m_resources);
      }
      catch { }

      // Fallback text when the helper throws.
      return "";
    }

    public IDisposable CustomDialog(EvaluationEngine.FBD.FunctionNode box, EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
    {
      return null;
    }
  }
}
