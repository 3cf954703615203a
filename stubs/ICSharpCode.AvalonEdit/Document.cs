// Stand-in for AvalonEdit's text model (ICSharpCode.AvalonEdit.Document), written from the SharkPLC IDE's
// callers (the ST editor 337): a document of text with its lines, offsets and locations, anchors that
// follow edits, grouped undo/redo, snapshots and change events. Plain data structures (the text is a
// StringBuilder, the lines are rebuilt after each change), not AvalonEdit's rope and line tree.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Documents;

namespace ICSharpCode.AvalonEdit.Document
{
	public interface ISegment
	{
		int Offset { get; }
		int Length { get; }
		int EndOffset { get; }
	}

	public interface ITextSource
	{
		string Text { get; }
		int TextLength { get; }
		char GetCharAt(int offset);
		string GetText(int offset, int length);
		string GetText(ISegment segment);
		ITextSource CreateSnapshot();
		int IndexOf(string searchText, int startIndex, int count, StringComparison comparisonType);
	}

	/// <summary>An immutable text.</summary>
	public class StringTextSource : ITextSource
	{
		public static readonly StringTextSource Empty = new StringTextSource(string.Empty);
		readonly string text;
		public StringTextSource(string text) { this.text = text ?? throw new ArgumentNullException(nameof(text)); }
		public string Text => text;
		public int TextLength => text.Length;
		public char GetCharAt(int offset) => text[offset];
		public string GetText(int offset, int length) => text.Substring(offset, length);
		public string GetText(ISegment segment) => text.Substring(segment.Offset, segment.Length);
		public ITextSource CreateSnapshot() => this;
		public int IndexOf(string searchText, int startIndex, int count, StringComparison comparisonType) => text.IndexOf(searchText, startIndex, count, comparisonType);
		public override string ToString() => text;
	}

	public struct TextLocation : IComparable<TextLocation>, IEquatable<TextLocation>
	{
		public static readonly TextLocation Empty = new TextLocation(0, 0);
		public TextLocation(int line, int column) { Line = line; Column = column; }
		public int Line { get; }
		public int Column { get; }
		public bool IsEmpty => Line <= 0 && Column <= 0;
		public int CompareTo(TextLocation other) => Line != other.Line ? Line.CompareTo(other.Line) : Column.CompareTo(other.Column);
		public bool Equals(TextLocation other) => Line == other.Line && Column == other.Column;
		public override bool Equals(object obj) => obj is TextLocation l && Equals(l);
		public override int GetHashCode() => unchecked(Line * 397 ^ Column);
		public static bool operator ==(TextLocation a, TextLocation b) => a.Equals(b);
		public static bool operator !=(TextLocation a, TextLocation b) => !a.Equals(b);
		public override string ToString() => string.Format("(Line {0}, Col {1})", Line, Column);
	}

	/// <summary>A segment whose bounds can be set; the base of search results.</summary>
	public class TextSegment : ISegment
	{
		public int StartOffset { get; set; }
		public int Length { get; set; }
		public int EndOffset
		{
			get { return StartOffset + Length; }
			set { Length = value - StartOffset; }
		}
		int ISegment.Offset => StartOffset;
		public override string ToString() => "[TextSegment Start=" + StartOffset + " Length=" + Length + "]";
	}

	/// <summary>Segments kept ordered by start offset.</summary>
	public class TextSegmentCollection<T> : ICollection<T> where T : TextSegment
	{
		/// <summary>
		/// Segments are sorted only when they are added, and their offsets never follow document
		/// edits in this stub. AvalonEdit's TextSegmentCollection, when connected to a document,
		/// moves its segments with each change and keeps them in order.
		/// </summary>
		readonly List<T> items = new List<T>();
		public int Count => items.Count;
		public bool IsReadOnly => false;
		public T FirstSegment => items.Count == 0 ? null : items[0];
		public void Add(T item)
		{
			int i = items.FindIndex(s => s.StartOffset > item.StartOffset);
			if (i < 0) items.Add(item); else items.Insert(i, item);
		}
		public T GetNextSegment(T segment)
		{
			int i = items.IndexOf(segment);
			return i >= 0 && i + 1 < items.Count ? items[i + 1] : null;
		}
		public IEnumerable<T> FindOverlappingSegments(int offset, int length) => items.Where(s => s.StartOffset <= offset + length && s.EndOffset >= offset);
		public IEnumerable<T> FindSegmentsContaining(int offset) => items.Where(s => s.StartOffset <= offset && offset <= s.EndOffset);
		public void Clear() => items.Clear();
		public bool Contains(T item) => items.Contains(item);
		public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
		public bool Remove(T item) => items.Remove(item);
		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
	}

