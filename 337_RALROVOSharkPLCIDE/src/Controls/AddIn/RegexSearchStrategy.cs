/*
 * Runs a Regex over the whole document text and reports only the matches that lie entirely inside
 * a requested range. When whole-word matching is on, it keeps only matches that start and end on
 * word borders. FindNext returns the first such match, or null when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Search;
using System.Text.RegularExpressions;

namespace RALROVO.SharkPLC.IDE.Controls.AddIn
{
	class RegexSearchStrategy : ISearchStrategy
	{
		readonly Regex searchPattern;
		readonly bool matchWholeWords;
		
		public RegexSearchStrategy(Regex searchPattern, bool matchWholeWords)
		{
			if (searchPattern == null)
				throw new ArgumentNullException("searchPattern");
			this.searchPattern = searchPattern;
			this.matchWholeWords = matchWholeWords;
		}
		
		/// <inheritdoc/>
		public IEnumerable<ISearchResult> FindAll(ITextSource document, int offset, int length)
		{
			int endOffset = offset + length;
			foreach (Match result in searchPattern.Matches(document.Text)) {
				int start = result.Index;
				int end = start + result.Length;
				// A match must fit wholly in [offset, offset + length]: with offset 10 and length
				// 5, a match at 12 of length 3 is kept, while one at 14 of length 3 is dropped.
				if (offset <= start && endOffset >= end) {
					// && binds tighter than ||, so the border checks run only when matchWholeWords
					// is set.
					if (!matchWholeWords || IsWordBorder(document, start) && IsWordBorder(document, end)) {
						yield return new SearchResult { StartOffset = result.Index, Length = result.Length, Data = result };
					}
				}
			}
		}
		
		static bool IsWordBorder(ITextSource document, int offset)
		{
			// A position is a word border when the next word-border caret stop after offset - 1 is
			// that position itself.
			return TextUtilities.GetNextCaretPosition(document, offset - 1, LogicalDirection.Forward, CaretPositioningMode.WordBorder) == offset;
		}
		
		/// <inheritdoc/>
		public ISearchResult FindNext(ITextSource document, int offset, int length)
		{
			return FindAll(document, offset, length).FirstOrDefault();
		}
		
		public bool Equals(ISearchStrategy other)
		{
			RegexSearchStrategy rsa = other as RegexSearchStrategy;
			// Strategies count as equal when pattern text, regex options and match direction all
			// agree.
			return rsa != null && rsa.searchPattern.ToString() == searchPattern.ToString() && rsa.searchPattern.Options == searchPattern.Options && rsa.searchPattern.RightToLeft == searchPattern.RightToLeft;
		}
	}	
}
