/*
 * Serves editor visuals and terminal help for a switch block with three variants, chosen for each
 * node by its Sign value: Basic, Plus or Minus. The constructor loads three help resource sets and
 * three large/small image pairs, each behind its own try so that one failure nulls only its own
 * field. DrawBox, GetSmallImage and GetTerminalDescription each cast the node to
 * B2_to_B4_AnalogueSwitchNode and use its Sign to pick the matching image or help set. This lets
 * one editor instance serve nodes of every variant. Drawing and help lookups swallow exceptions,
 * while GetSmallImage has no try block.
 */
using System;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
  public class B2_to_B4_AnalogueSwitchNodeEditor : RALROVO.EvaluationEngine.FBD.UI.IFBDEditor
  {
    EditorAccess m_EditorAccess;

        /// <summary>
        /// One terminal-string table per variant, paired with the resource manager of the same
        /// suffix: B2 for Basic, B3 for Plus and B4 for Minus.
        /// </summary>
        private System.Collections.Hashtable m_terminal_strings_B2;
        private System.Collections.Hashtable m_terminal_strings_B3;
        private System.Collections.Hashtable m_terminal_strings_B4;

        /// <summary>
        /// Help resource sets for the Basic, Plus and Minus variants. The B2, B3 and B4 fields load
        /// the IntegratedHelp.B5, B6 and B7 resources respectively.
        /// </summary>
        private System.Resources.ResourceManager m_resources_B2;
        private System.Resources.ResourceManager m_resources_B3;
        private System.Resources.ResourceManager m_resources_B4;

        /// <summary>
        /// A large PNG and a small GIF for each variant. A field stays null if its resource could
        /// not be loaded.
        /// </summary>
        private System.Drawing.Image m_image_basic;
        private System.Drawing.Image m_SMALL_image_basic;
         private System.Drawing.Image m_image_plus;
        private System.Drawing.Image m_SMALL_image_plus;
         private System.Drawing.Image m_image_minus;
        private System.Drawing.Image m_SMALL_image_minus;
        
        public B2_to_B4_AnalogueSwitchNodeEditor(EditorAccess m_EditorAccess)
    {
      this.m_EditorAccess = m_EditorAccess;

            m_terminal_strings_B2 = new System.Collections.Hashtable();
            m_terminal_strings_B3 = new System.Collections.Hashtable();
            m_terminal_strings_B4 = new System.Collections.Hashtable();

            // Help resources load before images, but each load is independent and guarded on its
            // own, so one failure does not affect the others.
            try
            {
                this.m_resources_B2 = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B5", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                this.m_resources_B2 = null;
            }
            try
            {
                this.m_resources_B3 = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B6", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                this.m_resources_B3 = null;
            }
             try
            {
                this.m_resources_B4 = new System.Resources.ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B7", System.Reflection.Assembly.GetExecutingAssembly());
            }
            catch
            {
                this.m_resources_B4 = null;
            }
       
             try
             {

                 m_image_basic = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("B2_to_B4_AnalogueSwitchNodebasic.png");
             }
             catch
             {
                 m_image_basic = null;
             }

             try
             {
                 m_SMALL_image_basic = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_B2_to_B4_AnalogueSwitchNodebasic.gif");
             }
             catch
             {
                 m_SMALL_image_basic = null;
             }

             try
             {
                 m_image_plus = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("B2_to_B4_AnalogueSwitchNodeplus.png");
             }
             catch
             {
                 m_image_plus = null;
             }

             try
             {
                 m_SMALL_image_plus = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_B2_to_B4_AnalogueSwitchNodeplus.gif");
             }
             catch
             {
                 m_SMALL_image_plus = null;
             }

             try
             {
                 m_image_minus = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("B2_to_B4_AnalogueSwitchNodeminus.png");
             }
             catch
             {
                 m_image_minus = null;
             }

             try
             {
                 m_SMALL_image_minus = global::RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.ResourceAccess.GetImageResource("SMALL_B2_to_B4_AnalogueSwitchNodeminus.gif");
             }
             catch
             {
                 m_SMALL_image_minus = null;
             }
    }

    public void DrawBox(object bitmap, EvaluationEngine.FBD.FunctionNode box)
    {
      System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap as System.Drawing.Bitmap);
      // The as cast yields null for any other node type. The Sign read inside the try then throws,
      // the catch absorbs it, and nothing is drawn.
      B2_to_B4_AnalogueSwitchNode fbox = box as B2_to_B4_AnalogueSwitchNode;
                     try
                     {

                         
                         // These are separate ifs, but a single Sign value matches at most one of
                         // them, so at most one image is painted, stretched over the whole bitmap.
                         // A Sign outside the three values draws nothing.
                         if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Basic)
                         {
                             g.DrawImage(this.m_image_basic, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
                         }


                         if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Plus)
                         {
                             g.DrawImage(this.m_image_plus, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
                         }
                         if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Minus)
                         {
                             g.DrawImage(this.m_image_minus, new System.Drawing.RectangleF(0, 0, (bitmap as System.Drawing.Bitmap).Width, (bitmap as System.Drawing.Bitmap).Height));
                         }

                        
                     }

                     catch
                     {
                     }
      // Reached whether or not drawing failed, because the catch above swallows every exception
      // from the try.
      g.Dispose();
    }

    public object GetSmallImage(EvaluationEngine.FBD.FunctionNode box)
    {
             B2_to_B4_AnalogueSwitchNode fbox = box as B2_to_B4_AnalogueSwitchNode;
             // Returns the small image for the node's variant; for example, a Plus node gets
             // m_SMALL_image_plus, which may be null if its GIF failed to load.
             if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Basic)
                         {
                            return (object)this.m_SMALL_image_basic;
                         }


                         if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Plus)
                         {
                             return (object)this.m_SMALL_image_plus;
                         }
                         if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Minus)
                         {
                             return (object)this.m_SMALL_image_minus;
                         }       
                // Reached only when Sign is none of Basic, Plus or Minus.
                return null;
    }

    public object GetGroupImage(string name)
    {
      return m_EditorAccess.GetGroupImage(name);
    }

    public string GetTerminalDescription(EvaluationEngine.FBD.FunctionNode box, string terminal_name)
    {
      try
      {


          // The variant selects a table and resource pair. Basic uses the B2 pair (help set B5),
          // Plus uses the B3 pair (B6), and Minus uses the B4 pair (B7).
          B2_to_B4_AnalogueSwitchNode fbox = box as B2_to_B4_AnalogueSwitchNode;

          if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Basic)
          {
              return EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B2, terminal_name, this.m_resources_B2);
          }


          if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Plus)
          {
              return EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B3, terminal_name, this.m_resources_B3);
          }
          if (fbox.Sign == B2_to_B4_AnalogueSwitchNode.SignType.Minus)
          {
              return EvaluationEngine.FBD.UI.EditorHelper.GetTerminalDescription(m_terminal_strings_B4, terminal_name, this.m_resources_B4);
          }



      }
      catch { }

      // Returned when Sign matches no variant, or when any step above throws, including the Sign
      // read on a box of another type.
      return "";
    }

    public IDisposable CustomDialog(EvaluationEngine.FBD.FunctionNode box, EvaluationEngine.FBD.UI.CustomEditorExtendedParams extended_params)
    {
      // No dialog is created for any variant.
      return null;
    }
  }
}
