/*
 * Supplies the FBD editor with drawing, tree icons and terminal help for a timer box whose picture
 * and help depend on its Timer value. The constructor preloads a large image, a small image and a
 * help resource manager for each of the on-delay, off-delay and on-off-delay kinds. Each load runs
 * in its own try, so a failure leaves only that field null. DrawBox, GetSmallImage and
 * GetTerminalDescription read node.Timer on each call and choose the matching field, so switching
 * a box's timer kind needs no new editor.
 */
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
   /// This class provides the custom UI editor to be used for the associated model, BD8_to_BD10_TimerNode. This class must
   /// be registered as an active implementation class for the BD8_to_BD10_TimerNode type to get invoked by the FBD engine.
   /// </summary>
   public class BD8_to_BD10_TimerNodeEditor : IFBDEditor
   {
      /// <summary>
      /// Constructs a BD8_to_BD10_TimerNodeEditor
      /// </summary>
      /// <param name="m_EditorAccess"></param>
      public BD8_to_BD10_TimerNodeEditor( EditorAccess m_EditorAccess )
      {
         // Used only by GetGroupImage.
         this.m_EditorAccess = m_EditorAccess;

         // Empty per-kind tables, passed with the matching resource manager to
         // EditorHelper.GetTerminalDescription; this class never writes to them itself.
         m_terminal_strings_BD8 = new Hashtable();
         m_terminal_strings_BD9 = new Hashtable();
         m_terminal_strings_BD10 = new Hashtable();

         // Pairing is by field, not by base name. ONDELAY uses m_resources_BD8, whose base name
         // ends in .BD12, and the other two kinds follow the same offset.
         try
         {
            m_resources_BD8 = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD12", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources_BD8 = null;
         }
         try
         {
            m_resources_BD9 = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD13", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources_BD9 = null;
         }
         try
         {
            m_resources_BD10 = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD14", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources_BD10 = null;
         }
         // A missing embedded image gives null from ResourceAccess, and a thrown error gives null
         // from the catch. Later code sees the same null either way.
         try
         {
            m_image_ondelay = ResourceAccess.GetImageResource( "BD8_to_BD10_TimerNodeondelay.png" );
         }
         catch
         {
            m_image_ondelay = null;
         }
         try
         {
            m_SMALL_image_ondelay = ResourceAccess.GetImageResource( "SMALL_BD8_to_BD10_TimerNodeondelay.gif" );
         }
         catch
         {
            m_SMALL_image_ondelay = null;
         }
         try
         {
            m_image_offdelay = ResourceAccess.GetImageResource( "BD8_to_BD10_TimerNodeoffdelay.png" );
         }
         catch
         {
            m_image_offdelay = null;
         }
         try
         {
            m_SMALL_image_offdelay = ResourceAccess.GetImageResource( "SMALL_BD8_to_BD10_TimerNodeoffdelay.gif" );
         }
         catch
         {
            m_SMALL_image_offdelay = null;
         }
         try
         {
            m_image_onoffdelay = ResourceAccess.GetImageResource( "BD8_to_BD10_TimerNodeonoffdelay.png" );
         }
         catch
         {
            m_image_onoffdelay = null;
         }
         try
         {
            m_SMALL_image_onoffdelay = ResourceAccess.GetImageResource( "SMALL_BD8_to_BD10_TimerNodeonoffdelay.gif" );
         }
         catch
         {
            m_SMALL_image_onoffdelay = null;
         }
      }

      /// <summary>
      /// Draws the macro block
      /// </summary>
      /// <param name="bitmap"></param>
      /// <param name="box"></param>
      public void DrawBox( object bitmap, FunctionNode box )
      {
         // Outside the try: a non-Bitmap argument fails here and the exception reaches the caller.
         System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage( (System.Drawing.Image)( bitmap as Bitmap ) );
         // A box of another type gives null here. The first Timer read then throws inside the try,
         // and nothing is drawn.
         BD8_to_BD10_TimerNode node = box as BD8_to_BD10_TimerNode;
         try
         {
            // The ifs are independent, but one Timer value per call means at most one image is
            // drawn, stretched over the whole bitmap. A null image makes DrawImage throw, and the
            // catch leaves the bitmap untouched.
            if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.ONDELAY )
            {
               graphics.DrawImage( m_image_ondelay, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
            }
            if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.OFFDELAY )
            {
               graphics.DrawImage( m_image_offdelay, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
            }
            if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.ONOFFDELAY )
            {
               graphics.DrawImage( m_image_onoffdelay, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
            }
         }
         catch
         {
         }
         // Reached on both the success path and the swallowed-error path.
         graphics.Dispose();
      }

      /// <summary>
      /// Gets the image that could be used for a Tree node (Tree Control)
      /// </summary>
      /// <param name="box"></param>
      /// <returns></returns>
      public object GetSmallImage( FunctionNode box )
      {
         // There is no try here, so a box of another type makes node null and the Timer read
         // throws to the caller. A Timer value matching none of the three checks returns null.
         BD8_to_BD10_TimerNode node = box as BD8_to_BD10_TimerNode;
         if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.ONDELAY )
         {
            return m_SMALL_image_ondelay;
         }
         if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.OFFDELAY )
         {
            return m_SMALL_image_offdelay;
         }
         if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.ONOFFDELAY )
         {
            return m_SMALL_image_onoffdelay;
         }

         return null;
      }

      /// <summary>
      /// Gets the grouping image for a macro library
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public object GetGroupImage( String name )
      {
         // Group images come from the host whatever the timer kind.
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
         // Any exception, whether from a null node or from the helper, is swallowed and turns into
         // the empty string.
         try
         {
            BD8_to_BD10_TimerNode node = box as BD8_to_BD10_TimerNode;

            // For example, an OFFDELAY box sends m_terminal_strings_BD9 and m_resources_BD9 with
            // the terminal name.
            if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.ONDELAY )
            {
               return EditorHelper.GetTerminalDescription( m_terminal_strings_BD8, terminal_name, m_resources_BD8 );
            }
            if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.OFFDELAY )
            {
               return EditorHelper.GetTerminalDescription( m_terminal_strings_BD9, terminal_name, m_resources_BD9 );
            }
            if ( node.Timer == BD8_to_BD10_TimerNode.TimerType.ONOFFDELAY )
            {
               return EditorHelper.GetTerminalDescription( m_terminal_strings_BD10, terminal_name, m_resources_BD10 );
            }
         }
         catch { }
         // Reached when no kind matched or when the lookup threw.
         return "";
      }

      /// <summary>
      /// Invokes the custom dialog
      /// </summary>
      /// <param name="box"></param>
      /// <returns></returns>
      public IDisposable CustomDialog( FunctionNode box, CustomEditorExtendedParams extended_params )
      {
	      // This box has no custom dialog, so the host receives null.
	      return null;
      }

        private EditorAccess m_EditorAccess;
        /// <summary>
        /// Per-kind terminal tables, kept for the editor's lifetime and reused on each lookup.
        /// </summary>
        private Hashtable m_terminal_strings_BD8;
        private Hashtable m_terminal_strings_BD9;
        private Hashtable m_terminal_strings_BD10;
        /// <summary>
        /// Per-kind help resources; any may be null after a failed construction.
        /// </summary>
        private ResourceManager m_resources_BD8;
        private ResourceManager m_resources_BD9;
        private ResourceManager m_resources_BD10;
        /// <summary>
        /// Large images for DrawBox and small ones for GetSmallImage, one pair per timer kind. Null
        /// means the load threw or the resource was absent.
        /// </summary>
        private Image m_image_ondelay;
        private Image m_SMALL_image_ondelay;
        private Image m_image_offdelay;
        private Image m_SMALL_image_offdelay;
        private Image m_image_onoffdelay;
        private Image m_SMALL_image_onoffdelay;
    }

}
