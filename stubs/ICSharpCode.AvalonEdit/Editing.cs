// Stand-in for AvalonEdit's editing layer (ICSharpCode.AvalonEdit, .Editing), written from the SharkPLC
// IDE's callers: the TextEditor control over a TextArea holding the document, the caret (offset,
// line/column, moved by edits), the selection, typed text input (replacing the selection), input
// handlers with their command bindings, margins. No text is drawn: the view side is in Rendering.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
	public class TextEditorOptions : System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public int IndentationSize { get; set; } = 4;
		public bool ConvertTabsToSpaces { get; set; }
		public string IndentationString => ConvertTabsToSpaces ? new string(' ', IndentationSize) : "\t";
		public bool ShowTabs { get; set; }
		public bool ShowSpaces { get; set; }
		public bool ShowEndOfLine { get; set; }
		public bool ShowBoxForControlCharacters { get; set; } = true;
		public bool EnableHyperlinks { get; set; } = true;
		public bool EnableEmailHyperlinks { get; set; } = true;
		public bool RequireControlModifierForHyperlinkClick { get; set; } = true;
		public bool CutCopyWholeLine { get; set; } = true;
		public bool AllowScrollBelowDocument { get; set; }
		public bool HighlightCurrentLine { get; set; }
		public bool EnableRectangularSelection { get; set; } = true;
		public bool EnableTextDragDrop { get; set; } = true;
		/// <summary>
		/// No setter here calls OnPropertyChanged, so PropertyChanged never fires in this stub,
		/// unlike AvalonEdit, whose option setters raise it when a value changes.
		/// </summary>
		protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
	}

	/// <summary>The editor control: a TextArea showing a TextDocument.</summary>
	public class TextEditor : Control, ITextEditorComponent, IServiceProvider
	{
		public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(TextDocument), typeof(TextEditor), new FrameworkPropertyMetadata(null, OnDocumentChanged));
		/// <summary>
		/// SyntaxHighlighting has no change callback in this stub, so setting it only stores the
		/// definition, whereas AvalonEdit's TextEditor also installs a colorizer from it so the
		/// text gets highlighted.
		/// </summary>
		public static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register("SyntaxHighlighting", typeof(IHighlightingDefinition), typeof(TextEditor));
		/// <summary>
		/// IsReadOnly has no change callback here, so it never blocks typing or editing in this
		/// stub; in AvalonEdit, setting it swaps the text area's read-only section provider so that
		/// the whole document refuses changes.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextEditor), new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register("Options", typeof(TextEditorOptions), typeof(TextEditor), new FrameworkPropertyMetadata(null, OnOptionsChanged));
		/// <summary>
		/// ShowLineNumbers only stores the flag in this stub; AvalonEdit adds or removes a line
		/// number margin in the text area's left margins when it changes.
		/// </summary>
		public static readonly DependencyProperty ShowLineNumbersProperty = DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor));
		public static readonly DependencyProperty WordWrapProperty = DependencyProperty.Register("WordWrap", typeof(bool), typeof(TextEditor));

		public TextEditor() : this(new TextArea()) { }
		protected TextEditor(TextArea textArea)
		{
			TextArea = textArea ?? throw new ArgumentNullException(nameof(textArea));
			Options = textArea.Options;
			Document = new TextDocument();
		}

		public TextArea TextArea { get; }
		public TextDocument Document
		{
			get { return (TextDocument)GetValue(DocumentProperty); }
			set { SetValue(DocumentProperty, value); }
		}
		static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var editor = (TextEditor)d;
			if (e.OldValue is TextDocument oldDoc) oldDoc.TextChanged -= editor.OnDocumentTextChanged;
			if (e.NewValue is TextDocument newDoc) newDoc.TextChanged += editor.OnDocumentTextChanged;
			editor.TextArea.Document = (TextDocument)e.NewValue;
			editor.DocumentChanged?.Invoke(editor, EventArgs.Empty);
		}
		public event EventHandler DocumentChanged;

		public TextEditorOptions Options
		{
			get { return (TextEditorOptions)GetValue(OptionsProperty); }
			set { SetValue(OptionsProperty, value); }
		}
		static void OnOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TextEditor)d).TextArea.Options = (TextEditorOptions)e.NewValue;
		}

		public IHighlightingDefinition SyntaxHighlighting
		{
			get { return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty); }
			set { SetValue(SyntaxHighlightingProperty, value); }
		}
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}
		public bool ShowLineNumbers
		{
			get { return (bool)GetValue(ShowLineNumbersProperty); }
			set { SetValue(ShowLineNumbersProperty, value); }
		}
		public bool WordWrap
		{
			get { return (bool)GetValue(WordWrapProperty); }
			set { SetValue(WordWrapProperty, value); }
		}

		public string Text
		{
			get { return Document?.Text ?? string.Empty; }
			set
			{
				var doc = Document ?? (Document = new TextDocument());
				doc.Text = value;
				CaretOffset = 0;
			}
		}
		public int CaretOffset
		{
			get { return TextArea.Caret.Offset; }
			set { TextArea.Caret.Offset = value; }
		}
		public int SelectionStart => TextArea.Selection.IsEmpty ? CaretOffset : TextArea.Selection.SurroundingSegment.Offset;
		public int SelectionLength => TextArea.Selection.IsEmpty ? 0 : TextArea.Selection.SurroundingSegment.Length;
		public string SelectedText => TextArea.Selection.GetText();
		public void Select(int start, int length) => TextArea.Selection = Selection.Create(TextArea, start, start + length);

		public void ScrollToLine(int line) => ScrollTo(line, -1);
		/// <summary>
		/// This stub ignores the column argument and only sets the text view's line, whereas
		/// AvalonEdit scrolls the view both vertically and horizontally to bring the given position
		/// into view.
		/// </summary>
		public void ScrollTo(int line, int column) => TextArea.TextView.ScrolledToLine = line;
		public TextViewPosition? GetPositionFromPoint(Point point) => TextArea.TextView.GetPosition(point);

		public bool CanUndo => Document?.UndoStack.CanUndo ?? false;
		public bool CanRedo => Document?.UndoStack.CanRedo ?? false;
		public bool Undo() => Document != null && Document.UndoStack.Undo();
		public bool Redo() => Document != null && Document.UndoStack.Redo();
		public void Clear() => Text = string.Empty;
		public void SelectAll() => TextArea.Selection = Selection.Create(TextArea, 0, Document.TextLength);

		/// <summary>Raised when the document's text changed (after an update finished).</summary>
		public event EventHandler TextChanged;
		protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);
		void OnDocumentTextChanged(object sender, EventArgs e) => OnTextChanged(e);

		public void ScrollToEnd() => TextArea.TextView.ScrolledToLine = Document?.LineCount ?? 1;
		public void ScrollToHome() => TextArea.TextView.ScrolledToLine = 1;

		public object GetService(Type serviceType) => TextArea.GetService(serviceType);
	}

	public interface ITextEditorComponent : IServiceProvider
	{
	}

	public static class AvalonEditCommands
	{
		public static readonly RoutedCommand DeleteLine = new RoutedCommand("DeleteLine", typeof(TextEditor), new InputGestureCollection { new KeyGesture(Key.D, ModifierKeys.Control) });
		public static readonly RoutedCommand RemoveLeadingWhitespace = new RoutedCommand("RemoveLeadingWhitespace", typeof(TextEditor));
		public static readonly RoutedCommand RemoveTrailingWhitespace = new RoutedCommand("RemoveTrailingWhitespace", typeof(TextEditor));
		public static readonly RoutedCommand IndentSelection = new RoutedCommand("IndentSelection", typeof(TextEditor));
	}
}

