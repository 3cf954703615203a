/*
 * Turns a sequence of global search results into view objects for a dialog that reports a result
 * from the moment it is built. The private constructor leaves Create as the only way to get an
 * instance.
 */
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.GlobalSearch;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;

namespace RALROVO.SharkPLC.IDE.View.Dialog
{
	public class RemoveGlobalResultsDialog : DialogLogicBase<GlobalSearchResult>
	{
		private System.Collections.Generic.IEnumerable<GlobalSearchResultView>	m_SearchResults;

		public System.Collections.Generic.IEnumerable<GlobalSearchResultView>	SearchResults
		{
			get { return m_SearchResults; }
			private set { m_SearchResults = value; }
		}		

		
		public static IDialogLogic<GlobalSearchResult> Create(System.Collections.Generic.IEnumerable<GlobalSearchResult> searchResults)
		{
			return
				new RemoveGlobalResultsDialog
				{
					SearchResults = searchResults.Select(searchResult => new GlobalSearchResultView(searchResult)),
					HasResult = true,
				};
		}

		private	RemoveGlobalResultsDialog()
		{
		}
	}
}
