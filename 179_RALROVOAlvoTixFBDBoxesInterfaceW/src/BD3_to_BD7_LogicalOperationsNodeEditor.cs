/*
 * Supplies the FBD editor with drawing, tree icons and terminal help for a logical-operation box
 * whose appearance depends on its Operation value. The constructor runs once per editor and loads
 * a large image, a small image and a help resource manager for each of OR, NOR, XOR, AND and NAND,
 * turning any load failure into a null field. DrawBox, GetSmallImage and GetTerminalDescription
 * read the box's Operation on every call and pick the matching preloaded field, so changing a
 * box's operation changes its picture and help without building a new editor. Group images come
 * from the shared EditorAccess, and no custom dialog is offered.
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
   /// This class provides the custom UI editor to be used for the associated model, BD3_to_BD7_LogicalOperationsNode. This class must
   /// be registered as an active implementation class for the BD3_to_BD7_LogicalOperationsNode type to get invoked by the FBD engine.
   /// </summary>
   public class BD3_to_BD7_LogicalOperationsNodeEditor : IFBDEditor
   {
      /// <summary>
      /// Constructs a BD3_to_BD7_LogicalOperationsNodeEditor
      /// </summary>
      /// <param name="m_EditorAccess"></param>
      public BD3_to_BD7_LogicalOperationsNodeEditor( EditorAccess m_EditorAccess )
      {
         // Kept only to answer GetGroupImage; the editor holds no other reference to the host.
         this.m_EditorAccess = m_EditorAccess;

         // One table per operation, handed with the matching resource manager to
         // EditorHelper.GetTerminalDescription; they start empty here and nothing in this class
         // writes to them.
         m_terminal_strings_BD3 = new Hashtable();
         m_terminal_strings_BD4 = new Hashtable();
         m_terminal_strings_BD5 = new Hashtable();
         m_terminal_strings_BD6 = new Hashtable();
         m_terminal_strings_BD7 = new Hashtable();

         // Each resource manager is built in its own try, so one failure nulls only that field and
         // the other operations keep their help. Pairing is by field, not by base name: OR uses
         // m_resources_BD3, whose base name ends in .BD4, and each later operation follows the
         // same one-step offset.
         try
         {
            m_resources_BD3 = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD4", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources_BD3 = null;
         }
         try
         {
            m_resources_BD4 = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD5", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources_BD4 = null;
         }
         try
         {
            m_resources_BD5 = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD6", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources_BD5 = null;
         }
         try
         {
            m_resources_BD6 = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD7", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources_BD6 = null;
         }
         try
         {
            m_resources_BD7 = new ResourceManager( "RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.IntegratedHelp.BD8", System.Reflection.Assembly.GetExecutingAssembly() );
         }
         catch
         {
            m_resources_BD7 = null;
         }
         // ResourceAccess.GetImageResource returns null when the embedded stream is absent, so an
         // image field ends up null either through that return or through the catch; the remaining
         // images are still loaded.
         try
         {
            m_image_OR = ResourceAccess.GetImageResource( "BD3_to_BD7_LogicalOperationsNodeOR.png" );
         }
         catch
         {
            m_image_OR = null;
         }
         try
         {
            m_SMALL_image_OR = ResourceAccess.GetImageResource( "SMALL_BD3_to_BD7_LogicalOperationsNodeOR.gif" );
         }
         catch
         {
            m_SMALL_image_OR = null;
         }
         try
         {
            m_image_NOR = ResourceAccess.GetImageResource( "BD3_to_BD7_LogicalOperationsNodeNOR.png" );
         }
         catch
         {
            m_image_NOR = null;
         }
         try
         {
            m_SMALL_image_NOR = ResourceAccess.GetImageResource( "SMALL_BD3_to_BD7_LogicalOperationsNodeNOR.gif" );
         }
         catch
         {
            m_SMALL_image_NOR = null;
         }
         try
         {
            m_image_XOR = ResourceAccess.GetImageResource( "BD3_to_BD7_LogicalOperationsNodeXOR.png" );
         }
         catch
         {
            m_image_XOR = null;
         }
         try
         {
            m_SMALL_image_XOR = ResourceAccess.GetImageResource( "SMALL_BD3_to_BD7_LogicalOperationsNodeXOR.gif" );
         }
         catch
         {
            m_SMALL_image_XOR = null;
         }
         try
         {
            m_image_AND = ResourceAccess.GetImageResource( "BD3_to_BD7_LogicalOperationsNodeAND.png" );
         }
         catch
         {
            m_image_AND = null;
         }
         try
         {
            m_SMALL_image_AND = ResourceAccess.GetImageResource( "SMALL_BD3_to_BD7_LogicalOperationsNodeAND.gif" );
         }
         catch
         {
            m_SMALL_image_AND = null;
         }
         try
         {
            m_image_NAND = ResourceAccess.GetImageResource( "BD3_to_BD7_LogicalOperationsNodeNAND.png" );
         }
         catch
         {
            m_image_NAND = null;
         }
         try
         {
            m_SMALL_image_NAND = ResourceAccess.GetImageResource( "SMALL_BD3_to_BD7_LogicalOperationsNodeNAND.gif" );
         }
         catch
         {
            m_SMALL_image_NAND = null;
         }
      }

      /// <summary>
      /// Draws the macro block
      /// </summary>
      /// <param name="bitmap"></param>
      /// <param name="box"></param>
      public void DrawBox( object bitmap, FunctionNode box )
      {
         // The bitmap argument must be a Bitmap. This line sits outside the try, so a failure here
         // reaches the caller.
         System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage( (System.Drawing.Image)( bitmap as Bitmap ) );
         // A box of another type yields null here. The first Operation read then throws inside the
         // try, and nothing is drawn.
         BD3_to_BD7_LogicalOperationsNode node = box as BD3_to_BD7_LogicalOperationsNode;
         try
         {
            // These are separate ifs, not an else-if chain, but Operation has one value per call,
            // so at most one image is drawn. A value matching none of the five checks draws
            // nothing.
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.OR )
            {
               // The destination rectangle covers the whole bitmap, so the image is scaled to fit.
               // For example, a 120 by 80 bitmap receives the image stretched to 120 by 80
               // whatever its own size. A null image makes DrawImage throw, which the catch
               // swallows, leaving the bitmap as it was.
               graphics.DrawImage( m_image_OR, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
            }
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.NOR )
            {
               graphics.DrawImage( m_image_NOR, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
            }
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.XOR )
            {
               graphics.DrawImage( m_image_XOR, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
            }
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.AND )
            {
               graphics.DrawImage( m_image_AND, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
            }
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.NAND )
            {
               graphics.DrawImage( m_image_NAND, new RectangleF( 0, 0, ( bitmap as Bitmap ).Width, ( bitmap as Bitmap ).Height ) );
            }
         }
         catch
         {
         }
         // Runs after the try/catch, so the Graphics is released whether or not drawing succeeded.
         graphics.Dispose();
      }

      /// <summary>
      /// Gets the image that could be used for a Tree node (Tree Control)
      /// </summary>
      /// <param name="box"></param>
      /// <returns></returns>
      public object GetSmallImage( FunctionNode box )
      {
         // There is no try here, unlike DrawBox. A box that is not this node type makes node null,
         // and the Operation read below throws to the caller.
         BD3_to_BD7_LogicalOperationsNode node = box as BD3_to_BD7_LogicalOperationsNode;
         // Returns the small image preloaded for the current operation. This can itself be null if
         // that image failed to load in the constructor.
         if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.OR )
         {
            return m_SMALL_image_OR;
         }
         if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.NOR )
         {
            return m_SMALL_image_NOR;
         }
         if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.XOR )
         {
            return m_SMALL_image_XOR;
         }
         if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.AND )
         {
            return m_SMALL_image_AND;
         }
         if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.NAND )
         {
            return m_SMALL_image_NAND;
         }

         // Reached only when Operation matches none of the five checks.
         return null;
      }

      /// <summary>
      /// Gets the grouping image for a macro library
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public object GetGroupImage( String name )
      {
         // Delegates to the host's EditorAccess; the box and its operation play no part.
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
         // Any exception is swallowed and turns into the empty string at the end. This includes a
         // null node from a box of another type and anything thrown by EditorHelper.
         try
         {
            BD3_to_BD7_LogicalOperationsNode node = box as BD3_to_BD7_LogicalOperationsNode;

            // Each operation selects its own table and resource manager pair. For example, an AND
            // box passes m_terminal_strings_BD6 and m_resources_BD6 along with the terminal name.
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.OR )
            {
               return EditorHelper.GetTerminalDescription( m_terminal_strings_BD3, terminal_name, m_resources_BD3 );
            }
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.NOR )
            {
               return EditorHelper.GetTerminalDescription( m_terminal_strings_BD4, terminal_name, m_resources_BD4 );
            }
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.XOR )
            {
               return EditorHelper.GetTerminalDescription( m_terminal_strings_BD5, terminal_name, m_resources_BD5 );
            }
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.AND )
            {
               return EditorHelper.GetTerminalDescription( m_terminal_strings_BD6, terminal_name, m_resources_BD6 );
            }
            if ( node.Operation == BD3_to_BD7_LogicalOperationsNode.OperationType.NAND )
            {
               return EditorHelper.GetTerminalDescription( m_terminal_strings_BD7, terminal_name, m_resources_BD7 );
            }
         }
         catch { }
         // Returned when Operation matched no branch or when the lookup threw.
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
        /// Created empty in the constructor and passed on every lookup for their operation. Any
        /// entries EditorHelper places in them stay for the editor's lifetime.
        /// </summary>
        private Hashtable m_terminal_strings_BD3;
        private Hashtable m_terminal_strings_BD4;
        private Hashtable m_terminal_strings_BD5;
        private Hashtable m_terminal_strings_BD6;
        private Hashtable m_terminal_strings_BD7;
        /// <summary>
        /// Help resources, one per operation; any may be null if its construction threw.
        /// </summary>
        private ResourceManager m_resources_BD3;
        private ResourceManager m_resources_BD4;
        private ResourceManager m_resources_BD5;
        private ResourceManager m_resources_BD6;
        private ResourceManager m_resources_BD7;
        /// <summary>
        /// Large images drawn by DrawBox and small images returned by GetSmallImage, one pair per
        /// operation. Null means the load threw or the resource was absent.
        /// </summary>
        private Image m_image_OR;
        private Image m_SMALL_image_OR;
        private Image m_image_NOR;
        private Image m_SMALL_image_NOR;
        private Image m_image_XOR;
        private Image m_SMALL_image_XOR;
        private Image m_image_AND;
        private Image m_SMALL_image_AND;
        private Image m_image_NAND;
        private Image m_SMALL_image_NAND;
    }

}