namespace ICSharpCode.AvalonEdit
{
	/// <summary>A place in the document: line and column (1-based) and, past the line end, a visual column.</summary>
	public struct TextViewPosition
	{
		public TextViewPosition(int line, int column, int visualColumn) { Line = line; Column = column; VisualColumn = visualColumn; IsAtEndOfLine = false; }
		public TextViewPosition(int line, int column) : this(line, column, -1) { }
		public TextViewPosition(TextLocation location, int visualColumn) : this(location.Line, location.Column, visualColumn) { }
		public TextViewPosition(TextLocation location) : this(location.Line, location.Column, -1) { }
		public int Line { get; set; }
		public int Column { get; set; }
		public int VisualColumn { get; set; }
		public bool IsAtEndOfLine { get; set; }
		public TextLocation Location
		{
			get { return new TextLocation(Line, Column); }
			set { Line = value.Line; Column = value.Column; }
		}
	}
}

namespace ICSharpCode.AvalonEdit.Editing
{
	/// <summary>The caret: an offset in the TextArea's document that follows the document's changes.</summary>
	public sealed class Caret
	{
		readonly TextArea textArea;
		TextViewPosition position = new TextViewPosition(1, 1);
		internal Caret(TextArea textArea) { this.textArea = textArea; }

		public event EventHandler PositionChanged;

