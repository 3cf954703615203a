/*
 * Keeps the editable list of string patterns for a simple JPath template, with a flag on each
 * entry saying whether the pattern is used. Parsing only validates a pattern here: the tokens are
 * thrown away and just the text is kept, and patterns that fail to parse are dropped on load and
 * on add. After loading, every change to the list is forwarded to the owning editor, which can
 * also refresh the used flags from a set of unused patterns. A local command removes the selected
 * entries, and Dispose detaches the forwarding.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

using CommandModel = RALROVO.ApplicationModel.Infrastructure.RoutedCommandModel<object>;

namespace RALROVO.SharkPLC.IDE.Views.Dialog {
	using Collection = System.Collections.ObjectModel.Collection<SimpleJPathStringView>;

	public class SimpleJPathStringView: ViewModelBase, ISelectable, IJPathPatternView {
		private bool m_IsUsed;

		public string Pattern { get; set; }
		/// <summary>
		/// Starts false for every entry and changes only when UpdateUsedPatterns runs.
		/// </summary>
		public bool Used { get => m_IsUsed; set => ChangeProperty(ref m_IsUsed, value); }
	}

	public class SimpleJPathParserStringsView: ViewModelBase, IFocusable, ILocallyCommandable, System.IDisposable {
		#region Data members
		private readonly SimpleJPathParserEditorView m_Owner;
		private readonly ObservableCollectionEx<SimpleJPathStringView> m_Strings;
		#endregion

		#region Interface
		public ObservableCollectionEx<SimpleJPathStringView> Strings => m_Strings;
		#endregion

		#region Initialization
		public SimpleJPathParserStringsView(Definitions.Processors.SimpleJPathTemplate pattern, SimpleJPathParserEditorView owner) {
			m_Owner = owner;
			m_Strings = new ObservableCollectionEx<SimpleJPathStringView>();
			// A null Strings array is treated as empty; the parsed tokens and recursion stack are
			// not stored, so parsing only filters out invalid patterns.
			foreach (string stringPattern in pattern.Strings ?? System.Array.Empty<string>())
				if (JPathFactory.TryParse(stringPattern.AsSpan(), out var stringTokens, out var isRecursiveStack))
					m_Strings.Add(new SimpleJPathStringView { Pattern = stringPattern });
			// Subscribed after the initial fill, so loading the template does not notify the
			// owner.
			m_Strings.CollectionChanged += OnStringsCollectionChanged;
			// The selection is copied with ToArray before removal so the list is not changed
			// during enumeration; the command is enabled only while some entry is selected.
			CommandList.AddRange(
				new CommandModel(
					ProcessorTemplateEditorCommands.RemoveStringPattern, 
					_ => Strings.RemoveRange(Strings.Where(k => k.IsSelected).ToArray()),
					_ => Strings.Where(k => k.IsSelected).Any()
				)
			);
		}

		private void OnStringsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			=> m_Owner.UpdateAfterPatternsCollectionChange(sender, e);
		#endregion

		#region Methods
		public bool RemoveAt(int index) {
			if (index >= 0 && index < m_Strings.Count) {
				m_Strings.RemoveAt(index);
				return true;
			}
			return false;
		}

		public bool RemovePattern(string pattern) {
			int index = 0;
			// Only the first equal pattern is removed; with no match the index equals Count and
			// RemoveAt returns false.
			for (; index < m_Strings.Count && m_Strings[index].Pattern != pattern; ++index) ;
			return RemoveAt(index);
		}

		internal void AddPattern(string pattern) {
			// The parse result is discarded; only whether the pattern parses decides if it is
			// added.
			if (JPathFactory.TryParse(pattern.AsSpan(), out var _, out var _)) {
				m_Strings.Add(new SimpleJPathStringView { Pattern = pattern });
			}
		}

		/// <summary>
		/// The set lists unused patterns, so the flag is inverted: for entries "$.a" and "$.b" with
		/// the set {"$.b"}, "$.a" becomes used and "$.b" unused. Entries in the set that match no
		/// pattern have no effect.
		/// </summary>
		internal void UpdateUsedPatterns(System.Collections.Generic.HashSet<string> unusedPatterns) {
			foreach (var p in m_Strings) {
				p.Used = !unusedPatterns.Contains(p.Pattern);
			}
		}
		#endregion

		#region Cleanup
		public void Dispose() {
			m_Strings.CollectionChanged -= OnStringsCollectionChanged;
		}
		#endregion
	}
}
