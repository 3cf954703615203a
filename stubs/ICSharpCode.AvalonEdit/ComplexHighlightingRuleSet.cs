// Stand-in (AvalonEdit stand-in): the rule set of the modified AvalonEdit the SharkPLC IDE's parser
// and formatter editors derive from (424 SimpleJPathParserEditorView/TextFormatterEditorView, 320 JPathEvaluatorView):
// a rule set whose lines are highlighted by code, each line handed to HighlightLine, which fills the line's sections.
// Written from those callers; the stand-in has no highlighting engine, so nothing hands it a line here.
namespace ICSharpCode.AvalonEdit.Highlighting
{
	public class ComplexHighlightingRuleSet : HighlightingRuleSet
	{
		/// <summary>Adds the highlighted sections of one line (the base adds none).</summary>
		public virtual void HighlightLine(HighlightedLine highlightedLine)
		{
		}
	}
}
