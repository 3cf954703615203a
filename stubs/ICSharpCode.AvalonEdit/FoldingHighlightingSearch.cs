// Stand-in for AvalonEdit's folding, highlighting and search parts (ICSharpCode.AvalonEdit.Folding,
// .Highlighting, .Highlighting.Xshd, .Search), written from the SharkPLC IDE's callers: a folding
// manager keeping the foldings of a document (their folded state kept across updates), highlighting
// definitions loaded from XSHD (name and named colours; no rule engine: a highlighted line has no
// sections, so printed code is plain), the registry of definitions, and the search interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Folding
{
	public class NewFolding : ISegment
	{
		public NewFolding() { }
		public NewFolding(int start, int end)
		{
			if (!(start <= end)) throw new ArgumentException("'start' must be less than 'end'");
			StartOffset = start;
			EndOffset = end;
		}
		public int StartOffset { get; set; }
		public int EndOffset { get; set; }
		public string Name { get; set; }
		public bool DefaultClosed { get; set; }
		public bool IsDefinition { get; set; }
		int ISegment.Offset => StartOffset;
		int ISegment.Length => EndOffset - StartOffset;
	}

	public sealed class FoldingSection : TextSegment
	{
		public bool IsFolded { get; set; }
		public string Title { get; set; }
		public object Tag { get; set; }
	}

	/// <summary>The foldings of one document, ordered by start offset.</summary>
	public class FoldingManager
	{
		readonly List<FoldingSection> foldings = new List<FoldingSection>();

		public FoldingManager(TextDocument document)
		{
			Document = document ?? throw new ArgumentNullException(nameof(document));
			document.Changed += (s, e) =>
			{
				// foldings follow the text; one whose text is removed goes
				foreach (var f in foldings.ToArray())
				{
					int start = e.GetNewOffset(f.StartOffset), end = e.GetNewOffset(f.EndOffset);
					if (end <= start) foldings.Remove(f);
					else { f.StartOffset = start; f.EndOffset = end; }
				}
			};
		}

		public TextDocument Document { get; }
		public IEnumerable<FoldingSection> AllFoldings => foldings;

		public FoldingSection CreateFolding(int startOffset, int endOffset)
		{
			if (startOffset >= endOffset) throw new ArgumentException("startOffset must be less than endOffset");
			var f = new FoldingSection { StartOffset = startOffset, EndOffset = endOffset };
			int i = foldings.FindIndex(x => x.StartOffset > startOffset);
			if (i < 0) foldings.Add(f); else foldings.Insert(i, f);
			return f;
		}
		public void RemoveFolding(FoldingSection fs) => foldings.Remove(fs);
		public void Clear() => foldings.Clear();
		public IEnumerable<FoldingSection> GetFoldingsAt(int startOffset) => foldings.Where(f => f.StartOffset == startOffset);
		public IEnumerable<FoldingSection> GetFoldingsContaining(int offset) => foldings.Where(f => f.StartOffset < offset && offset < f.EndOffset);

		/// <summary>
		/// Replaces the foldings by <paramref name="newFoldings"/> (ordered by start). A folding at the same
		/// place as an old one keeps its folded state; new ones start closed when DefaultClosed. Old
		/// foldings after <paramref name="firstErrorOffset"/> (when >= 0) are kept as they are.
		/// </summary>
		public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
		{
			if (newFoldings == null) throw new ArgumentNullException(nameof(newFoldings));
			if (firstErrorOffset < 0) firstErrorOffset = int.MaxValue;
			var old = foldings.ToList();
			foldings.Clear();
			foreach (var nf in newFoldings)
			{
				if (nf.StartOffset >= firstErrorOffset) continue;
				var match = old.FirstOrDefault(o => o.StartOffset == nf.StartOffset && o.EndOffset == nf.EndOffset);
				var f = CreateFolding(nf.StartOffset, nf.EndOffset);
				f.Title = nf.Name;
				f.IsFolded = match != null ? match.IsFolded : nf.DefaultClosed;
			}
			foreach (var o in old.Where(o => o.StartOffset >= firstErrorOffset))
			{
				var f = CreateFolding(o.StartOffset, o.EndOffset);
				f.Title = o.Title;
				f.IsFolded = o.IsFolded;
			}
		}

		/// <summary>
		/// Install only records the manager against its text area, unlike AvalonEdit, which also
		/// adds a folding margin and a folding element generator to the text area so that foldings
		/// are drawn and can be toggled.
		/// </summary>
		public static FoldingManager Install(TextArea textArea)
		{
			if (textArea == null) throw new ArgumentNullException(nameof(textArea));
			if (textArea.Document == null) throw new ArgumentException("The text area has no document.");
			var manager = new FoldingManager(textArea.Document);
			installed[manager] = textArea;
			return manager;
		}

		public static void Uninstall(FoldingManager manager)
		{
			if (manager == null) throw new ArgumentNullException(nameof(manager));
			if (!installed.Remove(manager)) throw new ArgumentException("This folding manager is not installed.");
		}

		static readonly Dictionary<FoldingManager, TextArea> installed = new Dictionary<FoldingManager, TextArea>();
	}
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
	public abstract class HighlightingBrush
	{
		public abstract Brush GetBrush(ITextRunConstructionContext context);
		public virtual Color? GetColor(ITextRunConstructionContext context) => (GetBrush(context) as SolidColorBrush)?.Color;
	}

	public sealed class SimpleHighlightingBrush : HighlightingBrush
	{
		readonly SolidColorBrush brush;
		public SimpleHighlightingBrush(Color color) { brush = new SolidColorBrush(color); brush.Freeze(); }
		public override Brush GetBrush(ITextRunConstructionContext context) => brush;
		public override string ToString() => brush.ToString();
	}

	public class HighlightingColor
	{
		public string Name { get; set; }
		public FontWeight? FontWeight { get; set; }
		public FontStyle? FontStyle { get; set; }
		public HighlightingBrush Foreground { get; set; }
		public HighlightingBrush Background { get; set; }
		// 424's template editors copy a named colour, change the copy and freeze it
		public bool IsFrozen { get; private set; }
		public HighlightingColor Clone()
		{
			var copy = (HighlightingColor)MemberwiseClone();
			copy.IsFrozen = false;
			return copy;
		}
		/// <summary>
		/// Freeze only sets the flag in this stub, and no setter checks it, unlike AvalonEdit,
		/// where setting a property of a frozen colour throws InvalidOperationException.
		/// </summary>
		public void Freeze()
		{
			IsFrozen = true;
		}
	}

	public class HighlightedSection : ISegment
	{
		public int Offset { get; set; }
		public int Length { get; set; }
		public int EndOffset => Offset + Length;
		public HighlightingColor Color { get; set; }
	}

	public class HighlightedLine
	{
		public HighlightedLine(TextDocument document, DocumentLine documentLine)
		{
			Document = document;
			DocumentLine = documentLine;
			Sections = new List<HighlightedSection>();
		}
		public TextDocument Document { get; }
		public DocumentLine DocumentLine { get; }
		public IList<HighlightedSection> Sections { get; }
	}

	public class HighlightingRule
	{
		public Regex Regex { get; set; }
		public HighlightingColor Color { get; set; }
	}

	public class HighlightingSpan
	{
		public Regex StartExpression { get; set; }
		public Regex EndExpression { get; set; }
		public HighlightingRuleSet RuleSet { get; set; }
		public HighlightingColor StartColor { get; set; }
		public HighlightingColor SpanColor { get; set; }
		public HighlightingColor EndColor { get; set; }
		public bool SpanColorIncludesStart { get; set; }
		public bool SpanColorIncludesEnd { get; set; }
	}

	/// <summary>A named set of highlighting rules and spans.</summary>
	public class HighlightingRuleSet
	{
		public HighlightingRuleSet()
		{
			Spans = new List<HighlightingSpan>();
			Rules = new List<HighlightingRule>();
		}
		public string Name { get; set; }
		public IList<HighlightingSpan> Spans { get; private set; }
		public IList<HighlightingRule> Rules { get; private set; }
		public override string ToString() => "[" + GetType().Name + " " + Name + "]";
	}

	public interface IHighlighter
	{
		TextDocument Document { get; }
		HighlightedLine HighlightLine(int lineNumber);
	}

	public interface IHighlightingDefinition
	{
		string Name { get; }
		HighlightingColor GetNamedColor(string name);
		IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
		IDictionary<string, string> Properties { get; }
		/// <summary>The rule set the highlighter starts with (settable, as in the modified AvalonEdit the template editors replace it in).</summary>
		HighlightingRuleSet MainRuleSet { get; set; }
	}

	public interface IHighlightingDefinitionReferenceResolver
	{
		IHighlightingDefinition GetDefinition(string name);
	}

	/// <summary>The registered definitions, by name and by file extension.</summary>
	public class HighlightingManager : IHighlightingDefinitionReferenceResolver
	{
		/// <summary>
		/// The shared instance starts with no definitions in this stub, unlike AvalonEdit, whose
		/// manager comes with its built-in definitions already registered.
		/// </summary>
		public static HighlightingManager Instance { get; } = new HighlightingManager();
		readonly object lockObj = new object();
		readonly Dictionary<string, IHighlightingDefinition> byName = new Dictionary<string, IHighlightingDefinition>();
		readonly Dictionary<string, IHighlightingDefinition> byExtension = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);
		readonly List<IHighlightingDefinition> all = new List<IHighlightingDefinition>();

		public IHighlightingDefinition GetDefinition(string name)
		{
			lock (lockObj) { IHighlightingDefinition d; return byName.TryGetValue(name, out d) ? d : null; }
		}
		public IHighlightingDefinition GetDefinitionByExtension(string extension)
		{
			lock (lockObj) { IHighlightingDefinition d; return byExtension.TryGetValue(extension, out d) ? d : null; }
		}
		public IEnumerable<IHighlightingDefinition> HighlightingDefinitions { get { lock (lockObj) return all.ToArray(); } }

		public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
		{
			if (highlighting == null) throw new ArgumentNullException(nameof(highlighting));
			lock (lockObj)
			{
				all.Add(highlighting);
				if (name != null) byName[name] = highlighting;
				if (extensions != null) foreach (var ext in extensions) byExtension[ext] = highlighting;
			}
		}
	}

	/// <summary>Loads an XSHD syntax definition: its name, named colours and properties.</summary>
	public static class HighlightingLoader
	{
		/// <summary>
		/// The resolver is never used and only SyntaxDefinition, Color and Property elements are
		/// read, so MainRuleSet stays empty; AvalonEdit builds the full rule set from the XSHD and
		/// resolves imported definitions through the resolver.
		/// </summary>
		public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			var def = new XmlHighlightingDefinition();
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element) continue;
				switch (reader.LocalName)
				{
					case "SyntaxDefinition":
						def.Name = reader.GetAttribute("name");
						break;
					case "Color":
						var name = reader.GetAttribute("name");
						if (name == null) break;
						def.Colors[name] = new HighlightingColor
						{
							Name = name,
							Foreground = ParseBrush(reader.GetAttribute("foreground")),
							Background = ParseBrush(reader.GetAttribute("background")),
							FontWeight = reader.GetAttribute("fontWeight") == null ? (FontWeight?)null : (FontWeight)new FontWeightConverter().ConvertFromInvariantString(reader.GetAttribute("fontWeight")),
							FontStyle = reader.GetAttribute("fontStyle") == null ? (FontStyle?)null : (FontStyle)new FontStyleConverter().ConvertFromInvariantString(reader.GetAttribute("fontStyle")),
						};
						break;
					case "Property":
						var pname = reader.GetAttribute("name");
						if (pname != null) def.Properties[pname] = reader.GetAttribute("value");
						break;
				}
			}
			return def;
		}

		static HighlightingBrush ParseBrush(string value)
		{
			if (string.IsNullOrEmpty(value)) return null;
			return new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString(value));
		}

		sealed class XmlHighlightingDefinition : IHighlightingDefinition
		{
			public string Name { get; set; }
			public readonly Dictionary<string, HighlightingColor> Colors = new Dictionary<string, HighlightingColor>();
			public HighlightingColor GetNamedColor(string name) { HighlightingColor c; return Colors.TryGetValue(name, out c) ? c : null; }
			public IEnumerable<HighlightingColor> NamedHighlightingColors => Colors.Values;
			public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();
			public HighlightingRuleSet MainRuleSet { get; set; } = new HighlightingRuleSet();
			public override string ToString() => Name;
		}
	}

	/// <summary>Splits a text into runs by the highlighting set on its ranges.</summary>
	public sealed class HighlightedInlineBuilder
	{
		readonly string text;
		readonly HighlightingColor[] colors;
		public HighlightedInlineBuilder(string text)
		{
			this.text = text ?? throw new ArgumentNullException(nameof(text));
			colors = new HighlightingColor[text.Length];
		}
		public string Text => text;
		public void SetHighlighting(int offset, int length, HighlightingColor color)
		{
			if (offset < 0 || length < 0 || offset + length > text.Length) throw new ArgumentOutOfRangeException(nameof(offset));
			for (int i = offset; i < offset + length; i++) colors[i] = color;
		}
		public Run[] CreateRuns()
		{
			var runs = new List<Run>();
			int start = 0;
			for (int i = 1; i <= text.Length; i++)
			{
				if (i < text.Length && colors[i] == colors[start]) continue;
				var run = new Run(text.Substring(start, i - start));
				var c = colors[start];
				if (c != null)
				{
					if (c.Foreground != null) run.Foreground = c.Foreground.GetBrush(null);
					if (c.Background != null) run.Background = c.Background.GetBrush(null);
					if (c.FontWeight != null) run.FontWeight = c.FontWeight.Value;
					if (c.FontStyle != null) run.FontStyle = c.FontStyle.Value;
				}
				runs.Add(run);
				start = i;
			}
			return runs.ToArray();
		}
	}
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
	// imported by the IDE's files beside HighlightingLoader; nothing of it is used
	internal static class NamespaceMarker { }
}

