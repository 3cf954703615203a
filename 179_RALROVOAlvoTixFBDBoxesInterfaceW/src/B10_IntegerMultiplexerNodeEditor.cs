/*
 * Gives the editor a drawing, an icon and terminal help for one function block, using resources
 * loaded once in the constructor. Images come from ResourceAccess and help text from the
 * IntegratedHelp.B11 resource set. DrawBox paints the large image over the supplied bitmap,
 * GetSmallImage returns the cached GIF and GetTerminalDescription defers to EditorHelper. Group
 * images come from the shared EditorAccess. Failed loads leave null fields, and drawing and help
 * lookups never let exceptions escape.
 */
using System;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
  public class B10_IntegerMultiplexerNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
  {
    /// <summary>
    /// Held only so GetGroupImage can forward requests to it.
    /// </summary>
    EditorAccess m_EditorAccess;
    private System.Collections.Hashtable m_terminal_strings;


    private System.Drawing.Image m_image;
    private System.Drawing.Image m_SMALL_image;

    private System.Resources.ResourceManager m_resources;

    public B10_IntegerMultiplexerNodeEditor(EditorAccess m_EditorAccess)
    {
      this.m_EditorAccess = m_EditorAccess;

      m_terminal_strings = new System.Collections.Hashtable();





      // Guarded separately so a missing PNG still lets the GIF and help resources load.
      try
      {

        m_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("B10_IntegerMultiplexerNode.png");
      }
      catch
      {
        m_image = null;
      }

      try
      {
        m_SMALL_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_B10_IntegerMultiplexerNode.gif");
      }
      catch
      {
        m_SMALL_image = null;

      }
      try
      {
        this.m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B11", System.Reflection.Assembly.GetExecutingAssembly());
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
        // Scales the image to the full bitmap size, for example 100x60. With a null image the call
        // throws and the empty catch leaves the bitmap blank.
        g.DrawImage(this.m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
      }

      catch
      {
      }
      finally
      {
        // Runs in finally, so the Graphics object is disposed whether or not drawing succeeded.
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
        // The empty table created in the constructor is passed together with the help resources.
        // The helper decides the text.
        return EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, this.m_resources);
      }
      catch { }

      return "";
    }

    public IDisposable CustomDialog(EvaluationEngine.FBD.FunctionNode box, EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
    {
      // No dialog is created for this block.
      return null;
    }
  }
}
