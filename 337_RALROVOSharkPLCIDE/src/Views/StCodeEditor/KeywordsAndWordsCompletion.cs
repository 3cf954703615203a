/*
 * Provides code completion for the Structured Text editor on top of AvalonEdit. A key press may
 * first recompile the document under the project's compilation-results lock. It then works out
 * which library scopes are visible at the caret, following member-access chains back through the
 * text, and fills a completion window with members of those scopes plus a fixed keyword list.
 * m_CompletionWindow is the window currently open and is nulled when it closes, while
 * m_LastCompletionWindow keeps the last filled list so it can be reused while the scope stays the
 * same. Completion items for library elements are cached per element reference and runtime type,
 * and stale entries are pruned at most every two seconds.
 */
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GT = RALROVO.Core.Gettext.GT;
using SH = RALROVO.Core.Gettext.SH;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
	/// <summary>
	/// Holds the completion state for one editor: the open window, the last filled list, the last
	/// scope used to fill it, and the recompilation flag.
	/// </summary>
	public class KeywordsAndWordsCompletion
	{
		/// <summary>
		/// Keyed by keyword text. SearchForScopes reads IsBlockFinishMark from it, and the keyword
		/// values are offered whenever the default namespace is in scope.
		/// </summary>
		private Dictionary<string, CompletionData> m_KeywordsCompletionDictionary;

		// completion
		private CompletionWindow m_CompletionWindow;
		/// <summary>
		/// Points to the most recently created window and outlives its closing, so its
		/// CompletionData still holds the list last built by FillCompletionDataList.
		/// </summary>
		private CompletionWindow m_LastCompletionWindow;
		/// <summary>
		/// Compared with the newly found scopes on each key press. The list is rebuilt only when
		/// they differ.
		/// </summary>
		private ScopesResult m_LastScope;
		/// <summary>
		/// Set by SetNeedsRecompilation or by any punctuation key. Cleared only after
		/// RecompileIfNeeded has held the results lock.
		/// </summary>
		private bool m_NeedsRecompilation = false;
		/// <summary>
		/// Starts at DateTime's default value, so the first GetCompletionData call also runs a
		/// cache cleanup.
		/// </summary>
		private DateTime m_LastCompletionCacheCleanup;

		// cache
		private BitmapSource m_FunctionImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/function_16_enabled.png");
		private BitmapSource m_GlobalImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/global_16_enabled.png");
		private BitmapSource m_InImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/in_16_enabled.png");
		private BitmapSource m_InOutImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/inOut_16_enabled.png");
		private BitmapSource m_InTextImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/inText_16_enabled.png");
		private BitmapSource m_KeywordImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/keyword_16_enabled.png");
		private BitmapSource m_LocalImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/local_16_enabled.png");
		private BitmapSource m_MethodImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/method_16_enabled.png");
		private BitmapSource m_NamespaceImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/namespace_16_enabled.png");
		private BitmapSource m_OutImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/out_16_enabled.png");
		private BitmapSource m_ProgramImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/program_16_enabled.png");
		private BitmapSource m_TypeImage = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/type_16_enabled.png");
		/// <summary>
		/// The keys are Tuple&lt;LibraryElementReference, Type&gt; values built in
		/// GetCompletionData. Entries are dropped there once the reference no longer resolves to an
		/// element of the same type.
		/// </summary>
		private Dictionary<object, ICompletionData> m_CompletionValuesCache = new Dictionary<object, ICompletionData>();

		public KeywordsAndWordsCompletion()
		{
			CreateBaseCompletionData();
		}

		/// <summary>
		/// Any exception from the completion logic is caught and discarded, so a failed attempt
		/// only means no popup for this keystroke.
		/// </summary>
		public void HandleKeyPress(TextEditor textEditor, CodeEditorView viewmodel, char key)
		{
			try
			{
				HandleKeyPressThrowOnRace(textEditor, viewmodel, key);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// The actual recompile waits until the next letter, digit or '.' key reaches
		/// RecompileIfNeeded.
		/// </summary>
		public void SetNeedsRecompilation()
		{
			m_NeedsRecompilation = true;
		}

		/// <summary>
		/// Explicit completion request. The last character of the word at the caret is replayed as
		/// a key press to build and filter the list. If exactly one candidate is left, it replaces
		/// the word: for the word "TON" with the caret at 50, the replaced segment starts at 47
		/// with length 3.
		/// </summary>
		public void CompleteCurrentWord(TextEditor textEditor, CodeEditorView viewmodel)
		{
			var word = viewmodel.WrappedItem.GetWordAtOffset(textEditor.CaretOffset);
			if (string.IsNullOrWhiteSpace(word))
			{
				// '\0' stands in when the caret is at offset 0, so offset -1 is never read. After
				// an empty word, only a preceding '.' opens member completion.
				char charBefore = textEditor.CaretOffset > 0 ? textEditor.Document.GetCharAt(textEditor.CaretOffset - 1) : '\0';
				if (charBefore == '.')
				{
					HandleKeyPress(textEditor, viewmodel, charBefore);
				}
				return;
			}
			HandleKeyPress(textEditor, viewmodel, word[word.Length - 1]);

			if (m_CompletionWindow != null &&
				m_CompletionWindow.CompletionList.ListBox != null &&
				m_CompletionWindow.CompletionList.SelectedItem != null)
			{
				var source = (IEnumerable<ICompletionData>) m_CompletionWindow.CompletionList.ListBox.ItemsSource;
				// ItemsSource is the list after filtering by the typed word, so a count of one
				// means the word matches a single item.
				if (source != null && source.Count() == 1)
				{
					m_CompletionWindow.CompletionList.SelectedItem.Complete(textEditor.TextArea, new TextSegment()
					{
						StartOffset = textEditor.CaretOffset - word.Length,
						Length = word.Length
					}, null);
					m_CompletionWindow.Close();
				}
			}
		}

		/// <summary>
		/// Commits the selected suggestion, if any, before typing the character. Typing ';' with an
		/// item selected therefore inserts the item and then the ';'.
		/// </summary>
		public void CompleteCurrentWordOnSpecialChar(TextEditor textEditor, CodeEditorView viewmodel, char specialchar)
		{
			if (m_CompletionWindow != null && m_CompletionWindow.CompletionList.SelectedItem != null)
			{
				m_CompletionWindow.CompletionList.RequestInsertion(null);
			}
			textEditor.TextArea.PerformTextInput(specialchar.ToString());
		}

		/// <summary>
		/// Main completion path: skip literals and "..", recompile if needed, find the scopes at
		/// the start of the current word, rebuild the list only when the scope changed, then filter
		/// by the word and show or close the window.
		/// </summary>
		private void HandleKeyPressThrowOnRace(TextEditor textEditor, CodeEditorView viewmodel, char key)
		{
			var stdoc = viewmodel.WrappedItem;
			// No completion is offered while the caret is inside a literal word.
			if (Compiler.Compiler.IsLiteral(stdoc.GetWordAtOffset(textEditor.CaretOffset)))
				return;
			if (key == '.' || key == '_')
			{
				// For '.' or '_', the word before the typed character is checked as well, so a dot
				// or underscore that continues a literal opens nothing.
				if (Compiler.Compiler.IsLiteral(stdoc.GetWordAtOffset(textEditor.CaretOffset - 1)))
					return;
			}
			// CaretOffset - 2 is the character before the dot just typed, so a range operator such
			// as 1..10 opens no member list.
			if (key == '.' && stdoc.Document.GetCharAt(textEditor.CaretOffset - 2) == '.')
				return;
			// Punctuation such as ';' or '(' changes the program's structure, so it marks the
			// document for recompilation even though the key itself opens nothing.
			m_NeedsRecompilation = m_NeedsRecompilation || char.IsPunctuation(key);
			// Returns false when no results exist or another compilation holds the lock. No
			// completion happens this time, and the flag stays set for the next key.
			if (!RecompileIfNeeded(key, stdoc))
				return;
			// Completion triggers: letters, digits, '.', '_', '$', or a space inside an escaped
			// sequence.
			if (char.IsLetterOrDigit(key) || key == '.' || key == '_' || key == '$' || (key == ' ' && stdoc.IsOffsetInEscapedSequence(textEditor.CaretOffset)))
			{
				if (m_LastCompletionWindow == null)
					InitializeCompletionWindow(textEditor.TextArea);
				int currentOffset = textEditor.CaretOffset;
				var currentWord = stdoc.GetWordAtOffset(currentOffset); // this may be empty if there's a dot before the caret
				// Start of the word being typed. For a caret at 20 with the word "ab", the start
				// is 18, which is also where the window's replacement begins.
				int wordOffset = currentOffset - currentWord.Length;
				var scopes = SearchForScopes(stdoc, wordOffset);
				// Null comes only from SearchForScopes for a position inside a comment, and the
				// popup is closed there.
				if (scopes == null)
				{
					if (m_CompletionWindow != null)
						m_CompletionWindow.Close();
					return;
				}
				// The list in m_LastCompletionWindow is rebuilt only when the scope changes.
				// Otherwise the existing items are just filtered again by the new word.
				if (m_LastScope == null || !m_LastScope.Equals(scopes))
				{
					if (scopes != null)
					{
						m_LastScope = scopes;
						var expScopes = scopes.Scopes;
						var localTM = TypeManager.Current;
						var defaultNs = expScopes.OfType<Namespace>().ToArray();
						// True when there are no scopes at all or one of the namespaces is marked
						// default. This decides whether module default namespaces and keywords are
						// offered.
						var containsDefaultNs = expScopes.Count() == 0 || defaultNs.Any(c => c.IsDefault);
						LibraryElement[] defuses;
						if (!containsDefaultNs)
						{
							defuses = new LibraryElement[] { };
						}
						else
						{
							// The default namespace of every module known to TypeManager.Current.
							defuses = localTM.Modules.Select(mp => mp.DefaultNamespace).ToArray();
						}
						// Each non-default namespace in scope is looked up by its full name in
						// AllModulesTable, starting from the base library's default namespace, and
						// the matching namespaces supply their children.
						Namespace[] defaults = defaultNs.Except(defuses).SelectMany(cns => localTM.AllModulesTable
							.Find(new Namespace[] { Library.BaseLibrary.DefaultNamespace }, cns.FullNameIdentifier, true).ToArray()).OfType<Namespace>().ToArray();
						// Four groups, each passed through the scope's filter: direct members of
						// non-namespace scopes (priority 2), members of the looked-up namespaces
						// (priority 1), members of the module default namespaces (priority 1), and
						// keywords only when a default namespace applies.
						var completions = new[]
						{
							expScopes.Except(defuses).Except(defaultNs).SelectMany(c => c.Children).Where(scopes.SuggestedFilter).Distinct().Select(c => GetCompletionData(c, 2)),
							defaults.SelectMany(c => c.Children).Where(scopes.SuggestedFilter).Distinct(ScopeComparer.Instance).Select(c => GetCompletionData(c, 1)),
							defuses.SelectMany(c => c.Children).Where(scopes.SuggestedFilter).Distinct(ScopeComparer.Instance).Select(c => GetCompletionData(c, 1)),
							containsDefaultNs || expScopes.Count() == 0 ? m_KeywordsCompletionDictionary.Values : Enumerable.Empty<ICompletionData>(),
						};
						// Replaces the whole list, so items from a previous scope never linger.
						FillCompletionDataList(completions);
					}
				}
				// With filtering enabled, selecting the current word also narrows the visible
				// items to matches.
				m_LastCompletionWindow.CompletionList.SelectItem(currentWord);
				m_LastCompletionWindow.StartOffset = wordOffset;
				// The window is shown only if the filter left items. Otherwise control falls
				// through to the close below.
				if (!GetIsLastCompletionWindowEmpty())
				{
					ShowAndPopulateCompletionWindow(textEditor.TextArea, m_LastCompletionWindow.CompletionList.CompletionData, currentWord, wordOffset);
					return;
				}
			}
			if (m_CompletionWindow != null)
				m_CompletionWindow.Close();
		}

		/// <summary>
		/// This method will re-compile the current document if needed.
		/// </summary>
		/// <returns><c>true</c>, if compilation succeeded per se, <c>false</c> otherwise.</returns>
		private bool RecompileIfNeeded(char key, StDocument stdoc)
		{
			if (m_NeedsRecompilation)
			{
				// Only letters, digits and '.' trigger the compile. Other keys return true without
				// compiling and leave the flag set.
				if (char.IsLetterOrDigit(key) || key == '.')
				{
					using (stdoc.PinParentPinResults())
					{
						var currentResults = stdoc.ParentProject.Get(CompilationProperties.CompilationResultProperty);
						// check for null
						if (currentResults == null)
							return false;
						bool locked = false;
						// TryEnter does not block, so typing never waits for a compilation already
						// in progress. A busy lock just skips completion.
						Monitor.TryEnter(currentResults.CompilationResultsLock, ref locked);
						if (!locked)
							return false;
						try
						{
							var icu = stdoc.Parent.Get(CompilationProperties.CompilationUnitProperty);
							if (icu != null)
							{
								// The unit is rebuilt from the editor's current text with the old
								// name and id, so the compile sees unsaved edits.
								var snapshotText = stdoc.CreateSnapshot().Text;
								icu = new CompilationUnit(icu.Name, snapshotText, icu.Id);
								Compiler.Compiler.Recompile(new CompilationParameters
								{
									DesiredPhases = CompilationPhases.All,
									ModuleName = CompilationProperties.ModuleNameProperty.Get(stdoc.ParentProject),
									Flags = CompilationFlags.DoNotAddCheckedGM
								}, currentResults, icu);
								// The new unit replaces the stored one, and Refresh notifies
								// listeners of the property.
								stdoc.Parent.Set(CompilationProperties.CompilationUnitProperty, icu);
								CompilationProperties.CompilationUnitProperty.Refresh(stdoc.Parent);
							}
							// Cleared even when the document had no compilation unit, so no retry
							// is attempted until a new trigger sets the flag.
							m_NeedsRecompilation = false;
						}
						finally
						{
							Monitor.Exit(currentResults.CompilationResultsLock);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Chooses the element filter from the kind of syntax node, checking groups in order: in
		/// declarations only named types and namespaces, after USING only namespaces, in executable
		/// code anything but types, elsewhere everything.
		/// </summary>
		private Func<LibraryElement, bool> ScopeFilterFromNode(STNode node, int currentOffset)
		{
			if (node is TypeSpecNode || node is NamespaceNode || node is StructureFieldSpecNode || node is VarDeclGroupNode || node is VarDeclNode || node is CompilationUnitNode)
				return x => x is Type && !((Type)x).Unnamed || (x is Namespace);
			if (node is UsingNode)
				return x => (x is Namespace);
			if (node is ExpressionNode || node is StatementNode || node is ExecutableBlockNode)
				return x => !(x is Type);
			return x => true;
		}

		private ScopesResult SearchForScopes(StDocument stdoc, int searchOffset, int depth = 0)
		{
			// if in a comment, show nothing
			if (stdoc.IsOffsetInsideComment(searchOffset))
				return null;
			// limit depth
			if (depth > 5)
				return ScopesResult.FromScopes(new LibraryElement[] { });
			// get the continuous sequence
			// it is possibly something like x.y.z
			string continuousSequence = stdoc.GetContinuousPrecedingSeq(searchOffset);
			// get the start of the continuous sequence
			int sequenceStart = searchOffset - continuousSequence.Length;
			// get the word at that point
			var currentWord = stdoc.GetWordAtOffset(sequenceStart);
			// A preceding END_ keyword is not treated as a name to resolve, so the text after a
			// block end gets no member lookup based on it.
			if (m_KeywordsCompletionDictionary.ContainsKey(currentWord) && m_KeywordsCompletionDictionary[currentWord].IsBlockFinishMark)
				currentWord = string.Empty;
			int wordOffset = sequenceStart - currentWord.Length;
			bool wordEmpty = string.IsNullOrEmpty(currentWord);
			// Used below to detect that the sequence begins right after ';'. At offset 0 the first
			// character is read instead.
			char charAtSequenceStart = stdoc.Document.GetCharAt(sequenceStart > 0 ? sequenceStart - 1 : 0);
			int offsetOfFirstDelim = continuousSequence.IndexOfAny(new char[] { '.', ',', '(' });
			// The node is looked up at the first '.', ',' or '('. A sequence starting at 10 whose
			// first '.' is at index 2 resolves the node at 12, and with no delimiter the word
			// start is used.
			int resultedOffset = offsetOfFirstDelim < 0 ? wordOffset : sequenceStart + offsetOfFirstDelim;
			var node = stdoc.FindNodeByOffset(resultedOffset);
			// check if node is type
			IEnumerable<LibraryElement> scopes;
			// Declaration-like nodes or no node give no scopes here. Executable blocks add the
			// scopes they introduce, such as their own variables, to the enclosing ones.
			scopes = node == null || node is VarDeclGroupNode || node is VarDeclNode || node is StructureFieldSpecNode || node is TypeSpecNode || node is UsingNode || node is NamespaceNode
				? new LibraryElement[0]
				: node is ExecutableBlockNode
					? node.GetIntroducingScopes().Concat(node.GetIntroducedScopes())
					: node.GetIntroducingScopes();
			if (scopes.Count() > 0)
			{
				// The filter depends on the node kind, so the same scopes can give different
				// suggestions in declarations and in code.
				return ScopesResult.FromScopes(scopes, ScopeFilterFromNode(node, wordOffset));
			}
			// try to find scopes for the member access
			if (offsetOfFirstDelim >= 0)
			{
				// based on the first part of the sequence we should get a scope
				var resScopes = SearchForScopes(stdoc, wordOffset, depth + 1);
				scopes = resScopes.Scopes;
				// Looks up the word before the sequence inside the resolved scopes. The elements
				// found become the scopes whose children are offered.
				scopes = ((SymbolTable)TypeManager.Current.AllModulesTable).Find(scopes, stdoc.GetWordAtOffset(sequenceStart).AsIdentifier()).ToArray();
				return ScopesResult.FromScopes(scopes, ScopeFilterFromNode(node, wordOffset));
			}
			// if we are declarating something, don't return anything
			if (node != null && wordOffset == node.StartOffset
				&& (node is VarDeclGroupNode || node is StructureTypeSpecNode) || charAtSequenceStart == ';')
			{
				// The filter rejects everything, so nothing is suggested while a new name is being
				// written.
				return ScopesResult.FromScopes(new LibraryElement[] { }, _ => false);
			}
			if (node != null)
			{
				scopes = node.GetIntroducingScopes();
				return ScopesResult.FromScopes(scopes, ScopeFilterFromNode(node, wordOffset));
			}
			// With no node at all, only the base library's default namespace is searched. That
			// also makes the keyword list appear.
			return ScopesResult.FromScopes(new Namespace[] { Library.BaseLibrary.DefaultNamespace }, ScopeFilterFromNode(node, wordOffset));
		}

		/// <summary>
		/// Unlike the OrNull variant, a missing window counts as not empty here.
		/// </summary>
		private bool GetIsLastCompletionWindowEmpty()
		{
			return m_LastCompletionWindow != null && m_LastCompletionWindow.CompletionList.ListBox.Items.Count == 0;
		}

		private bool GetIsLastCompletionWindowEmptyOrNull()
		{
			return m_LastCompletionWindow == null || m_LastCompletionWindow.CompletionList.ListBox.Items.Count == 0;
		}

		private bool GetIsCompletionWindowEmpty()
		{
			return m_CompletionWindow != null && m_CompletionWindow.CompletionList.ListBox.Items.Count == 0;
		}

		private bool GetIsCompletionWindowEmptyOrNull()
		{
			return m_CompletionWindow == null || m_CompletionWindow.CompletionList.ListBox.Items.Count == 0;
		}

		/// <summary>
		/// Items are copied only into a newly created window, taken from the previous last list. An
		/// open window is the last window itself, so it already holds the rebuilt list.
		/// </summary>
		private void ShowAndPopulateCompletionWindow(TextArea textArea, IList<ICompletionData> cdata, string currentWord, int currentOffset)
		{
			if (m_CompletionWindow == null)
			{
				InitializeCompletionWindow(textArea);
				m_CompletionWindow.CompletionList.CompletionData.AddRange(cdata);
				m_CompletionWindow.CompletionList.SelectItem(currentWord);
				m_CompletionWindow.StartOffset = currentOffset;
			}
			m_CompletionWindow.Show();
		}

		/// <summary>
		/// Creates a window only when none is open and records it as the last window. Closing nulls
		/// m_CompletionWindow, while m_LastCompletionWindow keeps the closed window and its list.
		/// </summary>
		private void InitializeCompletionWindow(TextArea textArea)
		{
			if (m_CompletionWindow == null)
			{
				m_CompletionWindow = new CompletionWindow(textArea);
				m_CompletionWindow.ResizeMode = ResizeMode.NoResize;
				m_CompletionWindow.WindowStyle = WindowStyle.None;
				m_CompletionWindow.AllowsTransparency = false;
				m_CompletionWindow.CompletionList.IsFiltering = true;
				m_CompletionWindow.CloseAutomatically = true;
				m_CompletionWindow.CloseWhenCaretAtBeginning = true;
				m_CompletionWindow.MaxHeight = 150;
				m_LastCompletionWindow = m_CompletionWindow;
				m_CompletionWindow.CompletionList.SelectionChanged += (s, args) =>
				{
					// The empty check runs again on the next dispatcher cycle because the filtered
					// items are not yet updated when the selection changes.
					if (GetIsCompletionWindowEmpty())
					{
						// using InvokeAsync because binding is still not updated, so in the next dispatch cycle it will be updated
						// and we can close or not
						m_CompletionWindow.Dispatcher.InvokeAsync(() =>
						{
							if (GetIsCompletionWindowEmpty())
							{
								m_CompletionWindow.Close();
							}
						}, DispatcherPriority.Normal);
					}
				};
				m_CompletionWindow.Closed += (a, b) =>
				{
					m_CompletionWindow = null;
				};
			}
		}

		/// <summary>
		/// Flattens all groups and sorts them by inserted text with ordinal, case-insensitive
		/// comparison. "and" and "AND" therefore sort together, ahead of "Bool".
		/// </summary>
		private void FillCompletionDataList(params IEnumerable<ICompletionData>[] newCompletions)
		{
			var completionList = m_LastCompletionWindow.CompletionList.CompletionData;
			var result = newCompletions.SelectMany(c => c).OrderBy(cd => cd.Text, StringComparer.OrdinalIgnoreCase).ToArray();
			completionList.Clear();
			completionList.AddRange(result);
		}

		private ICompletionData GetCompletionData(LibraryElement element, int priority = 0)
		{
			// Priority is not part of the key, so a cached item keeps the priority it was first
			// created with.
			Tuple<LibraryElementReference, System.Type> key = Tuple.Create(element.GetRef(), element.GetType());
			try
			{
				return m_CompletionValuesCache.GetCreate(key, () => CreateCompletionData(element, priority));
			}
			finally
			{
				// Runs after every lookup but prunes at most once per two seconds. An entry goes
				// when its reference no longer resolves or now resolves to a different runtime
				// type, for example a variable redeclared as a function.
				if (DateTime.UtcNow - m_LastCompletionCacheCleanup > TimeSpan.FromSeconds(2))
				{
					// remove olds
					m_LastCompletionCacheCleanup = DateTime.UtcNow;
					foreach (var item in m_CompletionValuesCache.ToArray())
					{
						key = (Tuple<LibraryElementReference, System.Type>)item.Key;
						var refEl = key.Item1.Element;
						var refType = key.Item2;
						if (refEl == null || refEl.GetType() != refType)
						{
							m_CompletionValuesCache.Remove(key);
						}
					}
				}
			}
		}

		/// <summary>
		/// Falls back to the in-text image and a "(member)" label. The branches are tested in
		/// order, and a variable of any other kind keeps the "(variable)" label with the in-text
		/// image.
		/// </summary>
		private ICompletionData CreateCompletionData(LibraryElement element, int priority = 0)
		{
			BitmapSource image = m_InTextImage;
			string description = SH.Format(GT._("(member) {0}"), element.NameIdentifier.Value);
			if (element is Type)
			{
				image = m_TypeImage;
				description = description = SH.Format(GT._("(type) {0}"), element.NameIdentifier.Value);
			}
			else if (element is Namespace)
			{
				image = m_NamespaceImage;
				description = description = SH.Format(GT._("(namespace) {0}"), element.NameIdentifier.Value);
			}
			else if (element is Function)
			{
				image = m_FunctionImage;
				description = description = SH.Format(GT._("(function) {0}"), element.NameIdentifier.Value);
			}
			else if (element is Method)
			{
				image = m_MethodImage;
				description = description = SH.Format(GT._("(method) {0}"), element.NameIdentifier.Value);
			}
			else if (element is Program)
			{
				image = m_ProgramImage;
				description = description = SH.Format(GT._("(program) {0}"), element.NameIdentifier.Value);
			}
			else if (element is Variable)
			{
				var @var = element as Variable;
				description = description = SH.Format(GT._("(variable) {0}"), element.NameIdentifier.Value);
				switch (@var.VarKind)
				{
					case Variable.Kind.Input:
						image = m_InImage;
						description = description = SH.Format(GT._("(input variable) {0}"), element.NameIdentifier.Value);
						break;
					case Variable.Kind.Output:
						image = m_OutImage;
						description = description = SH.Format(GT._("(output variable) {0}"), element.NameIdentifier.Value);
						break;
					case Variable.Kind.InOut:
						image = m_InOutImage;
						description = description = SH.Format(GT._("(input/output variable) {0}"), element.NameIdentifier.Value);
						break;
					case Variable.Kind.Local:
						image = m_LocalImage;
						description = description = SH.Format(GT._("(local variable) {0}"), element.NameIdentifier.Value);
						break;
					case Variable.Kind.Global:
						image = m_GlobalImage;
						description = description = SH.Format(GT._("(global variable) {0}"), element.NameIdentifier.Value);
						break;
				}
			}
			// Text is the optionally escaped name that gets inserted, while Content shows the
			// plain name in the list.
			return new CompletionData
			{
				Text = element.NameIdentifier.OptEscapedValue,
				Content = element.NameIdentifier.Value,
				Description = description,
				Image = image,
				Priority = priority
			};
		}

		/// <summary>
		/// Builds the keyword items from name/template pairs. An empty template inserts the keyword
		/// alone. Adding a duplicate name would throw from the constructor because Dictionary.Add
		/// rejects repeated keys.
		/// </summary>
		private void CreateBaseCompletionData()
		{
			string[,] keys = {
				{ "NAMESPACE", "NAMESPACE\n\t\nEND_NAMESPACE" },
				{ "END_NAMESPACE", "" },
				{ "FUNCTION_BLOCK", "FUNCTION_BLOCK\n\t\nEND_FUNCTION_BLOCK" },
				{ "END_FUNCTION_BLOCK", "" },
				{ "FUNCTION", "FUNCTION\n\t\nEND_FUNCTION" },
				{ "END_FUNCTION", "" },
				{ "PROGRAM", "PROGRAM\n\t\nEND_PROGRAM" },
				{ "END_PROGRAM", "" },
				{ "VAR_INPUT", "VAR_INPUT\n\t\nEND_VAR" },
				{ "VAR_OUTPUT", "VAR_OUTPUT\n\t\nEND_VAR" },
				{ "VAR_IN_OUT", "VAR_IN_OUT\n\t\nEND_VAR" },
				{ "VAR_TEMP", "VAR_TEMP\n\t\nEND_VAR" },
				{ "VAR_EXTERNAL", "VAR_EXTERNAL\n\t\nEND_VAR" },
				{ "VAR_ACCESS", "VAR_ACCESS\n\t\nEND_VAR" },
				{ "VAR_CONFIG", "VAR_CONFIG\n\t\nEND_VAR" },
				{ "VAR_GLOBAL", "VAR_GLOBAL\n\t\nEND_VAR" },
				{ "VAR_PARAM", "VAR_PARAM\n\t\nEND_VAR"  },
				{ "VAR", "VAR\n\t\nEND_VAR" },
				{ "END_VAR", "" },

				{ "USING", "" },
				{ "ARRAY", "ARRAY [..] OF ;" },
				{ "OF", "" },
				{ "AT", "" },
				{ "CASE", "CASE\n\t\nEND_CASE" },
				{ "ELSE", "" },
				{ "END_CASE", "" },
				{ "CONSTANT", "" },
				{ "EXIT", "" },
				{ "FALSE", ""}, 
				{ "F_EDGE", "" },
				{ "FOR", "FOR  \n\t\nEND_FOR;" },
				{ "TO", "" },
				{ "BY", "" },
				{ "DO", "" },
				{ "END_FOR", "" },
				{ "IF", "IF  THEN\n\t\nEND_IF;" },
				{ "THEN", "" },
				{ "ELSIF", "" },
				{ "END_IF", "" },
				{ "NOT", "" },
				{ "MOD", "" },
				{ "AND", "" },
				{ "XOR", "" },
				{ "OR", "" },
				{ "WITH", "" },
				{ "R_EDGE", "" },
				{ "REPEAT", "REPEAT\n\t\nEND_REPEAT;" },
				{ "UNTIL", "" },
				{ "END_REPEAT", "" },
				{ "RETAIN", "" },
				{ "NON_RETAIN", "" },
				{ "RETURN", ""   	},  
				{ "TRUE", ""    	},
				{ "TYPE", "TYPE\n\t\nEND_TYPE" },
				{ "END_TYPE", "" },
				{ "WHILE", "WHILE  DO\n\t\nEND_WHILE;" },
				{ "END_WHILE", "" },
				{ "STRUCT", "STRUCT\n\t\nEND_STRUCT" },
				{ "END_STRUCT", "" },

				{ "LREAL", "" },
				{ "REAL", "" },

				{ "LINT", "" },
				{ "DINT", "" },
				{ "INT", "" },
				{ "SINT", "" },
				{ "ULINT", "" },
				{ "UDINT", "" },
				{ "UINT", "" },
				{ "USINT", "" },

				{ "TIME", "" },

				{ "LWORD", "" },
				{ "DWORD", "" },
				{ "WORD", "" },
				{ "BYTE", "" },
				{ "BOOL", "" },

				{ "STRING", "" },
				{ "WSTRING", "" },

				{ "DATE_AND_TIME", "" },
				{ "DATE", "" },
				{ "TIME_OF_DAY", "" },

				{ "EXTENDS", ""},
				{ "IMPLEMENTS", "" },
				{ "METHOD", "METHOD\n\t\nEND_METHOD" },
				{ "END_METHOD", ""},
				{ "INIT", "INIT\n\t\nEND_INIT"},
				{ "END_INIT", "" },
				{ "FINISH", "FINISH\n\t\nEND_FINISH" },
				{ "END_FINISH", "" },
				{ "INTERFACE", "INTERFACE\n\t\nEND_INTERFACE" },
				{ "END_INTERFACE", "" },

				{ "ADR", "" },
				{ "REF", "" },
				{ "VIRTUAL", "" },
				{ "PTR_TO", "" },
				{ "REF_TO", "" },

				{ "THIS", "" },
				{ "SUPER", "" }
			};
			m_KeywordsCompletionDictionary = new Dictionary<string, CompletionData>();
			for (int i = 0; i < keys.GetLength(0); ++i)
			{
				// count how far the caret moves back after the block is inserted
				var alstrlen = 0;
				if (keys[i, 1].Contains("\n\t\nEND"))
				{
					if (keys[i, 1].StartsWith("IF  ") || keys[i, 1].StartsWith("FOR  ") || keys[i, 1].StartsWith("WHILE  "))
					{
						// Puts the caret between the two spaces: "IF  THEN\n\t\nEND_IF;" has
						// length 18, and the two spaces start at index 2, so the shift is
						// 18-2-1=15, leaving the caret at 3.
						alstrlen = keys[i, 1].Length - keys[i, 1].IndexOf("  ") - 1;
					}
					else
					{
						// Puts the caret on the indented middle line: "VAR\n\t\nEND_VAR" has
						// length 13 and the block break starts at 3, so the shift is 13-3-2=8,
						// leaving the caret at 5, right after the tab.
						alstrlen = keys[i, 1].Length - keys[i, 1].IndexOf("\n\t\nEND") - 2;
					}
				}

				m_KeywordsCompletionDictionary.Add(keys[i, 0], new CompletionData
				{
					Text = string.IsNullOrEmpty(keys[i, 1]) ? keys[i, 0].ToUpperInvariant() : keys[i, 1].ToUpperInvariant(),
					Content = keys[i, 0].ToUpperInvariant(),
					Description = GT._("(keyword) ") + keys[i, 0],
					Image = m_KeywordImage,
					Priority = 0.0,
					IsBlockFinishMark = keys[i, 0].StartsWith("END_", StringComparison.InvariantCultureIgnoreCase),
					CaretReverseShiftAfterCompletion = alstrlen,
					IsMultiline = keys[i, 1].Contains("\n")
				});
			}
		}

		/// <summary>
		/// One scope lookup result: the elements whose children are offered and the filter applied
		/// to them. Equality decides whether the completion list must be rebuilt.
		/// </summary>
		private class ScopesResult : IEquatable<ScopesResult>
		{
			public IEnumerable<LibraryElement> Scopes;
			public Func<LibraryElement, bool> SuggestedFilter;

			public static ScopesResult FromScopes(IEnumerable<LibraryElement> scopes, Func<LibraryElement, bool> filter = null)
			{
				var result = new ScopesResult
				{
					Scopes = scopes,
					SuggestedFilter = filter ?? (x => true)
				};
				return result;
			}

			public override int GetHashCode()
			{
				// Reference-based hash. Only Equals is used by the callers here.
				return base.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as ScopesResult);
			}

			/// <summary>
			/// Equal when the counts match, the filter is the same delegate (same method and
			/// target), and every element of the other result is found in this one.
			/// </summary>
			public bool Equals(ScopesResult other)
			{
				return other != null
					&& other.Scopes.Count() == Scopes.Count()
					&& SuggestedFilter == other.SuggestedFilter
					&& other.Scopes.Except(Scopes).FirstOrDefault() == default(LibraryElement);
			}
		}
	}
}