	/// <summary>One line of a document: its start, its length without and with the line break.</summary>
	public sealed class DocumentLine : ISegment
	{
		internal TextDocument document;
		internal DocumentLine(TextDocument document, int number, int offset, int length, int delimiterLength)
		{
			this.document = document;
			LineNumber = number;
			Offset = offset;
			Length = length;
			DelimiterLength = delimiterLength;
		}
		public int LineNumber { get; }
		public int Offset { get; }
		public int Length { get; }
		public int DelimiterLength { get; }
		public int TotalLength => Length + DelimiterLength;
		public int EndOffset => Offset + Length;
		public bool IsDeleted { get; internal set; }
		public DocumentLine NextLine => LineNumber < document.LineCount ? document.GetLineByNumber(LineNumber + 1) : null;
		public DocumentLine PreviousLine => LineNumber > 1 ? document.GetLineByNumber(LineNumber - 1) : null;
		public override string ToString() => "[DocumentLine Number=" + LineNumber + " Offset=" + Offset + " Length=" + Length + "]";
	}

	public enum AnchorMovementType { Default, BeforeInsertion, AfterInsertion }

	/// <summary>A position in a document that moves with the text inserted or removed before it.</summary>
	public sealed class TextAnchor : ITextAnchor
	{
		readonly TextDocument document;
		int offset;
		internal TextAnchor(TextDocument document, int offset) { this.document = document; this.offset = offset; }
		public TextDocument Document => document;
		public AnchorMovementType MovementType { get; set; }
		public bool SurviveDeletion { get; set; }
		public bool IsDeleted { get; private set; }
		public event EventHandler Deleted;
		public int Offset
		{
			get
			{
				if (IsDeleted) throw new InvalidOperationException("The anchor was deleted.");
				return offset;
			}
		}
		public TextLocation Location => document.GetLocation(Offset);
		public int Line => Location.Line;
		public int Column => Location.Column;

		internal void OnChange(DocumentChangeEventArgs e)
		{
			if (IsDeleted) return;
			// an anchor inside removed text goes with it, unless it survives deletion
			if (e.RemovalLength > 0 && offset > e.Offset && offset < e.Offset + e.RemovalLength && !SurviveDeletion)
			{
				IsDeleted = true;
				Deleted?.Invoke(this, EventArgs.Empty);
				return;
			}
			offset = e.GetNewOffset(offset, MovementType);
		}
		public override string ToString() => "[TextAnchor Offset=" + offset + "]";
	}

	public interface ITextAnchor
	{
		int Offset { get; }
		TextLocation Location { get; }
		bool IsDeleted { get; }
		event EventHandler Deleted;
	}

	public class TextChangeEventArgs : EventArgs
	{
		public TextChangeEventArgs(int offset, string removedText, string insertedText)
		{
			Offset = offset;
			RemovedText = removedText ?? string.Empty;
			InsertedText = insertedText ?? string.Empty;
		}
		public int Offset { get; }
		public string RemovedText { get; }
		public string InsertedText { get; }
		public int RemovalLength => RemovedText.Length;
		public int InsertionLength => InsertedText.Length;
		/// <summary>Where an offset moves: one at the change's start stays before an insertion unless AfterInsertion.</summary>
		public int GetNewOffset(int offset, AnchorMovementType movementType)
		{
			if (offset == Offset && movementType == AnchorMovementType.AfterInsertion && RemovalLength == 0) return offset + InsertionLength;
			if (offset > Offset && offset < Offset + RemovalLength) return movementType == AnchorMovementType.AfterInsertion ? Offset + InsertionLength : Offset;
			return GetNewOffset(offset);
		}
		public int GetNewOffset(int offset)
		{
			if (offset <= Offset) return offset;
			if (offset >= Offset + RemovalLength) return offset + InsertionLength - RemovalLength;
			return Offset;
		}
	}

