/*
 * Supplies the editor drawing, icon and terminal help text for one function block. Resources are
 * loaded once in the constructor, with help text taken from the IntegratedHelp.B82 resource set.
 * DrawBox scales the cached PNG onto a caller-supplied bitmap, GetSmallImage returns the cached
 * GIF, and GetTerminalDescription asks EditorHelper using the terminal table and help resources.
 * Group images are resolved through EditorAccess. Missing resources produce null fields rather
 * than a constructor failure.
 */
using System;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
  public class B72_UpperAndLowerLimitNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
  {
    /// <summary>
    /// Shared services, used only by GetGroupImage.
    /// </summary>
    EditorAccess m_EditorAccess;
    private System.Collections.Hashtable m_terminal_strings;


    private System.Drawing.Image m_image;
    private System.Drawing.Image m_SMALL_image;

    private System.Resources.ResourceManager m_resources;



    public B72_UpperAndLowerLimitNodeEditor(EditorAccess m_EditorAccess)
    {
      this.m_EditorAccess = m_EditorAccess;

      m_terminal_strings = new System.Collections.Hashtable();





      // Guarded so that a failed PNG load nulls only m_image.
      try
      {

        m_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("B72_UpperAndLowerLimitNode.png");
      }
      catch
      {
        m_image = null;
      }

      try
      {
        m_SMALL_image = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_B72_UpperAndLowerLimitNode.gif");
      }
      catch
      {
        m_SMALL_image = null;

      }
      try
      {
        this.m_resources = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B82", System.Reflection.Assembly.GetExecutingAssembly());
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
        // Stretches the image to the bitmap's full width and height, so the box picture always
        // matches the target size. A null image throws here and is silently ignored.
        g.DrawImage(this.m_image, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
      }

      catch
      {
      }
      // Runs after the try regardless of outcome, because the catch swallows all exceptions.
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

      // Empty text is returned when the helper lookup throws.
      return "";
    }

    public IDisposable CustomDialog(EvaluationEngine.FBD.FunctionNode box, EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
    {
      // This block has no custom dialog, so null is returned.
      return null;
    }
  }
}
