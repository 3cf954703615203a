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
   /// IFBDEditor implementation for the B107_AnalogueIncrementalCounterNode
   /// </summary>
   public class B107_AnalogueIncrementalCounterNodeEditor : IFBDEditor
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
      public B107_AnalogueIncrementalCounterNodeEditor(EditorAccess m_EditorAccess)
      {            
         // Passed to EditorHelper with every description lookup. It lives as long as this editor.
         m_terminal_strings = new Hashtable();
         this.m_EditorAccess = m_EditorAccess;
         //------------------------------------------------------
         try { m_image = ResourceAccess.GetImageResource("B107_AnalogueIncrementalCounterNode.png"); }
         catch { m_image = null; }            
         // Each image load is guarded on its own, so one missing picture does not stop the other.
         try { m_SMALL_image = ResourceAccess.GetImageResource("SMALL_B107_AnalogueIncrementalCounterNode.gif"); }
         catch { m_SMALL_image = null; }

         //--------------load help sentence-----------------------
         try
         {
            // The ResourceManager constructor does not check that the set exists, so a missing set
            // only shows up at lookup time and is caught there.
            m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B107", Assembly.GetExecutingAssembly());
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
         // The bitmap must be a Bitmap. Otherwise the as-cast gives null and FromImage throws
         // outside the try.
         Graphics g = Graphics.FromImage((Image)(bitmap as Bitmap));

         try
         {            
            // Fills the whole bitmap with the picture. A null picture throws inside the try, so
            // nothing is drawn.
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
         // This is null when the small image failed to load.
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
         // Group images are resolved by the host, not by this editor.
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
              // Any failure, such as a missing resource set, becomes an empty description rather
              // than an exception.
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
         // Null means this block has no configuration dialog.
         return null;         
      }
      #endregion #### END => IFBDEEDITOR IMPLEMENTATION ####
   }
}
