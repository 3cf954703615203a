/*
 * A search hit that takes its offsets from TextSegment and keeps its regex Match, so ReplaceWith
 * can expand group references such as $1 in the replacement text.
 */
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Search;

namespace RALROVO.SharkPLC.IDE.Controls.AddIn
{
	class SearchResult : TextSegment, ISearchResult
	{
		public string ReplaceWith(string replacement)
		{
			return Data.Result(replacement);
		}
		
		public Match Data { get; set; }
	}	
}
