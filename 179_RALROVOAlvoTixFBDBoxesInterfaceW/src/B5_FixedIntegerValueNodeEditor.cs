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
   /// IFBDEditor implementation for the B5_FixedIntegerValueNode
   /// </summary>
   public class B5_FixedIntegerValueNodeEditor : IFBDEditor
   {
      EditorAccess   m_EditorAccess;      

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
      public B5_FixedIntegerValueNodeEditor(EditorAccess m_EditorAccess)
	   {
         // Passed to EditorHelper with every description lookup for this block.
         m_terminal_strings = new Hashtable();
         this.m_EditorAccess = m_EditorAccess;
         //------------------------------------------------------
         try { m_image = ResourceAccess.GetImageResource("B5_FixedIntegerValueNode.png"); }
         catch { m_image = null; }            
         // Guarded separately, so a missing small image does not affect the large one.
         try { m_SMALL_image = ResourceAccess.GetImageResource("SMALL_B5_FixedIntegerValueNode.gif"); }
         catch { m_SMALL_image = null; }

         //--------------load help sentence-----------------------
         try
         {
            // This editor reads the help set named B2. The ResourceManager constructor does not
            // check that the set exists, so problems surface at lookup time and are caught there.
            m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B2", Assembly.GetExecutingAssembly());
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
         // Requires a real Bitmap. Otherwise FromImage throws outside the try.
         Graphics g = Graphics.FromImage((Image)(bitmap as Bitmap));

         try
         {            
            // Stretches the picture to the bitmap. A null picture throws inside the try and leaves
            // the bitmap untouched.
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
         // This is null if loading failed.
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
         // Group images are resolved by the host.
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
              // Any lookup failure becomes an empty description.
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
         // Null means there is no configuration dialog.
         return null;         
      }
      #endregion #### END => IFBDEEDITOR IMPLEMENTATION ####
   }
}