	public class DocumentChangeEventArgs : TextChangeEventArgs
	{
		public DocumentChangeEventArgs(int offset, string removedText, string insertedText) : base(offset, removedText, insertedText) { }
	}

	/// <summary>Undo/redo of a document's changes; the changes of one update (BeginUpdate..EndUpdate) are one step.</summary>
	public sealed class UndoStack : System.ComponentModel.INotifyPropertyChanged
	{
		readonly List<List<DocumentChangeEventArgs>> undo = new List<List<DocumentChangeEventArgs>>();
		readonly List<List<DocumentChangeEventArgs>> redo = new List<List<DocumentChangeEventArgs>>();
		List<DocumentChangeEventArgs> openGroup;
		int groupDepth;
		internal bool applying;
		int originalFileUndoCount;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public bool CanUndo => undo.Count > 0;
		public bool CanRedo => redo.Count > 0;
		public bool AcceptChanges => !applying;
		/// <summary>
		/// This only compares undo counts. If the user saves, undoes one step and then makes a
		/// different edit, the count returns to the saved one and the file reports as original.
		/// AvalonEdit treats the saved state as unreachable once its redo steps are dropped.
		/// </summary>
		public bool IsOriginalFile => undo.Count == originalFileUndoCount;
		public int SizeLimit { get; set; } = int.MaxValue;
		public void MarkAsOriginalFile() { originalFileUndoCount = undo.Count; }

		public void StartUndoGroup() { if (groupDepth++ == 0) openGroup = new List<DocumentChangeEventArgs>(); }
		public void EndUndoGroup()
		{
			if (groupDepth == 0) throw new InvalidOperationException("There are no open undo groups");
			if (--groupDepth == 0)
			{
				if (openGroup.Count > 0) Push(openGroup);
				openGroup = null;
			}
		}

		internal void Record(DocumentChangeEventArgs change)
		{
			if (applying) return;
			if (openGroup != null) openGroup.Add(change);
			else Push(new List<DocumentChangeEventArgs> { change });
		}

		void Push(List<DocumentChangeEventArgs> group)
		{
			undo.Add(group);
			if (undo.Count > SizeLimit) undo.RemoveAt(0);
			redo.Clear();
			Changed();
		}

		internal TextDocument Document;

		public bool Undo()
		{
			if (!CanUndo) return false;
			var group = undo[undo.Count - 1];
			undo.RemoveAt(undo.Count - 1);
			Apply(group.AsEnumerable().Reverse(), c => Document.ReplaceCore(c.Offset, c.InsertionLength, c.RemovedText));
			redo.Add(group);
			Changed();
			return true;
		}

		public bool Redo()
		{
			if (!CanRedo) return false;
			var group = redo[redo.Count - 1];
			redo.RemoveAt(redo.Count - 1);
			Apply(group, c => Document.ReplaceCore(c.Offset, c.RemovalLength, c.InsertedText));
			undo.Add(group);
			Changed();
			return true;
		}

		void Apply(IEnumerable<DocumentChangeEventArgs> changes, Action<DocumentChangeEventArgs> apply)
		{
			applying = true;
			Document.BeginUpdate();
			try { foreach (var c in changes) apply(c); }
			finally { Document.EndUpdate(); applying = false; }
		}

		public void ClearAll()
		{
			undo.Clear();
			redo.Clear();
			originalFileUndoCount = 0;
			Changed();
		}

