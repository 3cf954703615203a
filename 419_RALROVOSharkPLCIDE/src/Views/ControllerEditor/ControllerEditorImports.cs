/*
 * Holds one composition-filled instance, created when the type initializes. Its constructor
 * composes it from GlobalContext.Container, filling ImportedSubEditors with exports under
 * "ControllerEditor_SubEditorImportKey", whose types ControllerEditor reuses.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
   public sealed class ControllerEditorImports 
   {
      private static readonly ControllerEditorImports m_Current = new ControllerEditorImports();

      public static ControllerEditorImports Current
      { get { return m_Current; } }

      [ImportMany("ControllerEditor_SubEditorImportKey")]
      public IControllerSubEditor[] ImportedSubEditors;

      private ControllerEditorImports()
      {
         GlobalContext.Container.ComposeParts(this);
      }
   }
}
