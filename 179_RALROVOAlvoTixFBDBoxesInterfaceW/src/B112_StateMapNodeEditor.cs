using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using System.Windows.Forms;
using System.Resources;
using RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms
{
   /// <summary>
   /// This class provides the custom UI editor to be used for the associated model, B112_StateMapNode. This class must
   /// be registered as an active implementation class for the B112_StateMapNode type to get invoked by the FBD engine.
   /// </summary>
   public class B112_StateMapNodeEditor : IFBDEditor
   {
      /// <summary>
      /// Constructs a B112_StateMapNodeEditor
      /// </summary>
      /// <param name="editorAccess"></param>
      public B112_StateMapNodeEditor( EditorAccess editorAccess )
      {
         // This editor draws nothing and provides no help text. It keeps only what it needs for
         // group images.
         m_EditorAccess = editorAccess;
      }

      /// <summary>
      /// Draws the macro block
      /// </summary>
      /// <param name="bitmap"></param>
      /// <param name="box"></param>
      public void DrawBox( object bitmap, FunctionNode box )
      {
      }

      /// <summary>
      /// Gets the image that could be used for a Tree node (Tree Control)
      /// </summary>
      /// <param name="box"></param>
      /// <returns></returns>
      public object GetSmallImage( FunctionNode box )
      {
         // Null means no tree icon for this block.
         return null;
      }

      /// <summary>
      /// Gets the grouping image for a macro library
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public object GetGroupImage( String name )
      {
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
         // No terminal help is provided for this block, so the result is always empty.
         return "";
      }

      /// <summary>
      /// Invokes the custom dialog
      /// </summary>
      /// <param name="box"></param>
      /// <returns></returns>
      public IDisposable CustomDialog( FunctionNode box, CustomEditorExtendedParams extended_params )
      {
        // A box that is not a B112_StateMapNode reaches the dialog as null. The caller owns the
        // returned dialog and must dispose it.
        B112_StateDefinitionDialog dialog = new B112_StateDefinitionDialog( box as B112_StateMapNode, extended_params );
        return dialog;
      }

        private EditorAccess m_EditorAccess;
   }

}
