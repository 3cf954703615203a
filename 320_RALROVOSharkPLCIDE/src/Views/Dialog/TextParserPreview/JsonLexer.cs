using RALROVO.Core.JPath.Utility;
using System;
using System.Buffers;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview;

/// <summary>
/// Parses a JSON text document to extract information required for text layout and syntax highlighting. 
/// </summary>
public static class JsonLexer
{
    /// <summary>
    /// Decides whether a string starting now is an object key by walking the emitted tokens
    /// backwards, stopping at the innermost open '{'. Example: in {"a": 1, "b" the walk from "b"
    /// passes ',' and meets the Number 1, so "b" is a key. In {"a": "x" it passes ':' and meets the
    /// key "a", so "x" is a value.
    /// </summary>
    private static bool CanBePropertyName(ReadOnlySpan<char> utf8Document, int index, Stack<int> arrayStarts, Stack<int> objectStarts, IReadOnlyList<HighlightToken> highlights)
    {
        if (objectStarts.Count == 0)
        {
            // Not within any object.
            return false;
        }

        // Find the last object start.
        int start = objectStarts.Peek();
        if (arrayStarts.Count > 0 && start < arrayStarts.Peek())
        {
            // If the array start is larger then this string cannot a be a property name because it is part of an array, not an object.
            return false;
        }

        // Find previous characters but exclude anything between the last array or the last object start.

        for (int i = highlights.Count - 1; i >= 0; i--)
        {
            // Tokens at or before the '{' belong to the enclosing scope, so the walk ends there.
            if (highlights[i].Offset <= start)
            {
                break;
            }

            switch (highlights[i].Type)
            {
                case HighlightType.PropertyName:
                    // If the previous string is a property name the current string cannot be a property name.
                    return false;

                // Only single-character punctuation is inspected. ',', ':', '{' and '[' are passed
                // over, so the token before them decides. A closing ']' or '}' means a value has
                // just ended and a key may follow.
                case HighlightType.Punctuation:
                    if (highlights[i].Offset == highlights[i].EndOffset - 1)
                    {
                        if (utf8Document[highlights[i].Offset] == ']' || utf8Document[highlights[i].Offset] == '}')
                        {
                            return true;
                        }
                    }
                    break;

                // A finished value before the string means this string starts a new member.
                case HighlightType.String:
                case HighlightType.Number:
                case HighlightType.Null:
                case HighlightType.Bool:
                    return true;
            }
        }

        // Reached when the '{' is followed by nothing but skipped punctuation, as for the first
        // string in {"a".
        return true;
    }

