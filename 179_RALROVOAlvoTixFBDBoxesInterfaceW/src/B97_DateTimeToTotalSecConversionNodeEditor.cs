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
   /// IFBDEditor implementation for the B97_DateTimeToTotalSecConversionNode
   /// </summary>
   public class B97_DateTimeToTotalSecConversionNodeEditor : IFBDEditor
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
      public B97_DateTimeToTotalSecConversionNodeEditor(EditorAccess m_EditorAccess)
      {            
         // Passed to EditorHelper with every description lookup for this block.
         m_terminal_strings = new Hashtable();
         this.m_EditorAccess = m_EditorAccess;
         //------------------------------------------------------
         try { m_image = ResourceAccess.GetImageResource("B97_DateTimeToTotalSecConversionNode.png"); }
         catch { m_image = null; }            
         // Guarded separately from the large image, so either one can be missing alone.
         try { m_SMALL_image = ResourceAccess.GetImageResource("SMALL_B97_DateTimeToTotalSecConversionNode.gif"); }
         catch { m_SMALL_image = null; }

         //--------------load help sentence-----------------------
         try
         {
            // The ResourceManager constructor does not check that the B97 set exists. Any failure
            // appears at lookup time and is caught there.
            m_resources = new ResourceManager("RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B97", Assembly.GetExecutingAssembly());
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
         // Requires a real Bitmap. Otherwise FromImage throws before the try.
         Graphics g = Graphics.FromImage((Image)(bitmap as Bitmap));

         try
         {            
            // Scales the picture to the full bitmap size. If the picture is null, DrawImage
            // throws, the catch swallows it, and the bitmap stays blank.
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
         // This is null if loading failed in the constructor.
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
              // Missing resources or a null manager make this throw, and the catch turns that into
              // an empty description.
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
