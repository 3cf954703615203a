using System.Linq;
using System.Windows.Input;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Holds the handlers for the close editor command: the first lambda runs the command and the
    /// second decides whether it is available.
    /// </summary>
    internal static class SolutionCommandImplOther
    {
        [CommandImplementation]
        private static System.Windows.Input.ICommand m_CloseEditorCommandImplementation
            = new RoutedCommandModel<object>(SolutionItemCommands.CloseEditor,
                                     x =>
                                     {
                                         Editor productEditor = null;

                                         if (x != null)
                                         {
                                             // The argument may be an item that carries a document
                                             // or the document itself, so both forms resolve to
                                             // the same document before the lookup.
                                             var document = x.GetDocument() ?? x;

                                             // Only views keyed "editor" are considered, so other
                                             // views of the same document stay open.
                                             productEditor = GlobalContext.LookupManager.GlobalLookup["editor"]
                                                                .OfType<Editor>()
                                                                .Where(editor => (editor.Document == document) && (editor.ViewKey == "editor"))
                                                                .OrderBy(Filter)
                                                                .FirstOrDefault();
                                         }
                                         else productEditor = GlobalContext.LookupManager.GlobalLookup["editor"]
                                                                .OfType<Editor>()
                                                                .Where(editor => editor.ViewKey == "editor")
                                                                .FirstOrDefault(Filter);

                                         // The result is null when no editor matches, and
                                         // disposing the editor is what closes it.
                                         productEditor?.Dispose();
                                     },
                                     x =>
                                     {
                                         // This availability check uses the same lookup and view
                                         // key as the handler above, so the command is offered
                                         // only while a matching editor is open.
                                         if (x == null) return GlobalContext.LookupManager.GlobalLookup["editor"]
                                                                        .OfType<Editor>()
                                                                        .Any(editor => editor.ViewKey == "editor");
                                         else
                                         {
                                             var document = x.GetDocument() ?? x;

                                             return GlobalContext.LookupManager.GlobalLookup["editor"]
                                                        .OfType<Editor>()
                                                        .Any(editor => (editor.ViewKey == "editor") && (editor.Document == document));
                                         }
                                     });

        /// <summary>
        /// An editor whose view model is not IFocusable counts as unfocused.
        /// </summary>
        private static bool Filter(Editor editor)
        {
            return (editor.ViewModel as IFocusable)?.IsFocused ?? false;
        }
    }
}