namespace ICSharpCode.AvalonEdit.Search
{
	public interface ISearchResult : ISegment
	{
		string ReplaceWith(string replacement);
	}

	public interface ISearchStrategy : IEquatable<ISearchStrategy>
	{
		IEnumerable<ISearchResult> FindAll(ITextSource document, int offset, int length);
		ISearchResult FindNext(ITextSource document, int offset, int length);
	}

	public enum SearchMode { Normal, RegEx, Wildcard }

	/// <summary>Makes a search strategy: a regular expression from the pattern (escaped, as written, or from wildcards).</summary>
	public static class SearchStrategyFactory
	{
		public static ISearchStrategy Create(string searchPattern, bool ignoreCase, bool matchWholeWords, SearchMode mode)
		{
			if (searchPattern == null) throw new ArgumentNullException(nameof(searchPattern));
			var options = RegexOptions.Compiled | RegexOptions.Multiline;
			if (ignoreCase) options |= RegexOptions.IgnoreCase;
			switch (mode)
			{
				case SearchMode.Normal:
					searchPattern = Regex.Escape(searchPattern);
					break;
				case SearchMode.Wildcard:
					searchPattern = ConvertWildcardsToRegex(searchPattern);
					break;
			}
			try
			{
				return new RegexSearchStrategy(new Regex(searchPattern, options), matchWholeWords);
			}
			catch (ArgumentException ex)
			{
				throw new SearchPatternException(ex.Message, ex);
			}
		}

