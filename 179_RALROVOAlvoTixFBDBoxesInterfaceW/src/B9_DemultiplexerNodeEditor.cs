using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
   /// <summary>
   /// IFBDEditor implementation for the B9_DemultiplexerNode
   /// </summary>
   public class B9_DemultiplexerNodeEditor : IFBDEditor
   {
      EditorAccess m_EditorAccess;           

      #region #### BEGIN => FILEDS ####
      //-------------------------------------------------------------------------------------
      Hashtable   m_terminal_strings;
      Image       m_image;
      Image       m_SMALL_image;         
           
      ResourceManager   m_resources;      
      #endregion #### END => FILEDS ####

      #region #### BEGIN => CONSTRUCTOR ####
      //------------------------------------------------------------------------------------
      /// <summary>Default constructor</summary>
      //------------------------------------------------------------------------------------
      public B9_DemultiplexerNodeEditor(EditorAccess m_EditorAccess)
      {            
         // Passed to EditorHelper with every description lookup. It lives as long as this editor.
         m_terminal_strings = new Hashtable();
         this.m_EditorAccess = m_EditorAccess;
         //------------------------------------------------------
         try { m_image = ResourceAccess.GetImageResource("B9_DemultiplexerNode.png"); }
         catch { m_image = null; }            
         // Each image load is guarded on its own, so a missing picture leaves just that field null
         // and the other still loads.
         try { m_SMALL_image = ResourceAccess.GetImageResource("SMALL_B9_DemultiplexerNode.gif"); }
         catch { m_SMALL_image = null; }

         try
         {             
            // This editor reads the B10 help set. The ResourceManager constructor does not check
            // that the set exists, so a missing set fails later at lookup time, where
            // GetTerminalDescription catches it.
            m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B10", Assembly.GetExecutingAssembly());
         }
         catch { m_resources = null; }
      }
      #endregion #### END => CONSTRUCTOR ####

      #region #### BEGIN => IFBDEEDITOR IMPLEMENTATION ####
      //-------------------------------------------------------------------------------------
      /// <summary>
      /// Draws the box image
      /// </summary>      
      /// <param name="box">Function node object</param>
      //-------------------------------------------------------------------------------------
      public void DrawBox(object /*IntPtr*/ bitmap, FunctionNode box)
      {
         // The bitmap must really be a Bitmap. Otherwise the as-cast gives null and FromImage
         // throws here, outside the try.
         Graphics g = Graphics.FromImage((Image)(bitmap as Bitmap));

         try
         {            
            // Stretches the picture over the whole target bitmap. If the picture failed to load,
            // DrawImage throws on null, the catch swallows it, and the bitmap is left untouched.
            g.DrawImage(m_image, new RectangleF(0, 0, (bitmap as Bitmap).Width, (bitmap as Bitmap).Height));            
         }
         catch  { }            
         g.Dispose();
      }
      //------------------------------------------------------------------------------------
      /// <summary>
      /// Return the custom small image of node
      /// </summary>
      /// <param name="box">custom function block</param>
      /// <returns>small image of node</returns>
      //------------------------------------------------------------------------------------
      public object /*IntPtr*/ GetSmallImage(FunctionNode box)
      {
         // This is null when the small image failed to load in the constructor.
         return m_SMALL_image;
      }
      //------------------------------------------------------------------------------------
      /// <summary>
      /// Return the name of the group  image 
      /// </summary>
      /// <returns>the name of the group  image </returns>
      //------------------------------------------------------------------------------------
      public object /*IntPtr*/ GetGroupImage(string name)
      {
         // Group images are shared and resolved by the host.
         return m_EditorAccess.GetGroupImage(name);
      }
      //-------------------------------------------------------------------------------------
      /// <summary>
      /// Returns the terminals's description
      /// </summary>
      /// <param name="box">custom function block</param>
      /// <param name="terminal_name">Name of the terminal</param>
      /// <returns>terminal's description</returns>
      //-------------------------------------------------------------------------------------
      public string GetTerminalDescription(FunctionNode box, String terminal_name)
      {
          try
          {
              // Any failure here, including a missing resource set or a null manager, becomes an
              // empty string instead of an exception.
              return EditorHelper.GetTerminalDescription(m_terminal_strings, terminal_name, m_resources);
          }
          catch { }
         
         // Reached only when the lookup threw.
         return String.Empty;         
      }
      //-------------------------------------------------------------------------------------
      /// <summary>
      /// Launches the custom dialog box for custom configuration of the box.
      /// </summary>
      /// <param name="box">The customized FunctionNode object</param>
      /// <param name="extended_params">CustomEditorExtendedParams parameter object</param>
      /// <returns>
      /// Dialog object
      /// </returns>
      //--------------------------------------------------------------------------------------
      public IDisposable CustomDialog(FunctionNode box, CustomEditorExtendedParams extended_params)
      {
         // Null tells the host this block has no configuration dialog.
         return null;         
      }
      #endregion #### END => IFBDEEDITOR IMPLEMENTATION ####
   }
}