		void Changed()
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(CanUndo)));
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(CanRedo)));
		}
	}

	/// <summary>
	/// The editable text: offsets are 0-based, lines and columns 1-based, "\r\n", "\r" and "\n" each end a line.
	/// Changes raise Changing/Changed; BeginUpdate/EndUpdate group changes (UpdateStarted/UpdateFinished, one undo step).
	/// </summary>
	public sealed partial class TextDocument : ITextSource, System.ComponentModel.INotifyPropertyChanged
	{
		readonly StringBuilder text = new StringBuilder();
		List<DocumentLine> lines = new List<DocumentLine>();
		readonly List<WeakReference> anchors = new List<WeakReference>();
		int updateDepth;
		Thread ownerThread = Thread.CurrentThread;
		bool textChangedInUpdate;

		public TextDocument() : this(string.Empty) { }
		public TextDocument(string initialText)
		{
			text.Append(initialText ?? throw new ArgumentNullException(nameof(initialText)));
			UndoStack = new UndoStack { Document = this };
			RebuildLines();
		}
		public TextDocument(IEnumerable<char> initialText) : this(new string(initialText.ToArray())) { }

		public event EventHandler<DocumentChangeEventArgs> Changing;
		public event EventHandler<DocumentChangeEventArgs> Changed;
		public event EventHandler TextChanged;
		public event EventHandler UpdateStarted;
		public event EventHandler UpdateFinished;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public UndoStack UndoStack { get; set; }
		/// <summary>
		/// Setting FileName raises no event in this stub, whereas AvalonEdit raises FileNameChanged
		/// and a PropertyChanged for it.
		/// </summary>
		public string FileName { get; set; }
		/// <summary>
		/// Typed as object in this stub; AvalonEdit's TextDocument.ServiceProvider is an
		/// IServiceProvider.
		/// </summary>
		public object ServiceProvider { get; set; }

		public void SetOwnerThread(Thread newOwner) { ownerThread = newOwner; }

		public string Text
		{
			get { return text.ToString(); }
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				Replace(0, text.Length, value);
				UndoStack.ClearAll();
			}
		}
		public int TextLength => text.Length;
		public int LineCount => lines.Count;
		/// <summary>
		/// This wraps the list that exists at the time of the call, and every change replaces that
		/// list. The returned collection therefore keeps showing the old lines after an edit, while
		/// AvalonEdit's Lines is a live view of the current lines.
		/// </summary>
		public IList<DocumentLine> Lines => new ReadOnlyCollection<DocumentLine>(lines);

		public char GetCharAt(int offset)
		{
			if (offset < 0 || offset >= text.Length) throw new ArgumentOutOfRangeException(nameof(offset), offset, "0 <= offset < " + text.Length);
			return text[offset];
		}
		public string GetText(int offset, int length)
		{
			CheckRange(offset, length);
			return text.ToString(offset, length);
		}
		public string GetText(ISegment segment) => GetText(segment.Offset, segment.Length);
		public int IndexOf(string searchText, int startIndex, int count, StringComparison comparisonType) => Text.IndexOf(searchText, startIndex, count, comparisonType);
		public int IndexOf(char c, int startIndex, int count) => Text.IndexOf(c, startIndex, count);
		public ITextSource CreateSnapshot() => new StringTextSource(Text);
		public System.IO.TextReader CreateReader() => new System.IO.StringReader(Text);
		public ITextSource CreateSnapshot(int offset, int length) => new StringTextSource(GetText(offset, length));

		public DocumentLine GetLineByNumber(int number)
		{
			if (number < 1 || number > lines.Count) throw new ArgumentOutOfRangeException(nameof(number), number, "1 <= number <= " + lines.Count);
			return lines[number - 1];
		}

		public DocumentLine GetLineByOffset(int offset)
		{
			if (offset < 0 || offset > text.Length) throw new ArgumentOutOfRangeException(nameof(offset), offset, "0 <= offset <= " + text.Length);
			// the last line whose start is at or before the offset
			int lo = 0, hi = lines.Count - 1;
			while (lo < hi)
			{
				int mid = (lo + hi + 1) / 2;
				if (lines[mid].Offset <= offset) lo = mid; else hi = mid - 1;
			}
			return lines[lo];
		}

		public int GetOffset(TextLocation location) => GetOffset(location.Line, location.Column);
		public int GetOffset(int line, int column)
		{
			var l = GetLineByNumber(line);
			if (column <= 0) return l.Offset;
			if (column > l.Length) return l.EndOffset;
			return l.Offset + column - 1;
		}
		public TextLocation GetLocation(int offset)
		{
			var line = GetLineByOffset(offset);
			return new TextLocation(line.LineNumber, offset - line.Offset + 1);
		}

		public void Insert(int offset, string text) => Replace(offset, 0, text);
		/// <summary>
		/// The movement type is ignored here. An anchor with Default movement at the insertion
		/// offset stays before the inserted text, whereas AvalonEdit moves such anchors as
		/// defaultAnchorMovementType says.
		/// </summary>
		public void Insert(int offset, string text, AnchorMovementType defaultAnchorMovementType) => Replace(offset, 0, text);
		public void Remove(int offset, int length) => Replace(offset, length, string.Empty);
		public void Remove(ISegment segment) => Replace(segment.Offset, segment.Length, string.Empty);
		public void Replace(ISegment segment, string text) => Replace(segment.Offset, segment.Length, text);
		public void Replace(int offset, int length, string newText)
		{
			VerifyAccess();
			ReplaceCore(offset, length, newText ?? string.Empty);
		}

		internal void ReplaceCore(int offset, int length, string newText)
		{
			CheckRange(offset, length);
			var args = new DocumentChangeEventArgs(offset, text.ToString(offset, length), newText);
			BeginUpdate();
			try
			{
				Changing?.Invoke(this, args);
				text.Remove(offset, length);
				text.Insert(offset, newText);
				int oldLineCount = lines.Count;
				RebuildLines();
				UndoStack.Record(args);
				foreach (var a in anchors.Select(w => w.Target as TextAnchor).Where(a => a != null).ToArray())
					a.OnChange(args);
				anchors.RemoveAll(w => !(w.Target is TextAnchor a) || a.IsDeleted);
				textChangedInUpdate = true;
				Changed?.Invoke(this, args);
				if (oldLineCount != lines.Count) LineCountChanged?.Invoke(this, EventArgs.Empty);
			}
			finally
			{
				EndUpdate();
			}
		}

		public event EventHandler LineCountChanged;

		public TextAnchor CreateAnchor(int offset)
		{
			if (offset < 0 || offset > text.Length) throw new ArgumentOutOfRangeException(nameof(offset));
			var anchor = new TextAnchor(this, offset);
			anchors.Add(new WeakReference(anchor));
			return anchor;
		}

		public bool IsInUpdate => updateDepth > 0;
		public void BeginUpdate()
		{
			VerifyAccess();
			if (updateDepth++ == 0)
			{
				UndoStack.StartUndoGroup();
				UpdateStarted?.Invoke(this, EventArgs.Empty);
			}
			else UndoStack.StartUndoGroup();
		}
		public void EndUpdate()
		{
			if (updateDepth == 0) throw new InvalidOperationException("No update is active.");
			UndoStack.EndUndoGroup();
			if (--updateDepth == 0)
			{
				if (textChangedInUpdate)
				{
					textChangedInUpdate = false;
					TextChanged?.Invoke(this, EventArgs.Empty);
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Text)));
				}
				UpdateFinished?.Invoke(this, EventArgs.Empty);
			}
		}
		public IDisposable RunUpdate()
		{
			BeginUpdate();
			return new EndUpdateOnDispose(this);
		}
		sealed class EndUpdateOnDispose : IDisposable
		{
			TextDocument d;
			public EndUpdateOnDispose(TextDocument d) { this.d = d; }
			public void Dispose() { d?.EndUpdate(); d = null; }
		}

		public void VerifyAccess()
		{
			if (ownerThread != null && Thread.CurrentThread != ownerThread)
				throw new InvalidOperationException("TextDocument can be accessed only from the thread that owns it.");
		}

		void CheckRange(int offset, int length)
		{
			if (offset < 0 || offset > text.Length) throw new ArgumentOutOfRangeException(nameof(offset), offset, "0 <= offset <= " + text.Length);
			if (length < 0 || offset + length > text.Length) throw new ArgumentOutOfRangeException(nameof(length), length, "0 <= length, offset+length <= " + text.Length);
		}

		void RebuildLines()
		{
			// Every change marks all existing lines deleted and builds new DocumentLine objects
			// with fixed offsets, even for lines whose text did not change. AvalonEdit keeps the
			// unaffected line objects and updates their offsets, so only the removed lines report
			// IsDeleted.
			foreach (var l in lines) l.IsDeleted = true;
			var result = new List<DocumentLine>();
			int start = 0, n = text.Length;
			for (int i = 0; i < n; i++)
			{
				char c = text[i];
				if (c == '\r' || c == '\n')
				{
					int delim = c == '\r' && i + 1 < n && text[i + 1] == '\n' ? 2 : 1;
					result.Add(new DocumentLine(this, result.Count + 1, start, i - start, delim));
					i += delim - 1;
					start = i + 1;
				}
			}
			result.Add(new DocumentLine(this, result.Count + 1, start, n - start, 0));
			lines = result;
		}

		public override string ToString() => Text;
	}

	/// <summary>Weak event managers of TextDocument's events (WPF's WeakEventManager pattern).</summary>
	public static class TextDocumentWeakEventManager
	{
		public abstract class DocumentEventManager<TManager> : System.Windows.WeakEventManager where TManager : DocumentEventManager<TManager>, new()
		{
			static TManager CurrentManager
			{
				get
				{
					var manager = (TManager)GetCurrentManager(typeof(TManager));
					if (manager == null)
					{
						manager = new TManager();
						SetCurrentManager(typeof(TManager), manager);
					}
					return manager;
				}
			}
			public static void AddListener(TextDocument source, System.Windows.IWeakEventListener listener) => CurrentManager.ProtectedAddListener(source, listener);
			public static void RemoveListener(TextDocument source, System.Windows.IWeakEventListener listener) => CurrentManager.ProtectedRemoveListener(source, listener);
			protected sealed override void StartListening(object source) => StartListening((TextDocument)source);
			protected sealed override void StopListening(object source) => StopListening((TextDocument)source);
			protected abstract void StartListening(TextDocument source);
			protected abstract void StopListening(TextDocument source);
		}

		public sealed class Changed : DocumentEventManager<Changed>
		{
			protected override void StartListening(TextDocument source) { source.Changed += DeliverEvent; }
			protected override void StopListening(TextDocument source) { source.Changed -= DeliverEvent; }
		}
		public sealed class Changing : DocumentEventManager<Changing>
		{
			protected override void StartListening(TextDocument source) { source.Changing += DeliverEvent; }
			protected override void StopListening(TextDocument source) { source.Changing -= DeliverEvent; }
		}
		public sealed class TextChanged : DocumentEventManager<TextChanged>
		{
			protected override void StartListening(TextDocument source) { source.TextChanged += DeliverEvent; }
			protected override void StopListening(TextDocument source) { source.TextChanged -= DeliverEvent; }
		}
		public sealed class UpdateStarted : DocumentEventManager<UpdateStarted>
		{
			protected override void StartListening(TextDocument source) { source.UpdateStarted += DeliverEvent; }
			protected override void StopListening(TextDocument source) { source.UpdateStarted -= DeliverEvent; }
		}
		public sealed class UpdateFinished : DocumentEventManager<UpdateFinished>
		{
			protected override void StartListening(TextDocument source) { source.UpdateFinished += DeliverEvent; }
			protected override void StopListening(TextDocument source) { source.UpdateFinished -= DeliverEvent; }
		}
	}

	/// <summary>Ways the caret moves over text.</summary>
	public enum CaretPositioningMode { Normal, WordBorder, WordStart, WordStartOrSymbol, WordBorderOrSymbol, EveryCodepoint }

	public enum CharacterClass { Other, Whitespace, IdentifierPart, LineTerminator, CombiningMark }

	public static class TextUtilities
	{
		public static CharacterClass GetCharacterClass(char c)
		{
			if (c == '\r' || c == '\n') return CharacterClass.LineTerminator;
			if (c == '_') return CharacterClass.IdentifierPart;
			if (char.IsWhiteSpace(c)) return CharacterClass.Whitespace;
			if (char.IsLetterOrDigit(c)) return CharacterClass.IdentifierPart;
			var cat = char.GetUnicodeCategory(c);
			if (cat == System.Globalization.UnicodeCategory.NonSpacingMark || cat == System.Globalization.UnicodeCategory.SpacingCombiningMark || cat == System.Globalization.UnicodeCategory.EnclosingMark)
				return CharacterClass.CombiningMark;
			return CharacterClass.Other;
		}

		static bool IsNormal(CaretPositioningMode mode) => mode == CaretPositioningMode.Normal || mode == CaretPositioningMode.EveryCodepoint;

		static bool StopBetweenCharacters(CaretPositioningMode mode, CharacterClass before, CharacterClass after)
		{
			if (mode == CaretPositioningMode.EveryCodepoint) return true;
			if (after == CharacterClass.CombiningMark) return false;
			if (mode == CaretPositioningMode.Normal) return true;
			if (before == after)
				return before == CharacterClass.Other && (mode == CaretPositioningMode.WordBorderOrSymbol || mode == CaretPositioningMode.WordStartOrSymbol);
			// a class change is a word border; a word start only where a word (not blank) follows
			return !((mode == CaretPositioningMode.WordStart || mode == CaretPositioningMode.WordStartOrSymbol)
				&& (after == CharacterClass.Whitespace || after == CharacterClass.LineTerminator));
		}

		/// <summary>
		/// The next caret position from <paramref name="offset"/> in the direction given, or -1 when there is
		/// none. The text's start is a word border unless it begins with whitespace, its end unless it ends so.
		/// </summary>
		public static int GetNextCaretPosition(ITextSource textSource, int offset, LogicalDirection direction, CaretPositioningMode mode)
		{
			if (textSource == null) throw new ArgumentNullException(nameof(textSource));
			int textLength = textSource.TextLength;
			if (textLength <= 0)
			{
				if (IsNormal(mode))
				{
					if (offset > 0 && direction == LogicalDirection.Backward) return 0;
					if (offset < 0 && direction == LogicalDirection.Forward) return 0;
				}
				return -1;
			}
			while (true)
			{
				int next = direction == LogicalDirection.Backward ? offset - 1 : offset + 1;
				if (next < 0 || next > textLength) return -1;
				if (next == 0)
				{
					if (IsNormal(mode) || !char.IsWhiteSpace(textSource.GetCharAt(0))) return next;
				}
				else if (next == textLength)
				{
					if (mode != CaretPositioningMode.WordStart && mode != CaretPositioningMode.WordStartOrSymbol)
						if (IsNormal(mode) || !char.IsWhiteSpace(textSource.GetCharAt(textLength - 1))) return next;
				}
				else
				{
					char before = textSource.GetCharAt(next - 1), after = textSource.GetCharAt(next);
					if (!char.IsSurrogatePair(before, after) && StopBetweenCharacters(mode, GetCharacterClass(before), GetCharacterClass(after)))
						return next;
				}
				offset = next;
			}
		}

		public static ISegment GetWhitespaceAfter(ITextSource textSource, int offset)
		{
			int pos = offset;
			while (pos < textSource.TextLength && (textSource.GetCharAt(pos) == ' ' || textSource.GetCharAt(pos) == '\t')) pos++;
			return new TextSegment { StartOffset = offset, EndOffset = pos };
		}

		public static ISegment GetWhitespaceBefore(ITextSource textSource, int offset)
		{
			int pos = offset - 1;
			while (pos >= 0 && (textSource.GetCharAt(pos) == ' ' || textSource.GetCharAt(pos) == '\t')) pos--;
			pos++;
			return new TextSegment { StartOffset = pos, EndOffset = offset };
		}
	}
}