		static string ConvertWildcardsToRegex(string searchPattern)
		{
			if (string.IsNullOrEmpty(searchPattern)) return "";
			var builder = new StringBuilder();
			foreach (char ch in searchPattern)
			{
				switch (ch)
				{
					case '?': builder.Append("."); break;
					case '*': builder.Append(".*"); break;
					default: builder.Append(Regex.Escape(ch.ToString())); break;
				}
			}
			return builder.ToString();
		}
	}

	[Serializable]
	public class SearchPatternException : Exception
	{
		public SearchPatternException(string message, Exception innerException) : base(message, innerException) { }
	}

	sealed class RegexSearchStrategy : ISearchStrategy
	{
		readonly Regex searchPattern;
		readonly bool matchWholeWords;
		public RegexSearchStrategy(Regex searchPattern, bool matchWholeWords) { this.searchPattern = searchPattern; this.matchWholeWords = matchWholeWords; }

		public IEnumerable<ISearchResult> FindAll(ITextSource document, int offset, int length)
		{
			int endOffset = offset + length;
			foreach (Match result in searchPattern.Matches(document.Text))
			{
				int resultEndOffset = result.Length + result.Index;
				if (offset > result.Index || endOffset < resultEndOffset) continue;
				if (matchWholeWords && (!IsWordBorder(document, result.Index) || !IsWordBorder(document, resultEndOffset))) continue;
				yield return new SearchResult { StartOffset = result.Index, Length = result.Length, Data = result };
			}
		}

