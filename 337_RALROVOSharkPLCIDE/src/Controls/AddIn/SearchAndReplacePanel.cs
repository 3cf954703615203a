using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Controls.AddIn
{
	/// <summary>
	/// The editor's search and replace panel (it never came; written from its callers, the input handler
	/// and ReplaceCommands): a pattern and a replacement over the text area's document, searched with the add-in's
	/// RegexSearchStrategy (plain text escaped unless "Regex" is set), shown in a popup at the text area.
	/// </summary>
	public class SearchAndReplacePanel : Control
	{
		readonly TextArea m_TextArea;
		readonly Popup m_Popup;
		readonly TextBox m_Search = new TextBox { MinWidth = 160 };
		readonly TextBox m_Replace = new TextBox { MinWidth = 160 };
		readonly CheckBox m_MatchCase = new CheckBox { Content = GT._("Match case") };
		readonly CheckBox m_WholeWords = new CheckBox { Content = GT._("Whole words") };
		readonly CheckBox m_UseRegex = new CheckBox { Content = GT._("Regex") };

		public SearchAndReplacePanel(TextArea textArea)
		{
			m_TextArea = textArea ?? throw new ArgumentNullException(nameof(textArea));
			var panel = new StackPanel { Margin = new Thickness(4) };
			panel.Children.Add(m_Search);
			panel.Children.Add(m_Replace);
			foreach (var option in new[] { m_MatchCase, m_WholeWords, m_UseRegex })
				panel.Children.Add(option);
			var buttons = new StackPanel { Orientation = Orientation.Horizontal };
			buttons.Children.Add(Button(GT._("Find next"), () => FindNext()));
			buttons.Children.Add(Button(GT._("Replace"), () => ReplaceNext()));
			buttons.Children.Add(Button(GT._("Replace all"), () => ReplaceAll()));
			buttons.Children.Add(Button(GT._("Close"), Close));
			panel.Children.Add(buttons);
			m_Popup = new Popup { Child = new Border { Child = panel, Background = SystemColors.ControlBrush }, PlacementTarget = textArea, Placement = PlacementMode.Relative, StaysOpen = true };
			m_Search.KeyDown += (s, e) => { if (e.Key == Key.Enter) FindNext(); else if (e.Key == Key.Escape) Close(); };
		}

		static Button Button(string text, Action click)
		{
			var button = new Button { Content = text, Margin = new Thickness(2, 4, 0, 0) };
			button.Click += (s, e) => click();
			return button;
		}

		public string SearchPattern { get => m_Search.Text; set => m_Search.Text = value; }
		public string ReplacePattern { get => m_Replace.Text; set => m_Replace.Text = value; }
		public bool MatchCase { get => m_MatchCase.IsChecked == true; set => m_MatchCase.IsChecked = value; }
		public bool WholeWords { get => m_WholeWords.IsChecked == true; set => m_WholeWords.IsChecked = value; }
		public bool UseRegex { get => m_UseRegex.IsChecked == true; set => m_UseRegex.IsChecked = value; }
		public bool IsOpen => m_Popup.IsOpen;

		/// <summary>Opens the panel, the selected text (one line) as the pattern.</summary>
		public void Open()
		{
			if (!m_TextArea.Selection.IsEmpty && !m_TextArea.Selection.IsMultiline)
				SearchPattern = m_TextArea.Selection.GetText();
			m_Popup.IsOpen = true;
			m_Search.Focus();
		}

		public void Close()
		{
			m_Popup.IsOpen = false;
			m_TextArea.Focus();
		}

		RegexSearchStrategy CreateStrategy()
		{
			var options = MatchCase ? RegexOptions.Multiline : RegexOptions.Multiline | RegexOptions.IgnoreCase;
			return new RegexSearchStrategy(new Regex(UseRegex ? SearchPattern : Regex.Escape(SearchPattern ?? ""), options), WholeWords);
		}

		/// <summary>Selects the next match after the caret (from the start when none follows); false if none.</summary>
		public bool FindNext()
		{
			var document = m_TextArea.Document;
			if (document == null || string.IsNullOrEmpty(SearchPattern))
				return false;
			var strategy = CreateStrategy();
			int caret = m_TextArea.Caret.Offset;
			var result = strategy.FindNext(document, caret, document.TextLength - caret) ?? strategy.FindNext(document, 0, document.TextLength);
			if (result == null)
				return false;
			m_TextArea.Selection = Selection.Create(m_TextArea, result.Offset, result.EndOffset);
			m_TextArea.Caret.Offset = result.EndOffset;
			return true;
		}

		/// <summary>Replaces the selected match, then selects the next one.</summary>
		public bool ReplaceNext()
		{
			var document = m_TextArea.Document;
			if (document == null || string.IsNullOrEmpty(SearchPattern))
				return false;
			var selection = m_TextArea.Selection;
			if (!selection.IsEmpty)
			{
				var segment = selection.SurroundingSegment;
				var match = CreateStrategy().FindNext(document, segment.Offset, segment.Length);
				if (match != null && match.Offset == segment.Offset && match.Length == segment.Length)
				{
					var text = UseRegex ? match.ReplaceWith(ReplacePattern ?? "") : ReplacePattern ?? "";
					document.Replace(segment.Offset, segment.Length, text);
					m_TextArea.Caret.Offset = segment.Offset + text.Length;
				}
			}
			return FindNext();
		}

		/// <summary>Replaces every match, as one undo step; gives how many.</summary>
		public int ReplaceAll()
		{
			var document = m_TextArea.Document;
			if (document == null || string.IsNullOrEmpty(SearchPattern))
				return 0;
			var matches = CreateStrategy().FindAll(document, 0, document.TextLength).ToArray();
			document.BeginUpdate();
			try
			{
				// from the end, so the offsets before each replaced match stay valid
				foreach (var match in Enumerable.Reverse(matches))
					document.Replace(match.Offset, match.Length, UseRegex ? match.ReplaceWith(ReplacePattern ?? "") : ReplacePattern ?? "");
			}
			finally
			{
				document.EndUpdate();
			}
			return matches.Length;
		}
	}

	/// <summary>
	/// The editor's search and replace keys (Ctrl+F find, Alt+R replace, Alt+A replace all, F3 find next),
	/// nested in the text area's default input handler; they open and drive one <see cref="SearchAndReplacePanel"/>.
	/// </summary>
	public class SearchAndReplaceInputHandler : TextAreaInputHandler
	{
		public SearchAndReplaceInputHandler(TextArea textArea) : base(textArea)
		{
			Panel = new SearchAndReplacePanel(textArea);
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, (s, e) => Panel.Open()));
			CommandBindings.Add(new CommandBinding(ReplaceCommands.Replace, (s, e) => Panel.Open()));
			CommandBindings.Add(new CommandBinding(ReplaceCommands.ReplaceAll, (s, e) => Panel.ReplaceAll()));
			CommandBindings.Add(new CommandBinding(NavigationCommands.Search, (s, e) => Panel.FindNext()));
			InputBindings.Add(new KeyBinding(NavigationCommands.Search, Key.F3, ModifierKeys.None));
			InputBindings.Add(new KeyBinding(ReplaceCommands.Replace, Key.R, ModifierKeys.Alt));
			InputBindings.Add(new KeyBinding(ReplaceCommands.ReplaceAll, Key.A, ModifierKeys.Alt));
		}

		public SearchAndReplacePanel Panel { get; }
	}
}
