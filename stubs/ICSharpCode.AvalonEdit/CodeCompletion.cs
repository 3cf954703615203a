// Stand-in for AvalonEdit's code completion (ICSharpCode.AvalonEdit.CodeCompletion), written from the
// SharkPLC ST editor's completion source (337 KeywordsAndWordsCompletion): completion data, the
// completion list (its data, filtering by the typed text, the selected item, insertion) and the
// completion window over a TextArea, which inserts the selected item over [StartOffset, EndOffset).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
	public interface ICompletionData
	{
		ImageSource Image { get; }
		string Text { get; }
		object Content { get; }
		object Description { get; }
		double Priority { get; }
		void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
	}

	public class CompletionListBox : ListBox
	{
	}

	/// <summary>
	/// The list of a completion window. SelectItem(text) filters (IsFiltering) or only selects: an item
	/// matches when its Text starts with, contains (ignoring case) or has as camel-case initials the typed
	/// text; the best match (then the highest priority) is selected.
	/// </summary>
	public class CompletionList : Control
	{
		readonly ObservableCollection<ICompletionData> completionData = new ObservableCollection<ICompletionData>();
		ObservableCollection<ICompletionData> currentList;
		string currentText;

		public CompletionList()
		{
			ListBox = new CompletionListBox();
			ListBox.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, e);
			// new data: the next SelectItem filters it anew
			completionData.CollectionChanged += (s, e) => { currentList = null; currentText = null; };
		}

		public bool IsFiltering { get; set; } = true;
		public CompletionListBox ListBox { get; }
		public IList<ICompletionData> CompletionData => completionData;
		public event SelectionChangedEventHandler SelectionChanged;
		public event EventHandler InsertionRequested;

		public ICompletionData SelectedItem
		{
			get { return ListBox.SelectedItem as ICompletionData; }
			set
			{
				if (ListBox.ItemsSource == null && value != null) ListBox.ItemsSource = completionData;
				ListBox.SelectedItem = value;
			}
		}

		/// <summary>
		/// A key pressed in the text area while the list is open: arrows and page keys move the selection,
		/// Tab and Enter ask for the insertion of the selected item.
		/// </summary>
		public void HandleKey(System.Windows.Input.KeyEventArgs e)
		{
			if (ListBox.ItemsSource == null) ListBox.ItemsSource = completionData;
			int count = ListBox.Items.Count;
			switch (e.Key)
			{
				case System.Windows.Input.Key.Down: e.Handled = true; Select(ListBox.SelectedIndex + 1, count); break;
				case System.Windows.Input.Key.Up: e.Handled = true; Select(ListBox.SelectedIndex - 1, count); break;
				case System.Windows.Input.Key.PageDown: e.Handled = true; Select(ListBox.SelectedIndex + 8, count); break;
				case System.Windows.Input.Key.PageUp: e.Handled = true; Select(ListBox.SelectedIndex - 8, count); break;
				case System.Windows.Input.Key.Home: e.Handled = true; Select(0, count); break;
				case System.Windows.Input.Key.End: e.Handled = true; Select(count - 1, count); break;
				case System.Windows.Input.Key.Tab:
				case System.Windows.Input.Key.Enter:
					e.Handled = true;
					RequestInsertion(e);
					break;
			}
		}

		void Select(int index, int count)
		{
			if (count == 0) return;
			ListBox.SelectedIndex = Math.Max(0, Math.Min(index, count - 1));
		}

		/// <summary>Asks the window to insert the selected item.</summary>
		public void RequestInsertion(EventArgs e) => InsertionRequested?.Invoke(this, e);

		public void SelectItem(string text)
		{
			if (text == currentText && currentList != null) return;
			if (IsFiltering) SelectItemFiltering(text);
			else SelectItemWithStart(text);
			currentText = text;
		}

		void SelectItemFiltering(string query)
		{
			IEnumerable<ICompletionData> source = currentList != null && !string.IsNullOrEmpty(currentText) && !string.IsNullOrEmpty(query) && query.StartsWith(currentText, StringComparison.Ordinal)
				? (IEnumerable<ICompletionData>)currentList
				: completionData;
			var matching = source
				.Select(item => new { Item = item, Quality = GetMatchQuality(item.Text, query) })
				.Where(x => x.Quality > 0)
				.ToList();
			ICompletionData suggested = null;
			int bestQuality = -1;
			double bestPriority = 0;
			foreach (var m in matching)
			{
				double priority = m.Item.Priority;
				if (m.Quality > bestQuality || (m.Quality == bestQuality && priority > bestPriority))
				{
					suggested = m.Item;
					bestQuality = m.Quality;
					bestPriority = priority;
				}
			}
			currentList = new ObservableCollection<ICompletionData>(matching.Select(m => m.Item));
			ListBox.ItemsSource = currentList;
			ListBox.SelectedItem = suggested;
		}

		void SelectItemWithStart(string query)
		{
			if (string.IsNullOrEmpty(query)) return;
			if (ListBox.ItemsSource == null) ListBox.ItemsSource = completionData;
			ICompletionData best = null;
			int bestQuality = -1;
			double bestPriority = 0;
			foreach (var item in completionData)
			{
				int quality = GetMatchQuality(item.Text, query);
				if (quality < 0) continue;
				if (quality > bestQuality || (quality == bestQuality && item.Priority > bestPriority))
				{
					best = item;
					bestQuality = quality;
					bestPriority = item.Priority;
				}
			}
			ListBox.SelectedItem = best;
		}

		/// <summary>How well <paramref name="itemText"/> matches <paramref name="query"/>: 0 no match, higher is better; an empty query matches all.</summary>
		protected virtual int GetMatchQuality(string itemText, string query)
		{
			if (itemText == null) throw new ArgumentNullException(nameof(itemText), "ICompletionData.Text returned null");
			if (string.IsNullOrEmpty(query)) return 1;
			if (query == itemText) return 8;
			if (string.Equals(itemText, query, StringComparison.InvariantCultureIgnoreCase)) return 7;
			if (itemText.StartsWith(query, StringComparison.InvariantCulture)) return 6;
			if (itemText.StartsWith(query, StringComparison.InvariantCultureIgnoreCase)) return 5;
			if (query.Length <= 2 && CamelCaseMatch(itemText, query)) return 4;
			if (itemText.IndexOf(query, StringComparison.InvariantCulture) >= 0) return 3;
			if (itemText.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0) return 2;
			return CamelCaseMatch(itemText, query) ? 1 : 0;
		}

		static bool CamelCaseMatch(string text, string query)
		{
			var initials = new string(text.Where((c, i) => i == 0 || char.IsUpper(c) || (i > 0 && text[i - 1] == '_')).ToArray());
			return initials.StartsWith(query, StringComparison.InvariantCultureIgnoreCase);
		}
	}

	/// <summary>A popup window over a TextArea; it knows the span of text the completion replaces.</summary>
	public class CompletionWindowBase : Window
	{
		public CompletionWindowBase(TextArea textArea)
		{
			TextArea = textArea ?? throw new ArgumentNullException(nameof(textArea));
			StartOffset = EndOffset = textArea.Caret.Offset;
			WindowStyle = WindowStyle.None;
			ShowActivated = false;
			ShowInTaskbar = false;
		}
		public TextArea TextArea { get; }

		bool closed;
		/// <summary>While open the window takes the text area's keys (Escape closes it) and follows its caret.</summary>
		protected void AttachToTextArea()
		{
			TextArea.PreviewKeyDown += TextArea_PreviewKeyDown;
			TextArea.Caret.PositionChanged += TextArea_CaretPositionChanged;
			if (TextArea.Document != null) TextArea.Document.Changing += TextArea_DocumentChanging;
		}
		void DetachFromTextArea()
		{
			TextArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
			TextArea.Caret.PositionChanged -= TextArea_CaretPositionChanged;
			if (TextArea.Document != null) TextArea.Document.Changing -= TextArea_DocumentChanging;
		}
		void TextArea_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Escape) { e.Handled = true; Close(); return; }
			OnTextAreaKeyDown(e);
		}
		protected virtual void OnTextAreaKeyDown(System.Windows.Input.KeyEventArgs e) { }
		void TextArea_CaretPositionChanged(object sender, EventArgs e) => OnCaretPositionChanged();
		protected virtual void OnCaretPositionChanged() { }
		// the span follows the edits: text typed at its end extends it; a removal just before it closes the window
		void TextArea_DocumentChanging(object sender, DocumentChangeEventArgs e)
		{
			if (e.Offset + e.RemovalLength == StartOffset && e.RemovalLength > 0) CloseSafely();
			if (e.Offset == StartOffset && e.RemovalLength == 0 && ExpectInsertionBeforeStart)
			{
				StartOffset = e.GetNewOffset(StartOffset, AnchorMovementType.AfterInsertion);
				ExpectInsertionBeforeStart = false;
			}
			else StartOffset = e.GetNewOffset(StartOffset, AnchorMovementType.BeforeInsertion);
			EndOffset = e.GetNewOffset(EndOffset, AnchorMovementType.AfterInsertion);
		}
		protected void CloseSafely() { if (!closed) Close(); }
		protected override void OnClosed(EventArgs e)
		{
			closed = true;
			DetachFromTextArea();
			base.OnClosed(e);
		}

		public int StartOffset { get; set; }
		public int EndOffset { get; set; }
		public bool ExpectInsertionBeforeStart { get; set; }
		public bool CloseAutomatically { get; set; } = true;
	}

	/// <summary>
	/// The completion window: the list's requested insertion completes the selected item over the
	/// typed text and closes the window.
	/// </summary>
	public class CompletionWindow : CompletionWindowBase
	{
		public CompletionWindow(TextArea textArea) : base(textArea)
		{
			CompletionList = new CompletionList();
			CloseAutomatically = true;
			SizeToContent = SizeToContent.Height;
			MaxHeight = 300;
			Width = 175;
			Content = CompletionList;
			CompletionList.InsertionRequested += CompletionList_InsertionRequested;
			AttachToTextArea();
		}

		protected override void OnTextAreaKeyDown(System.Windows.Input.KeyEventArgs e) => CompletionList.HandleKey(e);

		/// <summary>
		/// The caret leaving [StartOffset, EndOffset] closes the window (at StartOffset too, with
		/// CloseWhenCaretAtBeginning); inside, the typed text filters the list.
		/// </summary>
		protected override void OnCaretPositionChanged()
		{
			int offset = TextArea.Caret.Offset;
			if (offset == StartOffset)
			{
				if (CloseAutomatically && CloseWhenCaretAtBeginning) CloseSafely();
				else CompletionList.SelectItem(string.Empty);
				return;
			}
			if (offset < StartOffset || offset > EndOffset)
			{
				if (CloseAutomatically) CloseSafely();
				return;
			}
			var document = TextArea.Document;
			if (document != null) CompletionList.SelectItem(document.GetText(StartOffset, offset - StartOffset));
		}

		public CompletionList CompletionList { get; }
		public bool CloseWhenCaretAtBeginning { get; set; }

		void CompletionList_InsertionRequested(object sender, EventArgs e)
		{
			CloseSafely();
			var item = CompletionList.SelectedItem;
			if (item != null)
				item.Complete(TextArea, new AnchorSegment(TextArea.Document, StartOffset, Math.Max(EndOffset, TextArea.Caret.Offset) - StartOffset), e);
		}
	}

	/// <summary>A fixed span of a document.</summary>
	sealed class AnchorSegment : ISegment
	{
		public AnchorSegment(TextDocument document, int offset, int length) { Offset = offset; Length = Math.Max(0, Math.Min(length, document.TextLength - offset)); }
		public int Offset { get; }
		public int Length { get; }
		public int EndOffset => Offset + Length;
	}
}