		public TextViewPosition Position
		{
			get { return position; }
			set
			{
				var doc = textArea.Document;
				if (doc != null)
				{
					// clamp to the document
					int line = Math.Max(1, Math.Min(value.Line, doc.LineCount));
					var l = doc.GetLineByNumber(line);
					int column = Math.Max(1, Math.Min(value.Column, l.Length + 1));
					value = new TextViewPosition(line, column, value.VisualColumn);
				}
				if (position.Line != value.Line || position.Column != value.Column || position.VisualColumn != value.VisualColumn)
				{
					position = value;
					PositionChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
		public TextLocation Location
		{
			get { return position.Location; }
			set { Position = new TextViewPosition(value); }
		}
		public int Line
		{
			get { return position.Line; }
			set { Position = new TextViewPosition(value, position.Column); }
		}
		public int Column
		{
			get { return position.Column; }
			set { Position = new TextViewPosition(position.Line, value); }
		}
		public int VisualColumn => position.VisualColumn;
		public int Offset
		{
			get
			{
				var doc = textArea.Document;
				return doc == null ? 0 : doc.GetOffset(position.Line, position.Column);
			}
			set
			{
				var doc = textArea.Document;
				if (doc == null) return;
				Position = new TextViewPosition(doc.GetLocation(Math.Max(0, Math.Min(value, doc.TextLength))));
			}
		}
		public void BringCaretToView() => textArea.TextView.ScrolledToLine = position.Line;
		/// <summary>
		/// Show and Hide have empty bodies in this stub; in AvalonEdit they make the caret visible
		/// or hide it.
		/// </summary>
		public void Show() { }
		public void Hide() { }
		internal void OnDocumentChanging(DocumentChangeEventArgs e, out int newOffset)
		{
			newOffset = e.GetNewOffset(Offset);
			// text inserted at the caret moves it behind the insertion, as typing does
			if (Offset == e.Offset && e.RemovalLength == 0 && e.InsertionLength > 0) newOffset = e.Offset + e.InsertionLength;
		}
	}

	/// <summary>A selection in the TextArea; empty, or one segment between two offsets.</summary>
	public abstract class Selection
	{
		protected readonly TextArea textArea;
		protected Selection(TextArea textArea) { this.textArea = textArea ?? throw new ArgumentNullException(nameof(textArea)); }

		public static Selection Create(TextArea textArea, int startOffset, int endOffset)
		{
			if (startOffset == endOffset) return new EmptySelection(textArea);
			return new SimpleSelection(textArea, startOffset, endOffset);
		}
		public static Selection Create(TextArea textArea, ISegment segment) => Create(textArea, segment.Offset, segment.EndOffset);

		public abstract bool IsEmpty { get; }
		public abstract ISegment SurroundingSegment { get; }
		public abstract IEnumerable<ISegment> Segments { get; }
		// where the selection starts (its anchor) and ends (the caret's side); not ordered
		public abstract TextViewPosition StartPosition { get; }
		public abstract TextViewPosition EndPosition { get; }
		protected TextViewPosition PositionOf(int offset) => new TextViewPosition(textArea.Document.GetLocation(offset));
		public virtual int Length => IsEmpty ? 0 : SurroundingSegment.Length;
		public bool IsMultiline => !IsEmpty && textArea.Document.GetLineByOffset(SurroundingSegment.Offset) != textArea.Document.GetLineByOffset(SurroundingSegment.EndOffset);
		public virtual string GetText() => IsEmpty ? string.Empty : textArea.Document.GetText(SurroundingSegment);
		public virtual void ReplaceSelectionWithText(string newText)
		{
			var doc = textArea.Document;
			if (IsEmpty)
			{
				doc.Insert(textArea.Caret.Offset, newText);
				return;
			}
			var seg = SurroundingSegment;
			doc.Replace(seg.Offset, seg.Length, newText);
			textArea.Caret.Offset = seg.Offset + newText.Length;
			textArea.ClearSelection();
		}
		public virtual bool Contains(int offset) => !IsEmpty && SurroundingSegment.Offset <= offset && offset <= SurroundingSegment.EndOffset;
	}

	sealed class EmptySelection : Selection
	{
		public EmptySelection(TextArea textArea) : base(textArea) { }
		public override bool IsEmpty => true;
		public override ISegment SurroundingSegment => null;
		public override IEnumerable<ISegment> Segments => Enumerable.Empty<ISegment>();
		public override TextViewPosition StartPosition => textArea.Caret.Position;
		public override TextViewPosition EndPosition => textArea.Caret.Position;
	}

	public sealed class SimpleSelection : Selection
	{
		readonly int start, end;
		internal SimpleSelection(TextArea textArea, int start, int end) : base(textArea) { this.start = start; this.end = end; }
		public override bool IsEmpty => start == end;
		public override ISegment SurroundingSegment => new TextSegment { StartOffset = Math.Min(start, end), EndOffset = Math.Max(start, end) };
		public override IEnumerable<ISegment> Segments { get { yield return SurroundingSegment; } }
		public override TextViewPosition StartPosition => PositionOf(start);
		public override TextViewPosition EndPosition => PositionOf(end);
	}

	public class TextEventArgs : EventArgs
	{
		public TextEventArgs(string text) { Text = text; }
		public string Text { get; }
	}

	/// <summary>Input handlers: command and input bindings attached to a TextArea while active.</summary>
	public interface ITextAreaInputHandler
	{
		TextArea TextArea { get; }
		void Attach();
		void Detach();
	}

	public class TextAreaInputHandler : ITextAreaInputHandler
	{
		readonly ObservableCollection<CommandBinding> commandBindings = new ObservableCollection<CommandBinding>();
		readonly ObservableCollection<InputBinding> inputBindings = new ObservableCollection<InputBinding>();
		readonly ObservableCollection<ITextAreaInputHandler> nestedInputHandlers = new ObservableCollection<ITextAreaInputHandler>();
		bool attached;

		public TextAreaInputHandler(TextArea textArea)
		{
			TextArea = textArea ?? throw new ArgumentNullException(nameof(textArea));
			// while attached, bindings and nested handlers added or removed take effect at once
			commandBindings.CollectionChanged += (s, e) =>
			{
				if (!attached) return;
				if (e.OldItems != null) foreach (CommandBinding b in e.OldItems) TextArea.CommandBindings.Remove(b);
				if (e.NewItems != null) foreach (CommandBinding b in e.NewItems) TextArea.CommandBindings.Add(b);
			};
			inputBindings.CollectionChanged += (s, e) =>
			{
				if (!attached) return;
				if (e.OldItems != null) foreach (InputBinding b in e.OldItems) TextArea.InputBindings.Remove(b);
				if (e.NewItems != null) foreach (InputBinding b in e.NewItems) TextArea.InputBindings.Add(b);
			};
			nestedInputHandlers.CollectionChanged += (s, e) =>
			{
				if (!attached) return;
				if (e.OldItems != null) foreach (ITextAreaInputHandler h in e.OldItems) h.Detach();
				if (e.NewItems != null) foreach (ITextAreaInputHandler h in e.NewItems) h.Attach();
			};
		}
		public TextArea TextArea { get; }
		public ICollection<CommandBinding> CommandBindings => commandBindings;
		public ICollection<InputBinding> InputBindings => inputBindings;
		public ICollection<ITextAreaInputHandler> NestedInputHandlers => nestedInputHandlers;
		public bool IsAttached => attached;

		public virtual void Attach()
		{
			attached = true;
			TextArea.CommandBindings.AddRange(commandBindings.ToList());
			TextArea.InputBindings.AddRange(inputBindings.ToList());
			foreach (var h in nestedInputHandlers) h.Attach();
		}
		public virtual void Detach()
		{
			attached = false;
			foreach (var b in commandBindings) TextArea.CommandBindings.Remove(b);
			foreach (var b in inputBindings) TextArea.InputBindings.Remove(b);
			foreach (var h in nestedInputHandlers) h.Detach();
		}
	}

	/// <summary>The default handler: the editing commands (undo/redo, delete line, …) as command bindings.</summary>
	public class TextAreaDefaultInputHandler : TextAreaInputHandler
	{
		public TextAreaDefaultInputHandler(TextArea textArea) : base(textArea)
		{
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => { textArea.Document?.UndoStack.Undo(); e.Handled = true; }, (s, e) => { e.CanExecute = textArea.Document?.UndoStack.CanUndo ?? false; e.Handled = true; }));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => { textArea.Document?.UndoStack.Redo(); e.Handled = true; }, (s, e) => { e.CanExecute = textArea.Document?.UndoStack.CanRedo ?? false; e.Handled = true; }));
			CommandBindings.Add(new CommandBinding(AvalonEditCommands.DeleteLine, (s, e) =>
			{
				var doc = textArea.Document;
				var line = doc.GetLineByNumber(textArea.Caret.Line);
				doc.Remove(line.Offset, line.TotalLength);
				e.Handled = true;
			}));
		}
	}

	public interface IReadOnlySectionProvider
	{
		bool CanInsert(int offset);
		IEnumerable<ISegment> GetDeletableSegments(ISegment segment);
	}

	sealed class NoReadOnlySections : IReadOnlySectionProvider
	{
		public static readonly NoReadOnlySections Instance = new NoReadOnlySections();
		public bool CanInsert(int offset) => true;
		public IEnumerable<ISegment> GetDeletableSegments(ISegment segment) { yield return segment; }
	}

	/// <summary>The editing area: document, caret, selection, text view, margins, text input.</summary>
	public class TextArea : Control, IServiceProvider
	{
		TextDocument document;
		Selection selection;
		ITextAreaInputHandler activeInputHandler;
		readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public TextArea()
		{
			TextView = new TextView();
			Caret = new Caret(this);
			selection = new EmptySelection(this);
			Options = new TextEditorOptions();
			LeftMargins = new ObservableCollection<UIElement>();
			ReadOnlySectionProvider = NoReadOnlySections.Instance;
			DefaultInputHandler = new TextAreaDefaultInputHandler(this);
			ActiveInputHandler = DefaultInputHandler;
			services[typeof(TextArea)] = this;
			services[typeof(TextView)] = TextView;
		}

		public TextView TextView { get; }
		public Caret Caret { get; }
		public TextEditorOptions Options { get; set; }
		public ObservableCollection<UIElement> LeftMargins { get; }
		public IReadOnlySectionProvider ReadOnlySectionProvider { get; set; }
		public TextAreaDefaultInputHandler DefaultInputHandler { get; }
		public bool OverstrikeMode { get; set; }

		public TextDocument Document
		{
			get { return document; }
			set
			{
				if (document == value) return;
				if (document != null) document.Changing -= OnDocumentChanging;
				if (document != null) document.Changed -= OnDocumentChanged;
				document = value;
				if (document != null) document.Changing += OnDocumentChanging;
				if (document != null) document.Changed += OnDocumentChanged;
				TextView.Document = value;
				ClearSelection();
				Caret.Position = new TextViewPosition(1, 1);
				DocumentChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public event EventHandler DocumentChanged;

		int caretAfterChange = -1;
		void OnDocumentChanging(object sender, DocumentChangeEventArgs e) { Caret.OnDocumentChanging(e, out caretAfterChange); }
		void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
		{
			if (caretAfterChange >= 0) Caret.Offset = caretAfterChange;
			caretAfterChange = -1;
		}

		public Selection Selection
		{
			get { return selection; }
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				selection = value;
				SelectionChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public event EventHandler SelectionChanged;
		public void ClearSelection() => Selection = new EmptySelection(this);

		public ITextAreaInputHandler ActiveInputHandler
		{
			get { return activeInputHandler; }
			set
			{
				if (value != null && value.TextArea != this) throw new ArgumentException("The input handler was created for another text area.");
				activeInputHandler?.Detach();
				activeInputHandler = value;
				value?.Attach();
				ActiveInputHandlerChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public event EventHandler ActiveInputHandlerChanged;

		public event TextCompositionEventHandler TextEntering;
		public event TextCompositionEventHandler TextEntered;

		/// <summary>Types <paramref name="text"/> at the caret, replacing the selection: what a key press does.</summary>
		public void PerformTextInput(string text)
		{
			if (document == null) throw new InvalidOperationException("No document.");
			if (string.IsNullOrEmpty(text)) return;
			var composition = new TextComposition(InputManager.Current, this, text);
			var args = new TextCompositionEventArgs(Keyboard.PrimaryDevice, composition) { RoutedEvent = TextInputEvent };
			TextEntering?.Invoke(this, args);
			if (args.Handled) return;
			var newLine = "\n";
			if (text == "\n" || text == "\r" || text == "\r\n")
			{
				var line = document.GetLineByNumber(Caret.Line);
				if (line.DelimiterLength > 0) newLine = document.GetText(line.EndOffset, line.DelimiterLength);
				text = newLine;
			}
			document.BeginUpdate();
			try
			{
				if (selection.IsEmpty)
				{
					int offset = Caret.Offset;
					if (ReadOnlySectionProvider.CanInsert(offset)) document.Insert(offset, text);
				}
				else
				{
					selection.ReplaceSelectionWithText(text);
				}
			}
			finally { document.EndUpdate(); }
			TextEntered?.Invoke(this, args);
		}

		public object GetService(Type serviceType)
		{
			object s;
			if (services.TryGetValue(serviceType, out s)) return s;
			return TextView.GetService(serviceType);
		}
	}

	/// <summary>A margin left of the text: it knows the text view and the document.</summary>
	public abstract class AbstractMargin : FrameworkElement, ITextViewConnect
	{
		public static readonly DependencyProperty TextViewProperty = DependencyProperty.Register("TextView", typeof(TextView), typeof(AbstractMargin), new FrameworkPropertyMetadata(OnTextViewChanged));

		public TextView TextView
		{
			get { return (TextView)GetValue(TextViewProperty); }
			set { SetValue(TextViewProperty, value); }
		}
		public TextDocument Document { get; private set; }

		static void OnTextViewChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
			((AbstractMargin)dp).OnTextViewChanged((TextView)e.OldValue, (TextView)e.NewValue);
		}

		protected virtual void OnTextViewChanged(TextView oldTextView, TextView newTextView)
		{
			if (oldTextView != null) oldTextView.DocumentChanged -= TextViewDocumentChanged;
			if (newTextView != null) newTextView.DocumentChanged += TextViewDocumentChanged;
			TextViewDocumentChanged(null, null);
		}

		void TextViewDocumentChanged(object sender, EventArgs e) => OnDocumentChanged(Document, TextView?.Document);

		protected virtual void OnDocumentChanged(TextDocument oldDocument, TextDocument newDocument) { Document = newDocument; }

		void ITextViewConnect.AddToTextView(TextView textView) { TextView = textView; }
		void ITextViewConnect.RemoveFromTextView(TextView textView) { if (TextView == textView) TextView = null; }
	}
}

namespace ICSharpCode.AvalonEdit.Utils
{
	// imported by the IDE's files; nothing of it is used
	internal static class NamespaceMarker { }
}
