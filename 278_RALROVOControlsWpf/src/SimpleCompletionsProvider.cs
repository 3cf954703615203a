using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
	/// <summary>
	/// A completion provider wrapper for an IEnumberable list of strings.
	/// </summary>
	public class SimpleCompletionsProvider : ICompletionsProvider
	{
		private bool m_HasCompletions;
		/// <summary>
		/// m_FilteredCompletions stays null until UpdateForText gets past its early return, so
		/// GetCompletions returns null until then.
		/// </summary>
		private IEnumerable<string> m_Completions, m_FilteredCompletions;
		private static string[] m_EmptyCompletions = new string[] { };

		/// <summary>
		/// Starts at -1, goes up by one on each update that finds matches and returns to -1 when an
		/// update finds none.
		/// </summary>
		private int m_ComId = -1;

		private int m_AdviceIndex = -1;

		/// <summary>
		/// Constructs a new completions provider with no completions available.
		/// </summary>
		public SimpleCompletionsProvider()
		{
			Completions = null;
		}

		/// <summary>
		/// Constructs a new completions provider with given data.
		/// </summary>
		/// <param name="completions">List of possible text completions, sorted alphabetically.</param>
		public SimpleCompletionsProvider(IEnumerable<string> completions)
		{ 
			Completions = completions;
		}

		/// <summary>
		/// Gets or sets the underlying list of text completions.
		/// </summary>
		public IEnumerable<string> Completions
		{
			get
			{
				return m_Completions;
			}
			set { 
				if (value != null)
				{
					m_Completions = value;
				}
				else
				{
					// A null list becomes a shared empty array, so filtering never has to check
					// for null.
					m_Completions = m_EmptyCompletions;
				}
			}
		}


		/// <summary>
		/// Gets a filtered list of text completions, based on the current text in the edit field.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> GetCompletions()
		{
			return m_FilteredCompletions;
		}

		/// <summary>
		/// Updates the completions based on the current text in the edit field and 
		/// and the position of the typing cursor.
		/// </summary>
		/// <param name="inputText">Current text in the edit field.</param>
		/// <param name="cursorPosition">Current typing cursor position.</param>
		/// <param name="args">Optional arguments extending the text changed event</param>
		public void UpdateForText(string inputText, int cursorPosition, TextChangedEventArgs args = null)
		{
			m_HasCompletions = false;
			m_AdviceIndex = -1;
			// Empty text or a cursor at the start leaves the previous filtered list and id as they
			// were; only HasCompletions and AdvisedCompletion are reset.
			if (inputText.Length < 1 || cursorPosition == 0) return;

			// The filter is lazy and case-sensitive: every Count() or enumeration runs the
			// StartsWith test over the whole list again.
			m_FilteredCompletions = m_Completions.Where(x => x.StartsWith(inputText));
			if (m_FilteredCompletions.Count() > 0){
				// A new id for each successful update, e.g. typing "a" then "ab" with matches both
				// times gives 0 then 1.
				m_ComId++;
				m_AdviceIndex = 0;
				m_HasCompletions = true;
			}
			else m_ComId = -1;
		}

		/// <summary>
		/// Gets whether completions are currently available.
		/// Only call GetCompletions if this is true.
		/// </summary>
		public bool HasCompletions { 
			get
			{
				return m_HasCompletions;
			}
		}


		public void UpdateForSelection(string inputText, int cursorPosition)
		{
		}

		public string UpdateTextWithCompletion(string inputText, int cursorPosition,  string completion)
		{
			return completion;
		}

		public int AdvisedCompletion
		{
			get
			{
				return m_AdviceIndex;
			}
		}

		public int CompletionListId
		{
			get
			{
				return m_ComId;
			}
		}
	}
}
