/*
 * A collection view model for global search results, backed by its own observable collection
 * assigned as ModelCollection. It starts in the loading state. SetResults clears that flag and
 * replaces the collection's contents with the given results.
 */
using System.Collections.Generic;
using Microsoft.Practices.Composite;
using RALROVO.Core.Collections;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Views.GlobalSearch;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public sealed class SimpleSearchResultsView : ModelCollectionViewModel<GlobalSearchResult, GlobalSearchResultView>
    {
        public const string ViewKey = "SimpleSearchResultsView";
        /// <summary>
        /// Kept so results can be swapped in place without reassigning ModelCollection.
        /// </summary>
        private readonly ObservableCollectionImpl<GlobalSearchResult> m_Results;
        private bool m_IsLoading;

        public bool IsLoading
        {
            get => m_IsLoading;
            set => ChangeProperty(ref m_IsLoading, value);
        }

        public SimpleSearchResultsView()
            : base(ViewKey)
        {
            m_Results = new ObservableCollectionImpl<GlobalSearchResult>();
            // Set on the field directly; no change notification is needed while the object is
            // still being built.
            m_IsLoading = true;

            ModelCollection = m_Results;
        }
        
        public void SetResults(IEnumerable<GlobalSearchResult> results)
        {
            // Loading is cleared first, so the view leaves its loading state even if the result
            // list is empty.
            IsLoading = false;
            
            // Clearing first means repeated calls replace earlier results instead of appending to
            // them.
            m_Results.Clear();
            m_Results.AddRange(results);
        }
    }
}