    /// <summary>
    /// Lexes a run that starts with a digit, made of digits, '.', ',', ':' and whitespace, and
    /// emits Number and Punctuation tokens. It returns at the first other character without
    /// consuming it, such as a quote or a closing bracket, so ParseLexerTokens handles that
    /// character. A '\n' is consumed and then ends the run.
    /// </summary>
    private static void ConsumeNumbersAndPunctuations(
        ReadOnlySpan<char> document,
        IList<HighlightToken> highlights,
        IList<int> lineBuffer,
        ref int index,
        ref int line)
    {
        int startOfPunctuation = index;
        // -1 means no number is open.
        int startOfNumber = -1;

        // 0 == start of number, 1 == decimal found, 2 == decimals found
        byte decimalState = 0;

        // Closes the open number at the exclusive end offset. A number with a dot but no digit
        // after it, like "12.", is not highlighted. Example: "3.5 " reaches here in state 2 with
        // '5' as the last character, so the token covers the three characters.
        bool tryReportNumeric(ReadOnlySpan<char> document, int end) 
        {
            if (startOfNumber != -1)
            {
				if (!(decimalState == 1 || document[end - 1] == '.'))
				{
                    highlights.Add(new HighlightToken
                    {
                        Offset = startOfNumber,
                        EndOffset = end, 
                        Type = HighlightType.Number,
                    });
                }
                startOfNumber = -1;
            }
            decimalState = 0;
            return false;
        }

        while (index < document.Length)
        {
            char c = document[index];

            switch (c)
            {
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                    // Whitespace ends a number but not the run, so "1 , 2" is lexed entirely by
                    // this method.
                    tryReportNumeric(document, index);

                    // The break is consumed, and the offset after it is recorded as the next line
                    // start, the same way SkipWhiteSpace does.
                    if (c == '\n')
                    {
                        line++;
                        index++;
                        lineBuffer.Add(index);
                        Report($"ConsumeNumbersAndPunctuations", document, startOfPunctuation, index);
                        return;
                    }
                    break;

                case ',':
                case ':':
					// Numerics can end by any of the special JSON punctuations. 
					tryReportNumeric(document, index);
                    highlights.Add(new HighlightToken
                    {
                        Offset = index,
                        EndOffset = index + 1,
                        Type = HighlightType.Punctuation
                    });
                    break;

                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    // The first digit opens a number. A digit after a single '.' moves to state 2,
                    // as in "1.5".
                    if (startOfNumber == -1)
                    {
                        startOfNumber = index;
                    }
                    else if (decimalState == 1)
                    {
                        decimalState = 2;
                    }
                    break;

                // A '.' received while no number is open still changes decimalState, and only the
                // next delimiter resets it.
                case '.':
                    switch (decimalState)
                    {
                        case 0:
                            decimalState = 1;
                            break;

                        // The state is not reset here. So in 1.2.3 the '3' opens a new number
                        // while in state 2, and only "3" is reported.
                        case 1:
                        case 2:
                            // The number contains more than one decimal, this violates the JSON spec.
                            // Treat this numeric of string.
                            startOfNumber = -1;
                            break;
                    }
                    break;

                // The bracket is left unconsumed so ParseLexerTokens emits it and closes its fold.
                case ']':
                case '}':
                    tryReportNumeric(document, index);
                    // It's finished reading punctuations{',',':'} because it received a matched ']}'.
                    return;

                // Any other character, such as a quote, a letter or '-', ends the run unconsumed.
                default:

					Report($"ConsumeNumbersAndPunctuations", document, startOfPunctuation, index);
					return;
			}
            index++;
        }

        if (startOfNumber != -1)
        {
            // It's reached the end of the file while reading a number.
            tryReportNumeric(document, index);
        }

        // Punctuations found.
        Report($"ConsumeNumbersAndPunctuations", document, startOfPunctuation, index);
    }