		static bool IsWordBorder(ITextSource document, int offset) =>
			TextUtilities.GetNextCaretPosition(document, offset - 1, LogicalDirection.Forward, CaretPositioningMode.WordBorder) == offset;

		public ISearchResult FindNext(ITextSource document, int offset, int length) => FindAll(document, offset, length).FirstOrDefault();

		public bool Equals(ISearchStrategy other) =>
			other is RegexSearchStrategy r && r.searchPattern.ToString() == searchPattern.ToString() && r.searchPattern.Options == searchPattern.Options && r.searchPattern.RightToLeft == searchPattern.RightToLeft;
	}

	sealed class SearchResult : TextSegment, ISearchResult
	{
		public Match Data { get; set; }
		public string ReplaceWith(string replacement) => Data.Result(replacement);
	}

	/// <summary>Marks the current search results behind the text.</summary>
	public class SearchResultBackgroundRenderer : IBackgroundRenderer
	{
		public TextSegmentCollection<TextSegment> CurrentResults { get; } = new TextSegmentCollection<TextSegment>();
		public KnownLayer Layer => KnownLayer.Selection;
		public Brush MarkerBrush { get; set; } = Brushes.LightGreen;
		public void Draw(TextView textView, DrawingContext drawingContext)
		{
			// the stand-in's text view lays out no lines, so there is nothing to mark
		}
	}
}
