/*
 * Token kinds the JSON lexer emits. Each HighlightToken or FoldToken marks a character range from
 * Offset (inclusive) to EndOffset (exclusive).
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview;

public enum HighlightType
{
    None = 0,
    Comment,
    String,
    PropertyName,
    Punctuation,
    Number,
    Null,
    Bool,
}

public struct HighlightToken
{
    public HighlightType Type;
    public int Offset;
    public int EndOffset;
}

public enum FoldType
{
    Unknown = 0,
    Object,
    Array,
    Comment
}

public struct FoldToken
{
    public FoldType Type;
    public int Offset;
    public int EndOffset;
}