    /// <summary>
    /// Produces highlight tokens in scan order, and folds sorted by start offset. lineBuffer holds
    /// the start offset of every line, seeded with 0 for the first line. Only the fold cleanup uses
    /// it.
    /// </summary>
    public static void ParseLexerTokens(
        ReadOnlySpan<char> document,
        out FoldToken[] folds,
        out HighlightToken[] highlights)
    {
        var highlightBuffer = new List<HighlightToken>();
        var foldBuffer = new List<FoldToken>();
        var lineBuffer = new List<int>();
        lineBuffer.Add(0);

        int index = 0;
        int line = 0;

        // CanBePropertyName compares the tops of these stacks to tell whether the innermost open
        // container is an object.
        var objectStarts = new Stack<int>();
        var arrayStarts = new Stack<int>();

        while (index < document.Length)
        {
            char c = document[index];
            if (c <= ' ')
            {
                int whiteSpaceStart = index;
                SkipWhiteSpace(document, lineBuffer, ref index, ref line);
                // SkipWhiteSpace does not move past a control character that is not whitespace.
                // Without this step the loop would stall on such a character.
                if (index == whiteSpaceStart)
                {
                    // Skip control characters that are not white space.
                    index++;
                }
                continue;
            }

            switch (c)
            {
                case '{':
					highlightBuffer.Add(new HighlightToken
					{
						Offset = index,
						EndOffset = index + 1,
						Type = HighlightType.Punctuation
					});

					objectStarts.Push(index);

					index++;
                    break;

                case '}':
					highlightBuffer.Add(new HighlightToken
					{
						Offset = index,
						EndOffset = index + 1,
						Type = HighlightType.Punctuation
					});

					index++;
                    // An unmatched '}' is highlighted but makes no fold.
                    if (objectStarts.Count > 0)
                    {
                        // Popping any '[' left open inside this object stops it from getting a
                        // fold. It also stops it from making later strings in the outer object
                        // look like array items to CanBePropertyName.
                        var startIndexObject = objectStarts.Pop();

                        // Discard all array folds between the previous '{'.
                        while (arrayStarts.Count > 0 && arrayStarts.Peek() > startIndexObject)
                        {
                            arrayStarts.Pop();
                        }

                        // index has already advanced, so the fold runs from the '{' to just past
                        // the '}'.
                        foldBuffer.Add(new FoldToken
                        {
                            Offset = startIndexObject,
                            EndOffset = index,
                            Type = FoldType.Object,
                        });
                    }
                    break;

                case '[':
					highlightBuffer.Add(new HighlightToken
					{
						Offset = index,
						EndOffset = index + 1,
						Type = HighlightType.Punctuation
					});

					arrayStarts.Push(index);
                    index++;
                    break;

                case ']':
					highlightBuffer.Add(new HighlightToken
					{
						Offset = index,
						EndOffset = index + 1,
						Type = HighlightType.Punctuation
					});

					index++;
					if (arrayStarts.Count > 0)
                    {
                        // Likewise, any '{' left open inside the array is dropped. The fold ends
                        // just past the ']'.
                        var startIndexArray = arrayStarts.Pop();

                        // Discard all object folds between the '[' and ']'.
                        while (objectStarts.Count > 0 && objectStarts.Peek() > startIndexArray)
                        {
                            objectStarts.Pop();
                        }

                        foldBuffer.Add(new FoldToken
                        {
                            Offset = startIndexArray,
                            EndOffset = index,
                            Type = FoldType.Object,
                        });
                    }
                    break;

                case 't':
                    // On a match, the four letters are skipped: 3 here plus the shared increment.
                    // Otherwise only the 't' is skipped, so "trueX" gets no token.
                    if (TestTrueKeyword(document, index))
                    {
                        highlightBuffer.Add(new HighlightToken
                        {
                            Offset = index,
                            EndOffset = index + 4,
                            Type = HighlightType.Bool,
                        });
                        index += 3;
                    }
                    index++;
                    break;

                case 'f':
                    // Same as for true, but with five letters; null below uses four.
                    if (TestFalseKeyword(document, index))
                    {
                        highlightBuffer.Add(new HighlightToken
                        {
                            Offset = index,
                            EndOffset = index + 5,
                            Type = HighlightType.Bool,
                        });
                        index += 4;
                    }
                    index++;
                    break;

                case 'n':
                    if (TestNullKeyword(document, index))
                    {
                        highlightBuffer.Add(new HighlightToken
                        {
                            Offset = index,
                            EndOffset = index + 4,
                            Type = HighlightType.Null,
                        });
                        index += 3;
                    }
                    index++;
                    break;

				case '\'':
				case '\"':
					{
						// The key-or-value decision must come before WalkString. It reads only the
						// tokens emitted earlier and the stacks as they stand now.
						int start = index;
						var isPropertyName = CanBePropertyName(document, index, arrayStarts, objectStarts, highlightBuffer);
						// The token ends just past the closing quote. For an unterminated string
						// it ends just past the line break that stopped it, or at the document
						// end.
						WalkString(document, lineBuffer, ref index, ref line);
                        highlightBuffer.Add(new HighlightToken
						{
							Offset = start,
							EndOffset = index,
							Type = isPropertyName ? HighlightType.PropertyName : HighlightType.String,
						});
					}
                    break;

				// Handles commas and colons outside a numeric run, such as those after a string or
				// a '}'.
				case ',':
				case ':':
					{
                        highlightBuffer.Add(new HighlightToken
                        {
                            Offset = index,
                            EndOffset = index + 1,
                            Type = HighlightType.Punctuation
                        });
                        index++;
                    }
                    break;

                // A '/' not followed by '/' or '*' is skipped without a token. startIndex points
                // back at the first slash.
                case '/':
                    index++;
                    if (index < document.Length)
                    {
                        char commentToken = document[index];
                        switch (commentToken)
                        {
                            case '/':
                                {
                                    int startIndex = index - 1;
                                    index++;
                                    // index is now past both slashes. The resulting comment token
                                    // includes the line break that ends it.
                                    WalkSinglelineComment(document, lineBuffer, ref index, ref line);

									highlightBuffer.Add(new HighlightToken
									{
										Offset = startIndex,
										EndOffset = index,
										Type = HighlightType.Comment,
									});
								}
                                break;

                            case '*':
                                {
                                    int startIndex = index - 1;
                                    index++;
                                    // An unterminated block comment runs to the document end. Its
                                    // fold is dropped later by CleanupFolds if it stays on one
                                    // line.
                                    WalkMultilineComment(document, lineBuffer, ref index, ref line);

                                    foldBuffer.Add(new FoldToken
                                    {
                                        Offset = startIndex,
                                        EndOffset = index,
                                        Type = FoldType.Comment,
                                    });

									highlightBuffer.Add(new HighlightToken
									{
										Offset = startIndex,
										EndOffset = index,
										Type = HighlightType.Comment,
									});
								}
                                break;
                        }
                    }
                    break;

                default:
                    // Only a digit starts a numeric run. A leading '-' takes the else branch and
                    // gets no token, while the digits after it still become a Number.
                    if (c is >= '0' and <= '9')
                    {
                        // Lex a number.
                        ConsumeNumbersAndPunctuations(document, highlightBuffer, lineBuffer, ref index, ref line);
                    }
                    else
                    {
                        // Skip this character because we don't know what it is.
                        // If the Json is invalid it shouldn't reach this point.
                        index++;
                    }
                    break;
            }
        }

        // index equals document.Length here, so brackets still open are folded up to the end of
        // the document.
        while (arrayStarts.Count > 0)
        {
            var startIndex = arrayStarts.Pop();
            foldBuffer.Add(new FoldToken
            {
                Offset = startIndex,
                EndOffset = index,
                Type = FoldType.Array,
            });
        }

        while (objectStarts.Count > 0)
        {
            var startIndex = objectStarts.Pop();
            foldBuffer.Add(new FoldToken
            {
                Offset = startIndex,
                EndOffset = index,
                Type = FoldType.Object,
            });
        }

        // Dropping single-line folds relies on the line starts collected during the scan.
        CleanupFolds(foldBuffer, lineBuffer);
        folds = foldBuffer.ToArray();
        highlights = highlightBuffer.ToArray();
    }


