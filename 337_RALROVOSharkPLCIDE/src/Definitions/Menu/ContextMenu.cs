using RALROVO.ApplicationModel.Definitions.BuildEngineModel;
using RALROVO.ApplicationModel.Definitions.MenuGrouping;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Views.StCodeEditor;
using RALROVO.Core.Extensions;
using System.Linq;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    /// <summary>
    /// Class containing all the context-menu entries for the structured text language.
    /// </summary>
    internal static class ContextMenu
    {
        #region Context Menu Matcher


        /// <summary>
        /// The matcher would that the context menu that we want to match is only available when the view
        /// we want to show is of type <c>CodeEditorView</c>
        /// </summary>
        private static MenuEnumerablePredicate matches_stDocument = PredicateSources.Contexts.Any(Extends<CodeEditorView>.All);
        #endregion
    }
}
