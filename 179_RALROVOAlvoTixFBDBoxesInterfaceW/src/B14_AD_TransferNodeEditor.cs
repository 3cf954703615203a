using System;
using System.Collections;
using System.Drawing;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using System.Windows.Forms;
using System.Resources;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
   /// <summary>
   /// This class provides the custom UI editor to be used for the associated model, B14_AD_TransferNode. This class must
   /// be registered as an active implementation class for the B14_AD_TransferNode type to get invoked by the FBD engine.
   /// </summary>
   public class B14_AD_TransferNodeEditor : IFBDEditor
   {
      /// <summary>
      /// Constructs a B14_AD_TransferNodeEditor
      /// </summary>
      /// <param name="m_EditorAccess"></param>
      public B14_AD_TransferNodeEditor( EditorAccess m_EditorAccess )
      {
         // All resources are loaded once here, so drawing and help lookups do no further loading.
         this.m_EditorAccess = m_EditorAccess;

         m_terminal_strings = new Hashtable();
         // Each load is guarded on its own, so a missing image or resource leaves only that field
         // null.
         try
         {
            m_image = ResourceAccess.GetImageResource( "B14_AD_TransferNode.png" );
         }
         catch
         {
            m_image = null;
         }
         try
         {
            m_SMALL_image = ResourceAccess.GetImageResource( "SMALL_B14_AD_TransferNode.gif" );
         }
         catch
         {
            m_SMALL_image = null;
         }
         try
         {
            m_resources = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B14", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources = null;
         }
      }

      /// <summary>
      /// Draws the macro block
      /// </summary>
      /// <param name="bitmap"></param>
      /// <param name="box"></param>
      public void DrawBox( object bitmap, FunctionNode box )
      {
         // The bitmap must be a Bitmap, or FromImage throws outside the try block.
         System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage( (System.Drawing.Image)( bitmap as Bitmap ) );
         try
         {
            // A null m_image throws here and is swallowed, leaving the block undrawn. The image is
            // stretched to fill the whole bitmap.
            graphics.DrawImage( m_image, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
         }
         catch
         {
         }
         graphics.Dispose();
      }

      /// <summary>
      /// Gets the image that could be used for a Tree node (Tree Control)
      /// </summary>
      /// <param name="box"></param>
      /// <returns></returns>
      public object GetSmallImage( FunctionNode box )
      {
         // This may be null if the small image failed to load.
         return m_SMALL_image;
      }

      /// <summary>
      /// Gets the grouping image for a macro library
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public object GetGroupImage( String name )
      {
         // Group images come from the shared EditorAccess.
         return m_EditorAccess.GetGroupImage( name );
      }

      /// <summary>
      /// Gets the description for the selected terminal
      /// </summary>
      /// <param name="box"></param>
      /// <param name="terminal"></param>
      /// <returns></returns>
      public string GetTerminalDescription( FunctionNode box, string terminal_name )
      {
         // Failures return an empty description instead of throwing into the editor.
         try
         {
            return EditorHelper.GetTerminalDescription( m_terminal_strings, terminal_name, m_resources );
         }
         catch { }
         return "";
      }

      /// <summary>
      /// Invokes the custom dialog
      /// </summary>
      /// <param name="box"></param>
      /// <returns></returns>
      public IDisposable CustomDialog( FunctionNode box, CustomEditorExtendedParams extended_params )
      {
        // Null means this block has no configuration dialog.
        return null;
      }

        private EditorAccess m_EditorAccess;
        private Hashtable m_terminal_strings;
        private Image m_image;
        private Image m_SMALL_image;
        private ResourceManager m_resources;
    }

}