    private static bool TryGetNextSpan(
        ReadOnlySequence<char> sequence,
        ref SequencePosition currentPosition,
        ref SequencePosition nextPosition,
        out bool isLastSegment,
        out ReadOnlySpan<char> span)
    {
        span = default;

        while (true)
        {
            SequencePosition previous = currentPosition;
            currentPosition = nextPosition;
            if (!sequence.TryGet(ref nextPosition, out ReadOnlyMemory<char> memory, advance: true))
            {
                // The sequence returns false when it advances to just after the last segment.
                currentPosition = previous;
				isLastSegment = true;
                return false;
            }

            if (memory.Length == 0)
            {
                // Don't advance the current position and try again.
                currentPosition = previous;
            }
            else
            {
				isLastSegment = !sequence.TryGet(ref nextPosition, out _, advance: false);

				span = memory.Span;
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// The caller has already matched the 'n'. The match holds only when the word ends at a
    /// breaking character or at the document end, so "nullable" is not a keyword.
    /// </summary>
    private static bool TestNullKeyword(ReadOnlySpan<char> document, int index)
    {
        if (index + 3 < document.Length &&
            document[index + 1] == 'u' &&
            document[index + 2] == 'l' &&
            document[index + 3] == 'l' &&
            TestNonKeywordBreakingCharacter(document, index + 4))
        {
            return true;
        }

        return false;
    }

    private static bool TestTrueKeyword(ReadOnlySpan<char> document, int index)
    {
        if (index + 3 < document.Length &&
            document[index + 1] == 'r' &&
            document[index + 2] == 'u' &&
            document[index + 3] == 'e' &&
            TestNonKeywordBreakingCharacter(document, index + 4))
        {
            return true;
        }

        return false;
    }

    private static bool TestFalseKeyword(ReadOnlySpan<char> document, int index)
    {
        if (index + 4 < document.Length &&
            document[index + 1] == 'a' &&
            document[index + 2] == 'l' &&
            document[index + 3] == 's' &&
            document[index + 4] == 'e' &&
            TestNonKeywordBreakingCharacter(document, index + 5))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Tells whether the character after a keyword ends it: JSON whitespace, structural
    /// punctuation, the start of a comment, or the end of the document. A lone '/' does not end it.
    /// </summary>
    private static bool TestNonKeywordBreakingCharacter(ReadOnlySpan<char> document, int index)
    {
        if (index < document.Length)
        {
            switch (document[index])
            {
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                case ',':
                case ':':
                case '[':
                case ']':
                case '{':
                case '}':
                    return true;

                case '/':
                    return index + 1 < document.Length && (document[index + 1] == '/' || document[index + 1] == '*');

                default:
                    return false;
            }
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Get rid of fold nodes that start and end on the same line.
    /// </summary>
    private static void CleanupFolds(List<FoldToken> foldNodes, IReadOnlyList<int> lineOffsets)
    {
        // Compacts the list in place. skipCount counts the folds dropped so far, and each kept
        // fold moves skipCount slots left. Example: for [same-line, B, C], B moves to slot 0, C to
        // slot 1, and the last slot is removed.
        int skipCount = 0;
        for (int i = 0; i < foldNodes.Count; i++)
        {
            var startLine = DetermineLine(lineOffsets, foldNodes[i].Offset);
            // Every fold ends at or after its start, so the end search can begin at the start
            // line.
            var endLine = DetermineLine(lineOffsets, foldNodes[i].EndOffset, startLine);

            if (startLine == endLine)
            {
                skipCount++;
            }
            else if (skipCount > 0)
            {
                foldNodes[i - skipCount] = foldNodes[i];
            }
        }

        foldNodes.RemoveRange(foldNodes.Count - skipCount, skipCount);
        // Folds were added in closing order, with inner ones first and unclosed ones last. Sorting
        // puts them in start order.
        foldNodes.Sort(CompareFolds);
    }

    /// <summary>
    /// Returns the zero-based line index that <paramref name="offset"/> is in.
    /// </summary>
    /// <param name="lineOffsets">A sorted list of offsets where each offset is the index of the first character of a line. The first element must be zero.</param>
    /// <param name="offset">The character offset to search for.</param>
    /// <param name="startLine">The line to start the search at.</param>
    /// <returns>The zero-based line index that <paramref name="offset"/> is in, if no line is found, returns list count.</returns>
    private static int DetermineLine(IReadOnlyList<int> lineOffsets, int offset, int startLine = 0)
    {
        // Binary search for the last line start not greater than offset. Example: for [0,10,25]
        // and offset 12, mid 1 gives 10 < 12, so line becomes 1 and the search goes right. Mid 2
        // gives 25 > 12, so high becomes 1 and the loop ends, returning 1. Offset 10 hits exactly
        // and also returns 1.
        int line = -1;

        int high = lineOffsets.Count - 1;
        while (startLine <= high)
        {
            var midPoint = (high + startLine) / 2;
            var midValue = lineOffsets[midPoint];

            var result = midValue.CompareTo(offset);
            if (result < 0)
            {
                line = midPoint;
                startLine = midPoint + 1;
            }
            else if (result > 0)
            {
                high = midPoint - 1;
            }
            else
            {
                line = midPoint;
                break;
            }
        }

        if (line == -1) { line = lineOffsets.Count; }

        return line;
    }

    /// <summary>
    /// Of two folds opening at the same offset, the shorter one sorts first.
    /// </summary>
    private static int CompareFolds(FoldToken x, FoldToken y)
    {
        var value = x.Offset.CompareTo(y.Offset);
        if (value == 0)
        {
            value = x.EndOffset.CompareTo(y.EndOffset);
        }

        return value;
    }

    #region Matchers

    private static void SkipWhiteSpace(ReadOnlySpan<char> document, IList<int> lineBuffer, ref int index, ref int line)
    {
        int start = index;
        while (index < document.Length)
        {
            char c = document[index];
            if (c is '\t' or '\n' or '\r' or ' ')
            {
                // The offset after each '\n' is appended as a line start. This keeps lineBuffer
                // ascending, which DetermineLine needs.
                if (document[index] == '\n')
                {
                    line++;
                    lineBuffer.Add(index + 1);
                }
                index++;
            }
            else
            {
                break;
            }
        }
        Report($"SkipWhiteSpace", document, start, index);
    }

    /// <summary>
    /// Called with index just past "//". Consumes up to and including the next '\n' and returns
    /// true, or stops at the document end and returns false.
    /// </summary>
    private static bool WalkSinglelineComment(ReadOnlySpan<char> document, IList<int> lineBuffer, ref int index, ref int line)
    {
        int start = index;
        while (index < document.Length)
        {
            if (document[index] == '\n')
            {
                line++;
                index++;
                lineBuffer.Add(index);
                Report($"WalkSinglelineComment", document, start, index);
                return true;
            }

            index++;
        }

        Report($"WalkSinglelineComment", document, start, index);
        return false;
    }


    private static void Report(string name, ReadOnlySpan<char> buffer, int start, int end)
    {
    }

    private static bool WalkMultilineComment(ReadOnlySpan<char> utf8Document, IList<int> lineBuffer, ref int index, ref int line)
    {
        int start = index;
        var startLine = line;

        if (index >= utf8Document.Length)
        {
            Report($"WalkMultilineComment", utf8Document, start, index);
            return false;
        }

        if (utf8Document[index] == '\n')
        {
            line++;
            lineBuffer.Add(index + 1);
        }
        index++;

        while (index < utf8Document.Length)
        {
            switch (utf8Document[index])
            {
                case '\n':
                    line++;
                    lineBuffer.Add(index + 1);
                    break;

                case '/':
                    if (utf8Document[index - 1] == '*')
                    {
                        index++;
                        Report($"WalkMultilineComment", utf8Document, start, index);
                        return true;
                    }
                    break;
            }

            index++;
        }

        Report($"WalkMultilineComment", utf8Document, start, index);
        return false;
    }

    /// <summary>
    /// Reads a string opened by the quote at index, either ' or ". The other kind of quote inside
    /// it is ordinary text. Returns true at the matching quote, or false when a line break or the
    /// document end comes first.
    /// </summary>
    private static bool WalkString(ReadOnlySpan<char> document, IList<int> lineBuffer, ref int index, ref int line)
    {
        int start = index;
        // Start token.
        char quote = document[index++];
		while (index < document.Length)
        {
            switch (document[index])
            {
                // A "\r\n" pair is consumed whole and ends the string. A lone '\r' is ordinary
                // text.
                case '\r':
                    if (index + 1 < document.Length && document[index + 1] == '\n')
                    {
                        line++;
                        lineBuffer.Add(index + 1);
                        index += 2;
                        Report($"WalkString", document, start, index);
						return false;
                    }
                    break;

                case '\n':
                    line++;
                    lineBuffer.Add(index + 1);
                    index++;
                    Report($"WalkString", document, start, index);
					return false;

                case '\\':
                    // Skip the escaped character so an escaped quote does not close the string.
                    if (index + 1 < document.Length && document[index + 1] != '\n' && document[index + 1] != '\r')
                    {
                        // The loop's own increment then steps past the escaped character. Before a
                        // line break nothing is skipped, so the break still ends the string.
                        index++;
                    }
                    break;

                case '"':
				case '\'':
					if (document[index] == quote)
                    {
                        index++;
                        Report($"WalkString", document, start, index);
                        return true;
                    }
                    break;
            }
            index++;
        }

        Report($"WalkString", document, start, index);
        return false;
    }

	#endregion
}
