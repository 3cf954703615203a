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
   /// This class provides the custom UI editor to be used for the associated model, B96_DateTimeToDateTimeConversionNode. This class must
   /// be registered as an active implementation class for the B96_DateTimeToDateTimeConversionNode type to get invoked by the FBD engine.
   /// </summary>
   public class B96_DateTimeToDateTimeConversionNodeEditor : IFBDEditor
   {
      /// <summary>
      /// Constructs a B96_DateTimeToDateTimeConversionNodeEditor
      /// </summary>
      /// <param name="m_EditorAccess"></param>
      public B96_DateTimeToDateTimeConversionNodeEditor( EditorAccess m_EditorAccess )
      {
         // The constructor loads every image and help resource once, so drawing and tooltip
         // lookups need no file access later.
         this.m_EditorAccess = m_EditorAccess;

         // The cache starts empty and is handed to EditorHelper with each terminal lookup.
         m_terminal_strings = new Hashtable();
         // Each load has its own try block, so one failing resource leaves its field null without
         // stopping the other loads.
         try
         {
            m_image = ResourceAccess.GetImageResource( "B96_DateTimeToDateTimeConversionNode.png" );
         }
         catch
         {
            m_image = null;
         }
         try
         {
            m_SMALL_image = ResourceAccess.GetImageResource( "SMALL_B96_DateTimeToDateTimeConversionNode.gif" );
         }
         catch
         {
            m_SMALL_image = null;
         }
         try
         {
            m_resources = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.B96", System.Reflection.Assembly.GetExecutingAssembly() );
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
         // The bitmap argument must be a Bitmap. Any other object gives a null Image and FromImage
         // throws before the try block.
         System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage( (System.Drawing.Image)( bitmap as Bitmap ) );
         // A null m_image makes DrawImage throw. The catch swallows that, so the block is left
         // undrawn instead of failing the editor.
         try
         {
            // The picture is stretched to the whole target bitmap, whatever its own size is.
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
         // This may be null if the small image did not load. Callers get no tree icon in that
         // case.
         return m_SMALL_image;
      }

      /// <summary>
      /// Gets the grouping image for a macro library
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public object GetGroupImage( String name )
      {
         // Group images come from the shared EditorAccess, so every block in a library shows the
         // same group icon.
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
         // Any failure, such as a null resource manager or an unknown terminal, turns into an
         // empty description instead of an exception.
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
	      // This block has no configuration dialog, and null tells the caller there is nothing to
	      // show.
	      return null;
      }

        private EditorAccess m_EditorAccess;
        private Hashtable m_terminal_strings;
        private Image m_image;
        private Image m_SMALL_image;
        private ResourceManager m_resources;
    }

}
