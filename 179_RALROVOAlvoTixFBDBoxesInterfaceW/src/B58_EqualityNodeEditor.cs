/*
 * Provides the editor with a stretched picture, a small icon and terminal help for one function
 * block. All three come from resources loaded once in the constructor: two images through
 * ResourceAccess and the IntegratedHelp.B58 help set. Group images are delegated to the shared
 * EditorAccess. Load failures leave null fields, and DrawBox and GetTerminalDescription swallow
 * exceptions instead of passing them to the caller.
 */
using System;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
  public class B58_EqualityNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
  {
    EditorAccess m_EditorAccess;
    private System.Collections.Hashtable m_terminal_strings;


    private System.Drawing.Image m_image;
    private System.Drawing.Image m_SMALL_image;

    private System.Resources.ResourceManager m_resources;

    public B58_EqualityNodeEditor(EditorAccess m_EditorAccess)
    {
      this.m_EditorAccess = m_EditorAccess;

      // Starts empty and is handed to EditorHelper on every terminal lookup.
      m_terminal_strings = new System.Collections.Hashtable();





      // Each resource is loaded in its own try, so one missing file does not stop construction.
      try
      {

        m_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("B58_EqualityNode.png");
      }
      catch
      {
        m_image = null;
      }

      try
      {
        m_SMALL_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_B58_EqualityNode.gif");
      }
      catch
      {
        m_SMALL_image = null;

      }
      try
      {
        this.m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B58", System.Reflection.Assembly.GetExecutingAssembly());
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
        // Fills the whole bitmap, scaling the image; a 40x40 bitmap gets a 40x40 copy. If m_image
        // is null, DrawImage throws and the catch leaves the bitmap as it was.
        g.DrawImage(this.m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
      }

      catch
      {
      }
      // Reached after the try whether or not drawing failed, since the catch absorbs everything.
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

      // Fallback when the helper throws.
      return "";
    }

    public IDisposable CustomDialog(EvaluationEngine.FBD.FunctionNode box, EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
    {
      return null;
    }
  }
}
