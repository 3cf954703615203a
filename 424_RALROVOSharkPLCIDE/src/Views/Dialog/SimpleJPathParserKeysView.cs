/*
 * Keeps the editable list of key patterns for a simple JPath template, storing each pattern's text
 * together with the tokens and recursion stack parsed from it. Patterns that fail to parse are
 * dropped, both when the template is loaded and when a pattern is added later. After loading,
 * every change to the list is forwarded to the owning editor. A local command removes the selected
 * keys, and Dispose detaches the forwarding.
 */
using System;
using System.Collections.ObjectModel;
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
	using Collection = System.Collections.ObjectModel.Collection<SimpleJPathKeyView>;

	public class SimpleJPathKeyView: ViewModelBase, ISelectable, IJPathPatternView {
		public string Pattern { get; set; }
		/// <summary>
		/// Filled from the same JPathFactory.TryParse call that accepted Pattern, so it always
		/// matches the text it was parsed from.
		/// </summary>
		public JPathTokenBase[] KeyTokens { get; set; }
		public Core.Nt.Collections.BitStack64 IsRecursiveStack { get; set; }
	}

	public class SimpleJPathParserKeysView: ViewModelBase, IFocusable, ILocallyCommandable, System.IDisposable {
		#region Data members
		private readonly SimpleJPathParserEditorView m_Owner;
		private readonly ObservableCollectionEx<SimpleJPathKeyView> m_Keys;
		#endregion

		#region Interface
		public ObservableCollectionEx<SimpleJPathKeyView> Keys => m_Keys;
		#endregion

		#region Initialization
		public SimpleJPathParserKeysView(Definitions.Processors.SimpleJPathTemplate pattern, SimpleJPathParserEditorView owner) {
			m_Owner = owner;
			m_Keys = new ObservableCollectionEx<SimpleJPathKeyView>();
			// A null Keys array is treated as empty, and a pattern that fails to parse is skipped
			// without any error.
			foreach (string keyPattern in pattern.Keys ?? System.Array.Empty<string>())
				if (JPathFactory.TryParse(keyPattern.AsSpan(), out var keyTokens, out var isRecursiveStack))
					m_Keys.Add(new SimpleJPathKeyView { Pattern = keyPattern, KeyTokens = keyTokens, IsRecursiveStack = isRecursiveStack });
			// Subscribed only after the initial fill, so loading the template does not notify the
			// owner.
			m_Keys.CollectionChanged += OnKeysCollectionChanged;
			// ToArray snapshots the selection before removal, so the collection is not changed
			// while it is being enumerated; the command is enabled only while at least one key is
			// selected.
			CommandList.AddRange(
				new CommandModel(
					ProcessorTemplateEditorCommands.RemoveSimpleKey, 
					_ => Keys.RemoveRange(Keys.Where(k => k.IsSelected).ToArray()),
					_ => Keys.Where(k => k.IsSelected).Any()
				)
			);
		}

		private void OnKeysCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
			=> m_Owner.UpdateAfterPatternsCollectionChange(sender, e);
		#endregion

		#region Methods
		public bool RemoveAt(int index) {
			if (index >= 0 && index < m_Keys.Count) {
				m_Keys.RemoveAt(index);
				return true;
			}
			return false;
		}

		public bool RemovePattern(string pattern) {
			int index = 0;
			// Stops at the first matching pattern, so only one duplicate is removed; with no match
			// the index ends at Count, e.g. keys ["a","b"] and "c" give index 2, and RemoveAt
			// returns false.
			for (; index < m_Keys.Count && m_Keys[index].Pattern != pattern; ++index) ;
			return RemoveAt(index);
		}

		internal void AddPattern(string pattern) {
			// Unparsable patterns are ignored silently; callers get no result telling them whether
			// the key was added.
			if (JPathFactory.TryParse(pattern.AsSpan(), out var keyTokens, out var isRecursiveStack)) {
				m_Keys.Add(new SimpleJPathKeyView { Pattern = pattern, KeyTokens = keyTokens, IsRecursiveStack = isRecursiveStack });
			}
		}
		#endregion

		#region Cleanup
		public void Dispose() {
			m_Keys.CollectionChanged -= OnKeysCollectionChanged;
		}
		#endregion
	}
}
