/*
 * Supplies the editor-side visuals and help text for one function block. The constructor loads a
 * full-size PNG, a small GIF and the IntegratedHelp.B107 help resource set once, and the interface
 * methods hand them out for each node. DrawBox stretches the large image over the caller's bitmap,
 * GetSmallImage returns the cached GIF, and GetTerminalDescription looks terminal text up through
 * EditorHelper. A load failure leaves its field null rather than stopping construction, and the
 * per-call methods swallow their own exceptions.
 */
using System;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
  public class B107_NEWAnalogueIncrementalCounterNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
  {
    /// <summary>
    /// Shared editor services, used here only to resolve group images by name.
    /// </summary>
    EditorAccess m_EditorAccess;
    private System.Collections.Hashtable m_terminal_strings;


    private System.Drawing.Image m_image;
    private System.Drawing.Image m_SMALL_image;

    private System.Resources.ResourceManager m_resources;

    public B107_NEWAnalogueIncrementalCounterNodeEditor(EditorAccess m_EditorAccess)
    {
      this.m_EditorAccess = m_EditorAccess;

      m_terminal_strings = new System.Collections.Hashtable();





      // Each load has its own try, so a missing image or resource nulls only that field and the
      // rest still load.
      try
      {

        m_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("B107_NEWAnalogueIncrementalCounterNode.png");
      }
      catch
      {
        m_image = null;
      }

      try
      {
        m_SMALL_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_B107_NEWAnalogueIncrementalCounterNode.gif");
      }
      catch
      {
        m_SMALL_image = null;

      }
      try
      {
        this.m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B107", System.Reflection.Assembly.GetExecutingAssembly());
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
        // The destination rectangle is the whole bitmap, so the image is scaled to fit: a 64x48
        // bitmap receives the image stretched to 64x48. A null m_image makes DrawImage throw, the
        // empty catch absorbs it, and the bitmap is left unchanged.
        g.DrawImage(this.m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
      }

      catch
      {
      }
      finally
      {
        // Placed in finally so the Graphics object is released even when drawing fails.
        g.Dispose();
      }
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

      // Reached only when the helper throws, so callers get an empty string instead of an
      // exception.
      return "";
    }

    public IDisposable CustomDialog(EvaluationEngine.FBD.FunctionNode box, EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
    {
      return null;
    }
  }
}
