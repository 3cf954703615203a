/*
 * Defines the OpenEditor command for FBD nodes. When a node's call resolves to a code unit, the
 * command opens that unit's document in an editor, or brings an already open editor forward. The
 * existing editor is found in the global lookup by document and "editor" view key. In remote debug
 * mode, the debug scope of the document that owns the node's graph is carried over to the target
 * document first. The chosen view is recorded through OpenEditorCommandContract.SetEditor. The
 * can-execute check always returns true, so a node whose call is unresolved simply does nothing.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
  internal static class FbdEditorCommandImpl
  {
    [ItemDefinition]
    [Definition(typeof(FbdNode))]
    static IDefinitionChunk m_OpenEditorCommandImplementation = ItemCommandDefinition.Create<FbdNode, object>(
      FbdEditorCommands.OpenEditor,
      (x, parameter) =>
      {
        if (x.Call != null && x.Call.IsResolved)
        {
          // if trying open a POU, open it's document
          var target = x.Call.Element.FullNameIdentifier.GetCodeUnitByIdentifierOfCodeUnit();

          if (target != null)
          {
            // Falls back to the node itself when the code unit has no document, so the editor
            // lookup and view creation still have a document key.
            object document = (object)target.GetDocument() ?? x;
            var editor = GlobalContext.LookupManager.GlobalLookup["editor"].ToArray().OfType<global::RALROVO.ApplicationModel.Infrastructure.Editor>().Where(
              (candidate) => candidate.Document == document && candidate.ViewKey == "editor"
              ).FirstOrDefault();

            if (EditingModes.RemoteDebug.IsCurrent())
            {
              // The new scope keeps the source scope's controller and narrows to the variable
              // model this node maps to within the source scope.
              var debugScope = WatchingProperties.DebugScopeProperty.Get(x.Graph.Parent.GetDocument());
              if (debugScope != null)
                WatchingProperties.DebugScopeProperty.Set(document, DebugScope.Create(debugScope.ControllerRef, x.GetVariableModel(debugScope.ScopeRef)));
            }

            if ((editor == null))
            {
              IViewModel view;
              
              // A document that failed to load gets an error view instead of a normal editor view.
              if (document.Get(ItemProperties.LoadExceptionProperty) == null)
              {
                view = ViewsManager.GetView("editor", document);
              }
              else
              {
                view = new Views.DocumentLoadExceptionView(document);
              }           

              OpenEditorCommandContract.SetEditor(x, view);
              Editor.Open(view, document, "Documents", "editor");

              // Posted to the UI context so it runs after Editor.Open returns. Setting IsActive to
              // false and then true forces activation even when the view already counted as
              // active.
              GlobalContext.UIContext.Post((state) =>
              {
                var activableView = view as IActivable;
                if (activableView != null)
                {
                  activableView.IsActive = false;
                  activableView.IsActive = true;
                }
              }, null);
            }
            else
            {
              var view = editor.ViewModel;
              OpenEditorCommandContract.SetEditor(x, view);
              // The same false-then-true toggle brings the already open editor forward.
              IActivable activable = null;
              activable = view as IActivable;
              if (activable != null)
              {
                activable.IsActive = false;
                activable.IsActive = true;
              }
            }
          }
        }
      }, (x, element) =>
      {
        return true;
      });
  }
}
