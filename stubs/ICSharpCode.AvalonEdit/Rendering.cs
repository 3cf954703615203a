// Stand-in for AvalonEdit's rendering layer (ICSharpCode.AvalonEdit.Rendering), written from the SharkPLC
// IDE's callers: the text view holds the document, element generators, line transformers and background
// renderers the editor adds (each told when it joins/leaves the view); the stand-in lays out no visual
// lines, so GetVisualLine answers null (as AvalonEdit does for a line not built) and Redraw only raises
// VisualLinesChanged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
	/// <summary>
	/// Mimics AvalonEdit's rendering layer just far enough for colorizers, element generators and
	/// background renderers to attach to a TextView. The view keeps its document and three
	/// observable lists; items added to or removed from those lists are connected or disconnected,
	/// and every change calls Redraw. No line is ever laid out, so positions come from the fixed
	/// DefaultLineHeight and DefaultCharWidth. Visual lines carry no elements, and the transformer
	/// base classes only act on whatever element list a caller passes to Transform.
	/// </summary>
	public enum KnownLayer { Background, Selection, Text, Caret }

	public enum VisualYPosition { LineTop, TextTop, LineBottom, TextBottom, TextMiddle, Baseline, LineMiddle }

	/// <summary>Told when it is added to / removed from a text view's generators, transformers or renderers.</summary>
	public interface ITextViewConnect
	{
		void AddToTextView(TextView textView);
		void RemoveFromTextView(TextView textView);
	}

	public interface IBackgroundRenderer
	{
		KnownLayer Layer { get; }
		void Draw(TextView textView, DrawingContext drawingContext);
	}

	public interface IVisualLineTransformer
	{
		void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements);
	}

	public interface ITextRunConstructionContext
	{
		TextDocument Document { get; }
		TextView TextView { get; }
		VisualLine VisualLine { get; }
		TextRunProperties GlobalTextRunProperties { get; }
	}

	/// <summary>A document line as laid out: its elements and text lines.</summary>
	public sealed class VisualLine
	{
		readonly List<VisualLineElement> elements = new List<VisualLineElement>();
		readonly List<TextLine> textLines = new List<TextLine>();
		internal VisualLine(DocumentLine firstDocumentLine) { FirstDocumentLine = LastDocumentLine = firstDocumentLine; }
		public DocumentLine FirstDocumentLine { get; }
		public DocumentLine LastDocumentLine { get; internal set; }
		public ReadOnlyCollection<VisualLineElement> Elements => elements.AsReadOnly();
		public ReadOnlyCollection<TextLine> TextLines => textLines.AsReadOnly();
		public double VisualTop { get; internal set; }
		public double Height { get; internal set; }
		/// <summary>
		/// Unlike AvalonEdit, which places each text line and honours the Y mode, this returns
		/// VisualTop for every text line and every mode.
		/// </summary>
		public double GetTextLineVisualYPosition(TextLine textLine, VisualYPosition yPositionMode) => VisualTop;
		/// <summary>
		/// The column and the mode are ignored here: x is always 0 and y is VisualTop, where
		/// AvalonEdit measures the column's real position.
		/// </summary>
		public Point GetVisualPosition(int visualColumn, VisualYPosition yPositionMode) => new Point(0, VisualTop);
	}

	/// <summary>A piece of a visual line: its length in visual columns and in document characters.</summary>
	public abstract class VisualLineElement
	{
		protected VisualLineElement(int visualLength, int documentLength)
		{
			if (visualLength < 1) throw new ArgumentOutOfRangeException(nameof(visualLength), visualLength, "Value must be at least 1");
			if (documentLength < 0) throw new ArgumentOutOfRangeException(nameof(documentLength), documentLength, "Value must be at least 0");
			VisualLength = visualLength;
			DocumentLength = documentLength;
		}
		public int VisualLength { get; private set; }
		public int DocumentLength { get; private set; }
		public int VisualColumn { get; internal set; }
		public int RelativeTextOffset { get; internal set; }
		public VisualLineElementTextRunProperties TextRunProperties { get; internal set; }
		public Brush BackgroundBrush { get; set; }
		public abstract TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context);
	}

	/// <summary>An element showing preformatted text.</summary>
	public class FormattedTextElement : VisualLineElement
	{
		internal readonly TextLine textLine;
		internal readonly FormattedText formattedText;
		public FormattedTextElement(TextLine text, int documentLength) : base(1, documentLength)
		{
			textLine = text ?? throw new ArgumentNullException(nameof(text));
			BreakBefore = LineBreakCondition.BreakPossible;
			BreakAfter = LineBreakCondition.BreakPossible;
		}
		public FormattedTextElement(FormattedText text, int documentLength) : base(1, documentLength)
		{
			formattedText = text ?? throw new ArgumentNullException(nameof(text));
			BreakBefore = LineBreakCondition.BreakPossible;
			BreakAfter = LineBreakCondition.BreakPossible;
		}
		public LineBreakCondition BreakBefore { get; set; }
		public LineBreakCondition BreakAfter { get; set; }
		public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context) => new FormattedTextRun(this, TextRunProperties);

		/// <summary>Formats <paramref name="text"/> as one text line with the given run properties.</summary>
		public static TextLine PrepareText(TextFormatter formatter, string text, TextRunProperties properties)
		{
			if (formatter == null) throw new ArgumentNullException(nameof(formatter));
			if (text == null) throw new ArgumentNullException(nameof(text));
			if (properties == null) throw new ArgumentNullException(nameof(properties));
			return formatter.FormatLine(new SimpleTextSource(text, properties), 0, 32000,
				new SimpleParagraphProperties(properties), null);
		}

		sealed class SimpleTextSource : TextSource
		{
			readonly string text;
			readonly TextRunProperties properties;
			public SimpleTextSource(string text, TextRunProperties properties) { this.text = text; this.properties = properties; }
			public override TextRun GetTextRun(int textSourceCharacterIndex)
			{
				if (textSourceCharacterIndex < text.Length)
					return new TextCharacters(text, textSourceCharacterIndex, text.Length - textSourceCharacterIndex, properties);
				return new TextEndOfParagraph(1);
			}
			public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex) => throw new NotImplementedException();
			public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit) => throw new NotImplementedException();
		}

		sealed class SimpleParagraphProperties : TextParagraphProperties
		{
			readonly TextRunProperties props;
			public SimpleParagraphProperties(TextRunProperties props) { this.props = props; }
			public override FlowDirection FlowDirection => FlowDirection.LeftToRight;
			public override TextAlignment TextAlignment => TextAlignment.Left;
			public override double LineHeight => double.NaN;
			public override bool FirstLineInParagraph => false;
			public override TextRunProperties DefaultTextRunProperties => props;
			public override TextWrapping TextWrapping => TextWrapping.NoWrap;
			public override TextMarkerProperties TextMarkerProperties => null;
			public override double Indent => 0;
		}
	}

	/// <summary>The text run of a FormattedTextElement: an embedded object drawing the element's text.</summary>
	public class FormattedTextRun : TextEmbeddedObject
	{
		readonly FormattedTextElement element;
		readonly TextRunProperties properties;
		public FormattedTextRun(FormattedTextElement element, TextRunProperties properties)
		{
			this.element = element ?? throw new ArgumentNullException(nameof(element));
			this.properties = properties;
		}
		public FormattedTextElement Element => element;
		public override LineBreakCondition BreakBefore => element.BreakBefore;
		public override LineBreakCondition BreakAfter => element.BreakAfter;
		public override bool HasFixedSize => true;
		public override CharacterBufferReference CharacterBufferReference => new CharacterBufferReference();
		public override int Length => element.VisualLength;
		public override TextRunProperties Properties => properties;
		public override TextEmbeddedObjectMetrics Format(double remainingParagraphWidth)
		{
			if (element.formattedText != null)
				return new TextEmbeddedObjectMetrics(element.formattedText.WidthIncludingTrailingWhitespace, element.formattedText.Height, element.formattedText.Baseline);
			var l = element.textLine;
			return new TextEmbeddedObjectMetrics(l.WidthIncludingTrailingWhitespace, l.Height, l.Baseline);
		}
		public override Rect ComputeBoundingBox(bool rightToLeft, bool sideways)
		{
			var m = Format(double.PositiveInfinity);
			return new Rect(0, -m.Baseline, m.Width, m.Height);
		}
		public override void Draw(DrawingContext drawingContext, Point origin, bool rightToLeft, bool sideways)
		{
			if (element.formattedText != null)
			{
				drawingContext.DrawText(element.formattedText, new Point(origin.X, origin.Y - element.formattedText.Baseline));
				return;
			}
			element.textLine.Draw(drawingContext, new Point(origin.X, origin.Y - element.textLine.Baseline), InvertAxes.None);
		}
	}

	/// <summary>Run properties an element can change (brushes, typeface, size).</summary>
	public class VisualLineElementTextRunProperties : TextRunProperties, ICloneable
	{
		Brush backgroundBrush, foregroundBrush;
		CultureInfo cultureInfo;
		double fontHintingEmSize, fontRenderingEmSize;
		TextDecorationCollection textDecorations;
		TextEffectCollection textEffects;
		Typeface typeface;
		BaselineAlignment baselineAlignment;

		public VisualLineElementTextRunProperties(TextRunProperties textRunProperties)
		{
			if (textRunProperties == null) throw new ArgumentNullException(nameof(textRunProperties));
			backgroundBrush = textRunProperties.BackgroundBrush;
			baselineAlignment = textRunProperties.BaselineAlignment;
			cultureInfo = textRunProperties.CultureInfo;
			fontHintingEmSize = textRunProperties.FontHintingEmSize;
			fontRenderingEmSize = textRunProperties.FontRenderingEmSize;
			foregroundBrush = textRunProperties.ForegroundBrush;
			typeface = textRunProperties.Typeface;
			textDecorations = textRunProperties.TextDecorations;
			textEffects = textRunProperties.TextEffects;
		}
		public virtual VisualLineElementTextRunProperties Clone() => (VisualLineElementTextRunProperties)MemberwiseClone();
		object ICloneable.Clone() => Clone();

		public override Brush BackgroundBrush => backgroundBrush;
		public void SetBackgroundBrush(Brush value) { backgroundBrush = value; }
		public override Brush ForegroundBrush => foregroundBrush;
		public void SetForegroundBrush(Brush value) { foregroundBrush = value; }
		public override BaselineAlignment BaselineAlignment => baselineAlignment;
		public void SetBaselineAlignment(BaselineAlignment value) { baselineAlignment = value; }
		public override CultureInfo CultureInfo => cultureInfo;
		public void SetCultureInfo(CultureInfo value) { cultureInfo = value ?? throw new ArgumentNullException(nameof(value)); }
		public override double FontHintingEmSize => fontHintingEmSize;
		public void SetFontHintingEmSize(double value) { fontHintingEmSize = value; }
		public override double FontRenderingEmSize => fontRenderingEmSize;
		public void SetFontRenderingEmSize(double value) { fontRenderingEmSize = value; }
		public override TextDecorationCollection TextDecorations => textDecorations;
		public void SetTextDecorations(TextDecorationCollection value) { textDecorations = value; }
		public override TextEffectCollection TextEffects => textEffects;
		public void SetTextEffects(TextEffectCollection value) { textEffects = value; }
		public override Typeface Typeface => typeface;
		public void SetTypeface(Typeface value) { typeface = value ?? throw new ArgumentNullException(nameof(value)); }
	}

	/// <summary>Makes elements for parts of a line: asked for the first offset it wants, then for an element there.</summary>
	public abstract class VisualLineElementGenerator
	{
		protected ITextRunConstructionContext CurrentContext { get; private set; }
		public virtual void StartGeneration(ITextRunConstructionContext context) { CurrentContext = context ?? throw new ArgumentNullException(nameof(context)); }
		public virtual void FinishGeneration() { CurrentContext = null; }
		public abstract int GetFirstInterestedOffset(int startOffset);
		public abstract VisualLineElement ConstructElement(int offset);
	}

	/// <summary>A transformer that changes the elements of document ranges.</summary>
	public abstract class ColorizingTransformer : IVisualLineTransformer, ITextViewConnect
	{
		protected IList<VisualLineElement> CurrentElements { get; private set; }
		public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
		{
			if (elements == null) throw new ArgumentNullException(nameof(elements));
			CurrentElements = elements;
			try { Colorize(context); }
			finally { CurrentElements = null; }
		}
		protected abstract void Colorize(ITextRunConstructionContext context);

		/// <summary>Applies <paramref name="action"/> to the elements between two visual columns.</summary>
		protected void ChangeVisualElements(int visualStartColumn, int visualEndColumn, Action<VisualLineElement> action)
		{
			// Elements that only partly overlap the column range are passed whole; AvalonEdit
			// splits such elements at the range's edges so that the action reaches only the
			// columns asked for.
			foreach (var e in CurrentElements)
				if (e.VisualColumn < visualEndColumn && e.VisualColumn + e.VisualLength > visualStartColumn)
					action(e);
		}
		protected virtual void OnAddToTextView(TextView textView) { }
		protected virtual void OnRemoveFromTextView(TextView textView) { }
		void ITextViewConnect.AddToTextView(TextView textView) => OnAddToTextView(textView);
		void ITextViewConnect.RemoveFromTextView(TextView textView) => OnRemoveFromTextView(textView);
	}

	/// <summary>Colours a document line at a time (ColorizeLine) by document offsets (ChangeLinePart).</summary>
	public abstract class DocumentColorizingTransformer : ColorizingTransformer
	{
		DocumentLine currentDocumentLine;
		int firstLineStart, currentDocumentLineStartOffset, currentDocumentLineEndOffset;
		protected ITextRunConstructionContext CurrentContext { get; private set; }

		protected override void Colorize(ITextRunConstructionContext context)
		{
			CurrentContext = context ?? throw new ArgumentNullException(nameof(context));
			// Only the first document line of the visual line is colorized; AvalonEdit calls
			// ColorizeLine for every document line up to LastDocumentLine, which differs where
			// lines are folded into one visual line.
			currentDocumentLine = context.VisualLine.FirstDocumentLine;
			firstLineStart = currentDocumentLineStartOffset = currentDocumentLine.Offset;
			currentDocumentLineEndOffset = currentDocumentLineStartOffset + currentDocumentLine.Length;
			ColorizeLine(currentDocumentLine);
			currentDocumentLine = null;
			CurrentContext = null;
		}
		protected abstract void ColorizeLine(DocumentLine line);

		/// <summary>Applies <paramref name="action"/> to the elements covering document offsets [startOffset, endOffset) of the current line.</summary>
		protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
		{
			if (startOffset < currentDocumentLineStartOffset || startOffset > currentDocumentLineEndOffset)
				throw new ArgumentOutOfRangeException(nameof(startOffset), startOffset, "Value must be between " + currentDocumentLineStartOffset + " and " + currentDocumentLineEndOffset);
			if (endOffset < startOffset || endOffset > currentDocumentLineEndOffset)
				throw new ArgumentOutOfRangeException(nameof(endOffset), endOffset, "Value must be between " + startOffset + " and " + currentDocumentLineEndOffset);
			// Elements are matched by document offset and changed whole, with no splitting at
			// startOffset or endOffset as AvalonEdit does.
			foreach (var e in CurrentElements)
			{
				int eStart = firstLineStart + e.RelativeTextOffset, eEnd = eStart + e.DocumentLength;
				if (eStart < endOffset && eEnd > startOffset) action(e);
			}
		}
	}

	/// <summary>Rectangles covering a segment in a text view; none, as the stand-in's view lays out no lines.</summary>
	public sealed class BackgroundGeometryBuilder
	{
		public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment, bool extendToFullWidthAtLineEnd = false)
		{
			if (textView == null) throw new ArgumentNullException(nameof(textView));
			if (segment == null) throw new ArgumentNullException(nameof(segment));
			yield break;
		}
	}

	/// <summary>
	/// The text view: document, generators, transformers, background renderers. Items implementing
	/// ITextViewConnect are connected when added and disconnected when removed.
	/// </summary>
	public class TextView : FrameworkElement, IServiceProvider, System.Windows.Controls.Primitives.IScrollInfo
	{
		TextDocument document;

		public TextView()
		{
			ElementGenerators = Connected(new ObservableCollection<VisualLineElementGenerator>());
			LineTransformers = Connected(new ObservableCollection<IVisualLineTransformer>());
			BackgroundRenderers = Connected(new ObservableCollection<IBackgroundRenderer>());
			Options = new TextEditorOptions();
		}

		ObservableCollection<T> Connected<T>(ObservableCollection<T> c)
		{
			c.CollectionChanged += (s, e) =>
			{
				if (e.OldItems != null) foreach (var o in e.OldItems) (o as ITextViewConnect)?.RemoveFromTextView(this);
				if (e.NewItems != null) foreach (var o in e.NewItems) (o as ITextViewConnect)?.AddToTextView(this);
				Redraw();
			};
			return c;
		}

		public IList<VisualLineElementGenerator> ElementGenerators { get; }
		public IList<IVisualLineTransformer> LineTransformers { get; }
		public IList<IBackgroundRenderer> BackgroundRenderers { get; }
		public TextEditorOptions Options { get; set; }

		public TextDocument Document
		{
			get { return document; }
			set
			{
				if (document == value) return;
				document = value;
				DocumentChanged?.Invoke(this, EventArgs.Empty);
				Redraw();
			}
		}
		public event EventHandler DocumentChanged;

		/// <summary>No lines are laid out by the stand-in.</summary>
		public bool VisualLinesValid => false;
		/// <summary>
		/// Always empty; AvalonEdit throws VisualLinesInvalidException while lines are not valid,
		/// and VisualLinesValid is always false here, so callers get no lines instead of an
		/// exception.
		/// </summary>
		public ReadOnlyCollection<VisualLine> VisualLines => new ReadOnlyCollection<VisualLine>(new VisualLine[0]);
		public event EventHandler VisualLinesChanged;
		public VisualLine GetVisualLine(int documentLineNumber) => null;

		/// <summary>A visual line for a document line, one DefaultLineHeight high at its line's place.</summary>
		public VisualLine GetOrConstructVisualLine(DocumentLine documentLine)
		{
			if (documentLine == null) throw new ArgumentNullException(nameof(documentLine));
			// No generators or transformers run, so the line has no elements or text lines, and a
			// new object is made on every call where AvalonEdit reuses a line it has already
			// built.
			return new VisualLine(documentLine) { VisualTop = (documentLine.LineNumber - 1) * DefaultLineHeight, Height = DefaultLineHeight };
		}

		// scrolling: the extent is the document's lines at DefaultLineHeight
		public bool CanVerticallyScroll { get; set; }
		public bool CanHorizontallyScroll { get; set; }
		/// <summary>
		/// Fixed at 0, where AvalonEdit reports the widest line's width, so horizontal offsets are
		/// only kept at 0 or above and are never limited by the content.
		/// </summary>
		public double ExtentWidth => 0;
		public double ExtentHeight => (document?.LineCount ?? 0) * DefaultLineHeight;
		public double ViewportWidth => ActualWidth;
		public double ViewportHeight => ActualHeight;
		public System.Windows.Controls.ScrollViewer ScrollOwner { get; set; }
		public void SetHorizontalOffset(double offset) { HorizontalOffset = Math.Max(0, offset); }
		/// <summary>
		/// Only the offset is stored: ScrollOwner is not told and nothing is redrawn, unlike
		/// AvalonEdit. Example: 100 lines at 16 give ExtentHeight 1600; with ViewportHeight 400, an
		/// offset of 1500 is clamped to 1200.
		/// </summary>
		public void SetVerticalOffset(double offset) { VerticalOffset = Math.Max(0, Math.Min(offset, Math.Max(0, ExtentHeight - ViewportHeight))); }
		public void LineUp() => SetVerticalOffset(VerticalOffset - DefaultLineHeight);
		public void LineDown() => SetVerticalOffset(VerticalOffset + DefaultLineHeight);
		public void LineLeft() => SetHorizontalOffset(HorizontalOffset - DefaultCharWidth);
		public void LineRight() => SetHorizontalOffset(HorizontalOffset + DefaultCharWidth);
		public void PageUp() => SetVerticalOffset(VerticalOffset - ViewportHeight);
		public void PageDown() => SetVerticalOffset(VerticalOffset + ViewportHeight);
		public void PageLeft() => SetHorizontalOffset(HorizontalOffset - ViewportWidth);
		public void PageRight() => SetHorizontalOffset(HorizontalOffset + ViewportWidth);
		public void MouseWheelUp() => LineUp();
		public void MouseWheelDown() => LineDown();
		public void MouseWheelLeft() => LineLeft();
		public void MouseWheelRight() => LineRight();
		/// <summary>
		/// Returns the rectangle without scrolling, where AvalonEdit scrolls the view to bring the
		/// rectangle into sight.
		/// </summary>
		public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;

		public double VerticalOffset { get; private set; }
		public double HorizontalOffset { get; private set; }
		internal int ScrolledToLine { get; set; }

		public void Redraw() => Redraw(DispatcherPriority.Normal);
		/// <summary>
		/// The priority is ignored and VisualLinesChanged is raised at once, before any layout;
		/// AvalonEdit only invalidates here and raises that event after it rebuilds the lines.
		/// </summary>
		public void Redraw(DispatcherPriority redrawPriority)
		{
			VisualLinesChanged?.Invoke(this, EventArgs.Empty);
			InvalidateVisual();
		}
		/// <summary>Redraws the view of one line (the whole view here: nothing is laid out per line).</summary>
		public void Redraw(VisualLine visualLine, DispatcherPriority redrawPriority) => Redraw(redrawPriority);

		/// <summary>
		/// Always null, so no point maps to a document position; AvalonEdit finds the position
		/// under the point.
		/// </summary>
		internal ICSharpCode.AvalonEdit.TextViewPosition? GetPosition(Point visualPosition) => null;

		/// <summary>Lines are not laid out: a position's top is its line index times DefaultLineHeight, columns DefaultCharWidth wide.</summary>
		public Point GetVisualPosition(ICSharpCode.AvalonEdit.TextViewPosition position, VisualYPosition yPositionMode)
		{
			double top = (Math.Max(1, position.Line) - 1) * DefaultLineHeight;
			double y = yPositionMode == VisualYPosition.LineBottom || yPositionMode == VisualYPosition.TextBottom ? top + DefaultLineHeight
				: yPositionMode == VisualYPosition.LineMiddle || yPositionMode == VisualYPosition.TextMiddle ? top + DefaultLineHeight / 2 : top;
			int column = position.VisualColumn >= 0 ? position.VisualColumn : Math.Max(0, position.Column - 1);
			return new Point(column * DefaultCharWidth, y);
		}
		/// <summary>
		/// A settable 16 here; AvalonEdit measures DefaultLineHeight from the font and offers no
		/// setter.
		/// </summary>
		public double DefaultLineHeight { get; set; } = 16;
		public double DefaultCharWidth { get; set; } = 7;

		public object GetService(Type serviceType) => serviceType == typeof(TextView) ? this : serviceType == typeof(TextDocument) ? (object)document : null;
	}
}
