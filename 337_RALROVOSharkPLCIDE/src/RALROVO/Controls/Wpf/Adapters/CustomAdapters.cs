/*
 * Builds the single view-to-view-model adapter that wires an AvalonEdit TextEditor to a
 * CodeEditorView: highlighting, watch and newline element generators, error highlighting, a
 * bookmark margin for breakpoints, folding, search-result highlighting, completion and editing
 * gestures, caret and position syncing, and delayed recompilation. The factory lambda builds
 * closures over the editor, the view and the project, subscribes them to editor events and view
 * property changes, and returns a teardown delegate that disposes the subscriptions and detaches
 * the handlers it lists. Static fields hold state shared by every editor: the comment markers used
 * by the helper methods, one completion engine, one search renderer, the routed commands with
 * their gestures, and one recompile timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using System.Threading;
using System.Windows.Input;
using System.Xml;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Controls.AddIn;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.StCodeEditor;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Rendering;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;
using TextEditor = ICSharpCode.AvalonEdit.TextEditor;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.ApplicationModel.Definitions.Events;
using System.Windows.Threading;
using RALROVO.Core;
using Microsoft.Practices.Composite.Presentation.Events;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Search;
using RALROVO.Controls.Wpf.AddIn;

namespace RALROVO.Controls.Wpf.Adapters
{
    internal static partial class CustomAdapters
    {
        #region Fields

        /// <summary>
        /// Key for KeyedSingletonActivityContext marking an UpdatePosition call in progress; the
        /// Line/Column handler below checks it so the caret is not written back while the view is
        /// being updated from the caret.
        /// </summary>
        private const string m_LineColumnPositionUpdateKey = "85CF7737-EF1D-43C9-8A4A-5AAD8873878F";
        /// <summary>
        /// Block comment delimiters and the line comment marker used by the comment and uncomment
        /// commands.
        /// </summary>
        private const string CommentStart = "(*";
        private const string CommentEnd = "*)";
        private const string Comment = "//";
        /// <summary>
        /// A single completion engine serves every editor, so state such as SetNeedsRecompilation
        /// is shared across them.
        /// </summary>
        private static readonly KeywordsAndWordsCompletion Completion = new KeywordsAndWordsCompletion();


        /// <summary>
        /// Each routed command carries its own key gesture; the AddGesture helpers bind the
        /// commands to handlers per editor.
        /// </summary>
        private static readonly RoutedCommand CtrlSpaceCompletion = new RoutedCommand(
            "CtrlSpaceCompletion", typeof(CustomAdapters), new InputGestureCollection
            {
                new KeyGesture(Key.Space, ModifierKeys.Control)
            });

        /// <summary>
        /// One renderer instance shared by all editors; its CurrentResults list is cleared and
        /// refilled whenever any editor's global search results change.
        /// </summary>
        private static readonly SearchResultBackgroundRenderer m_SearchResultRenderer =
            new SearchResultBackgroundRenderer();

        private static readonly RoutedCommand CtrlDDuplicate = new RoutedCommand(
            "CtrlDDuplicate", typeof(CustomAdapters), new InputGestureCollection
            {
                new KeyGesture(Key.D, ModifierKeys.Control)
            });

        private static readonly RoutedCommand CtrlKComment = new RoutedCommand(
            "CtrlKComment", typeof(CustomAdapters), new InputGestureCollection
            {
                new KeyGesture(Key.K, ModifierKeys.Control)
            });

        private static readonly RoutedCommand CtrlShiftKUncomment = new RoutedCommand(
            "CtrlShiftKUncomment", typeof(CustomAdapters), new InputGestureCollection
            {
                new KeyGesture(Key.K, ModifierKeys.Shift | ModifierKeys.Control)
            });


        /// <summary>
        /// Static, so one pending recompile timer serves all editors and typing in any editor
        /// postpones it.
        /// </summary>
        private static Timer m_IssueRecompileTimer = null;

        /// <summary>
        /// Returns null unless it receives a TextEditor and a CodeEditorView; otherwise it sets the
        /// editor up and returns the teardown delegate.
        /// </summary>
        public static readonly ViewToViewModelAdapter AvalonDockCarretAdapter = new ViewToViewModelAdapter(
            "texteditor_adapter", (x, y) =>
            {
                var editor = x as TextEditor;
                var editorView = y as CodeEditorView;
                if ((editor == null) || (editorView == null))
                    return null;

                var parent = editorView.WrappedItem.Parent;
                var project = editorView.WrappedItem.ParentProject;

                // A theme-specific highlighting schema embedded in the executing assembly takes
                // priority; without one, the definition registered under the code unit's language
                // name is used, if that name is set.
                var name = RALROVO.SharkPLC.IDE.Controls.TextEditor.GetSchemaResourceName(ThemeManager.Current.CurrentThemeName);
                if (name != null)
                {
                    using (var reader = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(name)))
                        editorView.HighlightingDefinition =
                            HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }
                else
                {
                    var languageName = editorView.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty);
                    if (languageName != null)
                        editorView.HighlightingDefinition =
                            HighlightingManager.Instance.GetDefinition(languageName);
                }
                // Element generators render inline elements from the view model; those
                // implementing IDisposable are disposed at teardown.
                editor.TextArea.TextView.ElementGenerators.Add(new WatchesGenerator(editorView));
                editor.TextArea.TextView.ElementGenerators.Add(new NewLineElementGenerator(editorView));

                editor.TextArea.TextView.BackgroundRenderers.Add(new ErrorHighlightGenerator(editorView));

                BookmarkMargin bookmarkMargin = new BookmarkMargin();
                bookmarkMargin.SetResourceReference(BookmarkMargin.BackgroundBrushProperty, "TE_BookmarkBackground");
                bookmarkMargin.SetResourceReference(BookmarkMargin.LineBrushProperty, "TE_BookmarkLine");
                // Inserted at index 0 so the bookmark margin is the leftmost margin.
                editor.TextArea.LeftMargins.Insert(0, bookmarkMargin);

                var lockingObject = CodeUnitProperties.LockingObjectProperty.Get(parent);
                // The editor is writable only in the default editing mode while the parent's
                // locking object is unlocked; the same rule is reapplied when either changes.
                editor.IsReadOnly = !EditingModes.Default.IsCurrent() || lockingObject.IsLocked;

                var showWhiteSpace = StEditorSettingsProperties.ShowWhiteSpace.Get(SettingsService.Current.Settings);
                editor.Options.ShowSpaces = showWhiteSpace;
                editor.Options.ShowTabs = showWhiteSpace;
                var enableHyperlinks = StEditorSettingsProperties.EnableHyperlinks.Get(SettingsService.Current.Settings);
                editor.Options.EnableHyperlinks = enableHyperlinks;
                editor.Options.EnableEmailHyperlinks = enableHyperlinks;
                FoldingManager foldingManager = null;
                StLanguageFoldingStrategy foldingStrategy = null;
                // Folding is installed only when enabled in settings; otherwise foldingManager and
                // foldingStrategy stay null and every folding step below is skipped.
                if (StEditorSettingsProperties.EnableFolding.Get(SettingsService.Current.Settings))
                {
                    foldingManager = FoldingManager.Install(editor.TextArea);
                    foldingStrategy = new StLanguageFoldingStrategy();
                    foldingStrategy.UpdateFoldings(foldingManager, editor.Document, editorView.WrappedItem.AstRoot);
                }

                // A click on the bookmark margin toggles a breakpoint on the line under the mouse,
                // if that point maps to a document position.
                MouseButtonEventHandler bookmarks_MouseDownHandler = (s, e) =>
                {
                    var pos = editor.GetPositionFromPoint(Mouse.GetPosition(editor));
                    if (pos != null)
                        editorView.InvokeIfCan(DebugCommands.ToggleBreakpoint, pos.Value.Line);
                };

                // Breakpoints are grouped by line so a line with several gets one bookmark; the
                // current-execution marker is added only in remote debug mode.
                Action<CodeEditorView> updateBookmarks = d =>
                {
                    List<IBookmark> bookmarks = new List<IBookmark>();
                    bookmarks.AddRange(d.CurrentBreakpoints.GroupBy(bp => bp.Line)
                        .Select(bp => new BreakpointBookmark(bp)));
                    if (EditingModes.RemoteDebug.IsCurrent())
                    {
                        if (d.CurrentDebugLine.HasValue)
                            bookmarks.Add(new CurrentPositionBookmark(d.CurrentDebugLine.Value));
                    }
                    bookmarkMargin.Bookmarks = bookmarks;
                };
                var bookmarksSubscription = new CompoundDisposable<IDisposable>(new IDisposable[]
                {
                    editorView.AddPropertyChangedHandler(
                        d => updateBookmarks(d), nameof(CodeEditorView.CurrentBreakpoints)),
                    editorView.AddPropertyChangedHandler(
                        d =>
                        {
                            updateBookmarks(d);
                            if (EditingModes.RemoteDebug.IsCurrent())
                            {
                                if (d.CurrentDebugLine.HasValue)
                                    editor.ScrollToLine(d.CurrentDebugLine.Value);
                            }
                        }, nameof(CodeEditorView.CurrentDebugLine)),
                    editorView.AddPropertyChangedHandler(
                        d =>
                        {
                            // Skipped while UpdatePosition holds the key, so a caret-driven change
                            // of Line and Column is not fed back into the caret.
                            if (!KeyedSingletonActivityContext.CanBeCreated(m_LineColumnPositionUpdateKey))
                                return;

                            SyncCaretWithView(editor, editorView);
                        }, nameof(CodeEditorView.Line), nameof(CodeEditorView.Column))
                });

                // Initial fill, because the handlers above react only to later changes.
                updateBookmarks(editorView);

                var globalSearchResultsSubscription = new CompoundDisposable<IDisposable>(new IDisposable[]
                {
                    editorView.AddPropertyChangedHandler(
                        d =>
                        {
                            // The shared list is cleared first; with results it is refilled from
                            // the SearchResult entries and the caret jumps to the first one, with
                            // null the renderer is detached from this editor.
                            m_SearchResultRenderer.CurrentResults.Clear();
                            if (editorView.CurrentGlobalSearchResults != null)
                            {
                                foreach (ISearchResult segment in editorView.CurrentGlobalSearchResults)
                                    if (segment is SearchResult)
                                        m_SearchResultRenderer.CurrentResults.Add((SearchResult)segment);
                                editor.TextArea.TextView.BackgroundRenderers.Add(m_SearchResultRenderer);
                                if (m_SearchResultRenderer.CurrentResults.Count > 0)
                                {
                                    editor.TextArea.Caret.Offset = m_SearchResultRenderer.CurrentResults.FirstSegment.StartOffset;
                                    editor.TextArea.Caret.BringCaretToView();
                                }
                            }
                            else
                            {
                                editor.TextArea.TextView.BackgroundRenderers.Remove(m_SearchResultRenderer);
                            }
                        }, nameof(CodeEditorView.CurrentGlobalSearchResults)),
                    editorView.AddPropertyChangedHandler(
                        d =>
                        {
                            // When the view's offset lies outside every highlighted result (both
                            // ends count as inside), the results are set to null, which detaches
                            // the renderer through the handler above.
                            bool insideResult = false;

                            foreach (var iSearchResult in m_SearchResultRenderer.CurrentResults)
                            {
                                if (editorView.Offset >= iSearchResult.StartOffset && editorView.Offset <= iSearchResult.EndOffset)
                                {
                                    insideResult = true;
                                    break;
                                }
                            }

                            if (!insideResult && editorView.CurrentGlobalSearchResults != null)
                            {
                                editorView.CurrentGlobalSearchResults = null;
                            }
                        }, nameof(CodeEditorView.Offset))
                });

                // Moves the caret to the mouse position; used only for right clicks.
                Action updateCaret = delegate ()
                {
                    var pos = editor.GetPositionFromPoint(Mouse.GetPosition(editor));
                    if (pos != null)
                        editor.TextArea.Caret.Position = pos.Value;
                };

                Action updateLocation = delegate ()
                {
                    // The position update is queued through RecompilationManager rather than run
                    // inside the event.
                    RecompilationManager.Current.EnqueueOrRunActionPost(() => UpdatePosition(editor, editorView));
                };

                MouseButtonEventHandler editor_MouseDownHandler =
                    (sender, args) =>
                    {
                        if (args.RightButton == MouseButtonState.Pressed)
                        {
                            updateCaret();
                        }
                        updateLocation();
                    };

                KeyEventHandler editor_KeyDownHandler =
                    (sender, args) =>
                    {
                        // Deleting text marks completion data as needing recompilation and clears
                        // foldings until a new compilation unit rebuilds them.
                        if (args.Key == Key.Delete || args.Key == Key.Back)
                        {
                            Completion.SetNeedsRecompilation();
                            if (foldingManager != null && foldingStrategy != null)
                                foldingStrategy.ClearFolding(foldingManager);
                        }
                    };
				
				// Reset only inside the queued action, so characters typed while it waits are not
				// passed to HandleKeyPress.
				bool completionIssued = false;
                TextCompositionEventHandler editor_TextEnteredHandler =
                    (sender, args) =>
                    {
                        if (!EditingModes.Default.IsCurrent() || lockingObject.IsLocked)
                            return;

                        if (args.Text != null && args.Text.Length > 0)
                        {
                            // do only one completion at one time (low performance workaround)
                            if (completionIssued)
                                return;
                            completionIssued = true;
                            RecompilationManager.Current.EnqueueOrRunActionPost(
                                () =>
                                {
                                    // Only the first character of the entered text reaches
                                    // completion.
                                    Completion.HandleKeyPress(editor, editorView, args.Text[0]);
                                    completionIssued = false;
                                });
                        }
                    };

                // Delay in milliseconds (15 seconds) between the last qualifying key release and
                // the recompile.
                int timeoutIssueRecompile = 15000;
                KeyEventHandler editor_KeyUpHandler =
                    (sender, args) =>
                    {
                        // Navigation keys only push back a timer that is already running; any
                        // other key also starts one when none exists. Example: a typed key at 0 s
                        // and an arrow key at 10 s move the recompile to 25 s.
                        switch (args.Key)
                        {
                            case Key.Left:
                            case Key.Up:
                            case Key.Right:
                            case Key.Down:
                            case Key.Next:
                            case Key.Prior:
                            case Key.Home:
                            case Key.End:
                                if (m_IssueRecompileTimer != null)
                                    m_IssueRecompileTimer.Change(timeoutIssueRecompile, Timeout.Infinite);
                                break;
                            default:
                                if (m_IssueRecompileTimer != null)
                                    m_IssueRecompileTimer.Change(timeoutIssueRecompile, Timeout.Infinite);
                                else
                                    m_IssueRecompileTimer = new Timer(
                                        state =>
                                        {
                                            // System.Threading.Timer runs this on a thread-pool
                                            // thread; it recompiles the project captured for this
                                            // editor and clears the field so the next edit starts
                                            // a new timer.
                                            RecompilationManager.Current.IssueRecompile(project);
                                            m_IssueRecompileTimer = null;
                                        }, null, timeoutIssueRecompile, Timeout.Infinite);
                                break;
                        }
                    };

                IDisposable eventSubscriptions;
                if (StEditorSettingsProperties.EnableFolding.Get(SettingsService.Current.Settings))
                {
                    // Each editor keeps its own subscription, which its own teardown disposes.
                    eventSubscriptions =
                        editorView.WrappedItem.Parent
                            .AddPropertyChangedHandler(item =>
                            {
                                // Folding is rebuilt on the UI context with Send, and only when
                                // both folding objects exist and the new compilation unit is not
                                // null.
                                GlobalContext.UIContext.Send(state =>
                                {
                                    if (foldingStrategy != null && foldingManager != null)
                                    {
                                        if (CompilationProperties.CompilationUnitProperty.Get(item) != null)
                                        {
                                            foldingStrategy.UpdateFoldings(foldingManager,
                                                editor.Document,
                                                editorView.WrappedItem.AstRoot);
                                        }
                                    }
                                }, null);
                            }, CompilationProperties.CompilationUnitProperty.Name);
                }
                else
                {
                    eventSubscriptions = null;
                }

                // Every caret move queues a position update for the view.
                EventHandler caret_PositionChanged = (s, e) =>
                {
                    updateLocation();
                };

                bookmarkMargin.AddHandler(Mouse.MouseDownEvent, bookmarks_MouseDownHandler);
                // Registered for already-handled events too, so these handlers run even when the
                // editor consumed the key.
                editor.AddHandler(Keyboard.KeyDownEvent, editor_KeyDownHandler, true);
                editor.AddHandler(Keyboard.KeyUpEvent, editor_KeyUpHandler, true);

                editor.AddHandler(Mouse.PreviewMouseDownEvent, editor_MouseDownHandler, true);

                editor.TextArea.TextEntered += editor_TextEnteredHandler;
                editor.TextArea.Caret.PositionChanged += caret_PositionChanged;

                CommandBinding deleteLineBinding;
                // AvalonEdit binds DeleteLine to Ctrl+D; removing that binding leaves the gesture
                // to CtrlDDuplicate.
                TryRemoveBinding(AvalonEditCommands.DeleteLine, editor, editorView, out deleteLineBinding);

                // Each helper returns an IDisposable; they are combined so teardown removes all
                // six registrations at once.
                var completionTriggers = new[]
                {
                    AddGestureCompleteAndInsert(editor, editorView, '.'),
                    AddGestureCompleteAndInsert(editor, editorView, '('),
                    AddGestureComplete(CtrlSpaceCompletion, editor, editorView),
                    AddGestureDuplicate(CtrlDDuplicate, editor, editorView),
                    AddGestureComment(CtrlKComment, editor, editorView),
                    AddGestureUncomment(CtrlShiftKUncomment, editor, editorView)
                }.ToDisposable();

                // Adds Ctrl+F style search handling to the default input handler, and also to the
                // active handler when that is a default input handler.
                editor.TextArea.DefaultInputHandler.NestedInputHandlers.Add(
                    new SearchAndReplaceInputHandler(editor.TextArea));

                if (editor.TextArea.ActiveInputHandler is TextAreaDefaultInputHandler)
                {
                    (editor.TextArea.ActiveInputHandler as TextAreaDefaultInputHandler).NestedInputHandlers.Add(
                        new SearchAndReplaceInputHandler(editor.TextArea));
                }


                //Can be called when loading project.
                GlobalContext.UIContext.PostInContext(_ => SyncCaretWithView(editor, editorView), null);

                // Read-only state is recomputed on editing mode changes and on lock changes, the
                // latter through the editor's dispatcher at Send priority.
                var subscriptions = new[]
                {
                    ApplicationEvents.EditingModeChangedEvent.Subscribe(
                        _ => { editor.IsReadOnly = !EditingModes.Default.IsCurrent() || lockingObject.IsLocked; }), //Invoke in writable tab may cause freezes, so unity it.
                    lockingObject.AddPropertyChangedHandler(_ => editor.Dispatcher.Invoke(
                            () => editor.IsReadOnly = !EditingModes.Default.IsCurrent() || lockingObject.IsLocked,
                            DispatcherPriority.Send),
                        nameof(LockingObject.IsLocked))
                }.ToDisposable();

                // Teardown delegate returned to the adapter infrastructure; it disposes the
                // subscriptions, removes the listed handlers and uninstalls folding.
                return () =>
                {
                    bookmarksSubscription.Dispose();
                    globalSearchResultsSubscription.Dispose();

                    bookmarkMargin.RemoveHandler(Mouse.MouseDownEvent, bookmarks_MouseDownHandler);
                    editor.RemoveHandler(Keyboard.KeyDownEvent, editor_KeyDownHandler);
                    editor.RemoveHandler(Mouse.PreviewMouseDownEvent, editor_MouseDownHandler);

                    if (foldingManager != null)
                        FoldingManager.Uninstall(foldingManager);

                    completionTriggers.Dispose();
                    subscriptions.Dispose();
                    if (eventSubscriptions != null)
                        eventSubscriptions.Dispose();

                    // Disposes every element generator on the text view that implements
                    // IDisposable.
                    editor.TextArea.TextView.ElementGenerators.OfType<IDisposable>().ToDisposable().Dispose();
                    editor.TextArea.TextEntered -= editor_TextEnteredHandler;
                    editor.TextArea.Caret.PositionChanged -= caret_PositionChanged;
                };
            });

        /// <summary>
        /// The adapter list exposed to callers, holding only the editor adapter.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> Adapters = new[]
        {
            AvalonDockCarretAdapter
        };

        #endregion Fields
    }
}
