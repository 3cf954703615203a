/*
 * Scans JSON-like text in one forward pass and produces two things: highlight tokens for
 * punctuation, strings, property names, numbers, keywords and comments, and fold regions for
 * bracketed blocks and block comments. ParseLexerTokens switches on the current character and
 * hands longer runs to the walker methods. Those methods all advance a shared index passed by ref
 * and append the start of each new line to a shared list of line offsets. Two stacks of open '{'
 * and '[' offsets pair brackets into folds and let CanBePropertyName decide whether a string is a
 * key. At the end, folds are cut down to those that span several lines and are sorted by position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Has no fields, so every ParseLexerTokens call builds its own lists and stacks and shares
    /// nothing with other calls.
    /// </summary>
    public static class JsonLexer
    {
        /// <summary>
        /// Offset is the first character of the region and EndOffset is one past the last. For
        /// example, a '{' at 4 closed by a '}' at 20 gives the region 4..21.
        /// </summary>
        [DebuggerDisplay("{Type} - {Offset}..{EndOffset}")]
        public struct FoldToken
        {
            public FoldType Type;
            public int      Offset;
            public int      EndOffset;
        }

        /// <summary>
        /// The same end-exclusive rule as FoldToken applies. Punctuation tokens are always one
        /// character wide, and CanBePropertyName relies on that width.
        /// </summary>
        [DebuggerDisplay("{Type} - {Offset}..{EndOffset}")]
        public struct HighlightToken
        {
            public HighlightType Type;
            public int           Offset;
            public int           EndOffset;
        }

        public enum FoldType
        {
            Unknown,

            /// <summary>
            /// Collapsible block encapsulated in {}.
            /// </summary>
            Object,

            /// <summary>
            /// Collapsible block encapsulated in [].
            /// </summary>
            Array,

            /// <summary>
            /// Collapsible comment block.  This is invalid, but has been used for collapsible metadata in Sublime Text.
            /// </summary>
            Comment
        }

        /// <summary>
        /// A quoted string gets PropertyName only when CanBePropertyName finds it in key position
        /// inside an object; otherwise it gets String.
        /// </summary>
        public enum HighlightType
        {
            /// <summary>
            /// None is the zero value, so a default HighlightToken carries it.
            /// </summary>
            None,

            Comment,
            String,
            PropertyName,
            Punctuation,

            Number,
            Null,
            Bool
        }
        
        /// <summary>
        /// Converts the JsonSchema file contents into an array of HighlightToken records that describe how the document should be 
        /// syntax-highlighted and an array of FoldToken records that describe how blocks within the file should be folded for
        /// a code-folding feature.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="folds"></param>
        /// <param name="highlights"></param>
        public static void ParseLexerTokens(ReadOnlySpan<char> document, out FoldToken[] folds, out HighlightToken[] highlights)
        {
            // Tokens are appended in the order the scan reaches them, so their offsets increase.
            // CanBePropertyName depends on this when it walks the list backwards.
            List<HighlightToken> highlightNodes = new List<HighlightToken>();
            // Folds are appended when the closing bracket is reached, so inner blocks come before
            // the blocks that contain them; CleanupFolds sorts them afterwards.
            List<FoldToken>      foldNodes      = new List<FoldToken>();
            // Holds the start offset of each line in ascending order. DetermineLine
            // binary-searches this list, so the order must hold.
            List<int>            lineOffsets    = new List<int>();
            
            lineOffsets.Add(0);

            int index = 0;
            int line  = 0;

            // Offsets of '{' and '[' that are still open. Comparing the two tops shows which kind
            // of bracket is the innermost one.
            Stack<int> objectStarts = new Stack<int>();
            Stack<int> arrayStarts  = new Stack<int>();

            // Every case below advances index by at least one, which is what makes the loop
            // finish.
            while (index < document.Length)
            {
                char token = document[index];

                switch (token)
                {
                    case ':':
                    case ',':
                        highlightNodes.Add(new HighlightToken 
                        {
                            Offset = index,
                            EndOffset = index+1,
                            Type = HighlightType.Punctuation
                        });
                        index += 1;
                        break;
                    case '{':
                        highlightNodes.Add(new HighlightToken 
                        {
                            Offset = index,
                            EndOffset = index+1,
                            Type = HighlightType.Punctuation
                        });
                        // The offset is kept until a matching '}' pops it to form a fold.
                        objectStarts.Push(index);
                        index += 1;
                        break;
                    case '}':
                        highlightNodes.Add(new HighlightToken 
                        {
                            Offset = index,
                            EndOffset = index+1,
                            Type = HighlightType.Punctuation
                        });
                        index += 1;

                        // A '}' with no open object is only highlighted and produces no fold.
                        if (objectStarts.Count > 0)
                        {
                            int objectStart = objectStarts.Pop();

                            // Drops arrays opened inside this object and left unclosed, so a later
                            // ']' cannot pair with them. For example, in "{ [ }" the '[' at 2 is
                            // discarded when the object at 0 closes, and that array gets no fold.
                            while (arrayStarts.Count > 0 && arrayStarts.Peek() > objectStart)
                            {
                                arrayStarts.Pop();
                            }

                            // The fold runs from the '{' to one past the '}'.
                            foldNodes.Add(new FoldToken 
                            {
                                Offset = objectStart,
                                EndOffset = index,
                                Type = FoldType.Object
                            });
                        }
                        break;
                    case '[':
                        highlightNodes.Add(new HighlightToken 
                        {
                            Offset = index,
                            EndOffset = index+1,
                            Type = HighlightType.Punctuation
                        });

                        arrayStarts.Push(index);
                        index += 1;
                        break;
                    case ']':
                        highlightNodes.Add(new HighlightToken 
                        {
                            Offset = index,
                            EndOffset = index+1,
                            Type = HighlightType.Punctuation
                        });
                        index += 1;

                        if (arrayStarts.Count > 0)
                        {
                            int arrayStart = arrayStarts.Pop();

                            // Mirrors the '}' case: objects opened inside this array and never
                            // closed are discarded.
                            while (objectStarts.Count > 0 && objectStarts.Peek() > arrayStart)
                            {
                                objectStarts.Pop();
                            }

                            foldNodes.Add(new FoldToken 
                            {
                                Offset = arrayStart,
                                EndOffset = index,
                                Type = FoldType.Object
                            });
                        }
                        break;
                    case '"':
                    case '\'':
                        int startIndex = index;

                        // This is decided before WalkString runs, so the check sees only the
                        // tokens that come before this string.
                        bool canBePropertyNameIfItheWouldBeOne = CanBePropertyName(document, index, arrayStarts, objectStarts, highlightNodes);
                        
                        // Moves index past the closing quote, or past a line break or to the end
                        // of the text if the string is not closed.
                        WalkString(document, lineOffsets, ref index, ref line);

                        // The token includes both quotes. A string with no closing quote stops at
                        // the line break or at the end of the text.
                        highlightNodes.Add(new HighlightToken 
                        {
                            Offset = startIndex,
                            EndOffset = index,
                            Type = canBePropertyNameIfItheWouldBeOne ? HighlightType.PropertyName : HighlightType.String
                        });
                        break;
                    case 'n':
                        // The keyword is only taken when the next four characters match and are
                        // followed by a breaking character. Otherwise, for example with "nul",
                        // only the 'n' is skipped.
                        if (TestNullKeyword(document, index))
                        {
                            highlightNodes.Add(new HighlightToken 
                            {
                                Offset = index,
                                EndOffset = index+4,
                                Type = HighlightType.Null
                            });
                            // Together with the shared increment below, this moves index past all
                            // 4 letters.
                            index += 3;
                        }

                        index += 1;
                        break;
                    case 't':
                        if (TestTrueKeyword(document, index))
                        {
                            highlightNodes.Add(new HighlightToken 
                            {
                                Offset = index,
                                EndOffset = index+4,
                                Type = HighlightType.Bool
                            });
                            index += 3;
                        }

                        index += 1;
                        break;
                    case 'f':
                        if (TestFalseKeyword(document, index))
                        {
                            highlightNodes.Add(new HighlightToken 
                            {
                                Offset = index, 
                                EndOffset = index + 5,
                                Type = HighlightType.Bool
                            });
                            // 4 here plus the shared 1 below skips all 5 letters of "false".
                            index += 4;
                        }

                        index += 1;
                        break;

                    case ' ': // skip white space
                    case '\t':
                    case '\n':
                    case '\r':
                        {
                            int initialIndex = index;

                            SkipWhiteSpace(document, lineOffsets, ref index, ref line);

                            // Keeps the main loop moving if SkipWhiteSpace ever returns without
                            // consuming the current character.
                            if (initialIndex == index)
                            {
                                index += 1;
                            }

                            break;
                        }
                        
                    case '/':
                        // Steps past the '/'. A lone '/', or a '/' followed by anything other than
                        // '*' or '/', is skipped and nothing else happens.
                        index += 1;

                        if (index < document.Length)
                        {
                            switch (document[index])
                            {
                                case '*': // walk comment block
                                {
                                    // The comment token and the fold start at the '/', one
                                    // character before the current index.
                                    int startIndex2 = index - 1;

                                    // Steps past the '*', so WalkMultilineComment begins on the
                                    // first character inside the comment.
                                    index += 1;

                                    WalkMultilineComment(document, lineOffsets, ref index, ref line);
                                    // Every block comment becomes a Comment fold. CleanupFolds
                                    // later removes the ones that start and end on the same line.
                                    foldNodes.Add(new FoldToken 
                                    {
                                        Offset = startIndex2,
                                        EndOffset = index,
                                        Type = FoldType.Comment
                                    });
                                    
                                    highlightNodes.Add(new HighlightToken 
                                    {
                                        Offset = startIndex2,
                                        EndOffset = index,
                                        Type = HighlightType.Comment
                                    });
                                    break;
                                }

                                case '/':
                                {
                                    int startIndex2 = index - 1;

                                    index += 1;

                                    // The walk includes the terminating '\n', so the comment token
                                    // ends at the start of the next line.
                                    WalkSinglelineComment(document, lineOffsets, ref index, ref line);
                                    
                                    highlightNodes.Add(new HighlightToken 
                                    {
                                        Offset = startIndex2,
                                        EndOffset = index,
                                        Type = HighlightType.Comment
                                    });
                                    break;
                                }
                            }
                        }
                        break;

                    default:
                        if (token >= '0' && token <= '9')
                        {
                            // Can consume several numbers with their ',' and ':' punctuation in
                            // one call. For example, in "[1, 2]" it starts at '1' and returns on
                            // ']', leaving that bracket for this loop to close.
                            ConsumeNumbersAndPunctuations(document, highlightNodes, lineOffsets, ref index, ref line);
                        }
                        else
                        {
                            // Any other character, including letters that are not keywords, is
                            // skipped without a token.
                            index += 1;
                        }

                        break;
                }
            }

            // process dangling arrays
            while (arrayStarts.Count > 0)
            {
                // Brackets left open at the end fold to the end of the text. For example, an
                // unclosed '[' at 5 in a 40-character text gives the region 5..40.
                int objectStart = arrayStarts.Pop();

                foldNodes.Add(new FoldToken 
                {
                    Offset = objectStart,
                    EndOffset = index,
                    Type = FoldType.Array
                });
            }
            
            // process dangling objects
            while (objectStarts.Count > 0)
            {
                int objectStart = objectStarts.Pop();

                foldNodes.Add(new FoldToken 
                {
                    Offset = objectStart,
                    EndOffset = index,
                    Type = FoldType.Object
                });
            }

            // Drops the folds that begin and end on the same line, then sorts the rest by
            // position.
            CleanupFolds(foldNodes, lineOffsets);

            folds      = foldNodes.ToArray();
            highlights = highlightNodes.ToArray();
        }

        /// <summary>
        /// Decides whether the string at index sits in key position. The innermost open bracket
        /// must be an object. Then, scanning backwards towards that '{', the first PropertyName,
        /// value or closing bracket found settles the answer. For example, in { "a" : "b", "c" : 1
        /// }, "a" finds nothing before the '{' and is a key. "b" finds PropertyName "a" and is a
        /// value. "c" finds the String "b" and is a key.
        /// </summary>
        static bool CanBePropertyName(ReadOnlySpan<char> utf8Document
            , int index
            , Stack<int> arrayStarts, Stack<int> objectStarts
            , IReadOnlyList<HighlightToken> highlights)
        {
            int objectStack = objectStarts.Count;
            int arrayStack  = arrayStarts.Count;

            if (objectStack == 0)
            {
                return false;   // Outside of object
            }

            int objectIndex = objectStarts.Peek();

            // If the newest open '[' comes after the newest open '{', the string is an array
            // element and cannot be a key.
            if (arrayStack > 0 && objectIndex < arrayStarts.Peek()) 
            {
                return false;   // There is no object start but there is an array start. Therefore we are in an array.
            }

            // There is one object start and an array start (if any) is before an object start.
            // Find (backwards) the first punctuation or property name.
            for (int i = highlights.Count - 1; i >= 0; i--)
            {
                var node = highlights[i];

                // Every token at or before the object's own '{' belongs to an outer scope and is
                // not considered.
                if (node.Offset <= objectIndex)
                {
                    // We have crossed the beginning of an object. This field can be a PropertyName
                    break;
                }

                switch (node.Type)
                {
                    case HighlightType.PropertyName:
                        return false;    // There is already a PropertyName.

                    case HighlightType.Punctuation:

                        // { "Valid"  : 10, " Errors" : [ "an a b c d e f g" ] }
                        //                              ^- last punctuation is ']', this is PropertyName
                        // { "valid" : false, "Errors : [ "a b c d e f g" ] }
                        //                              
                        // { "Description" : {"Text" : "This is a test"}, "Errors" : ["Error text"], "Valid":true }

                        if (node.Offset == node.EndOffset - 1)
                        {
                            char token = utf8Document[node.Offset];

                            if (token == ']' || token == '}')
                            {
                                return true;    // This Punctuation indicates a PropertyName
                            }
                        }
                        break;

                    // A value already follows the last key, so this string starts the next member.
                    case HighlightType.String:
                    case HighlightType.Number:
                    case HighlightType.Null:
                    case HighlightType.Bool:
                        return true;    // This is a PropertyName. There can't be 2 PropertyName in a row inside an object
                }
            }

            // Nothing decisive lies between the '{' and the string; for example, the first string
            // after the '{'.
            return true;    // We can set the PropertyName
        }

        /// <summary>
        /// Consumes numbers until non number is reached.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="highlights"></param>
        /// <param name="lineBuffer"></param>
        /// <param name="index"></param>
        static void ConsumeNumbersAndPunctuations(ReadOnlySpan<char> document, IList<HighlightToken> highlights, IList<int> lineBuffer, ref int index, ref int line)
        {
            // idle means no '.' has been seen in the current number, fraction means a '.' was just
            // seen with no digit after it, and and_else means digits have followed the '.'.
            const int idle      = 0;
            const int fraction  = 1;
            const int and_else  = 2;

            int initial = index;
            // -1 means no number is open. Otherwise this is the offset of the open number's first
            // digit.
            int number  = -1;       // Initial position of the number
            int status  = idle;     // idle | fraction | else

            while (index < document.Length)
            {
                char token = document[index];
                switch (token)
                {
                    case '0': case '1': case '2': case '3': case '4': 
                    case '5': case '6': case '7': case '8': case '9':
                        // The first digit opens a number. A digit right after '.' moves the state
                        // to and_else, so "1.5" is valid.
                        if (number == -1)
                        {
                            number = index;
                        }
                        else if (status == fraction)
                        {
                            status = and_else;
                        }
                        break;

                    case '.':
                        if (status == idle)
                        {
                            status = fraction;
                        }
                        else if (status == fraction || status == and_else)
                        {
                            // A second '.' abandons the number currently open.
                            number = -1;
                        }
                        break;

                    case ',':
                    case ':':
                        if (number != -1)
                        {
                            // A number that ends directly after its '.', such as "1.", gets no
                            // Number token.
                            if (status != fraction)
                            {
                                highlights.Add(new HighlightToken
                                {
                                    Offset = number,
                                    EndOffset = index,
                                    Type = HighlightType.Number
                                });                                
                            }
                            number = -1;
                        }
                        // The separator ends the number, so the next number starts again in the
                        // idle state.
                        status = idle;
                        highlights.Add(new HighlightToken
                        {
                            Offset = index,
                            EndOffset = index + 1,
                            Type = HighlightType.Punctuation
                        });
                        break;

                    case ']':
                    case '}':
                        if (number != -1)
                        {
                            if (status != fraction)
                            {
                                highlights.Add(new HighlightToken
                                {
                                    Offset = number,
                                    EndOffset = index,
                                    Type = HighlightType.Number
                                });                                
                            }
                            number = -1;
                        }
                        // The bracket is not consumed. The main loop sees it next and closes the
                        // matching fold.
                        return;

                    case '\t': case '\n': case '\r': case ' ':
                        if (number != -1)
                        {
                            if (status != fraction)
                            {
                                highlights.Add(new HighlightToken
                                {
                                    Offset = number,
                                    EndOffset = index,
                                    Type = HighlightType.Number
                                });                                
                            }
                            number = -1;
                        }
                        status = idle;
                        // Spaces, tabs and '\r' only end the current number. A '\n' is consumed,
                        // its line start is recorded, and the run ends.
                        if (document[index] == '\n')
                        {
                            line += 1;
                            index += 1;
                            lineBuffer.Add(index);

                            Report("ConsumeNumbersAndPunctuations", document, initial, index);
                            return;
                        }
                        break;

                    default:
                        // Any other character, such as a quote or a letter, ends the run with
                        // index left on it for the main loop.
                        Report("ConsumeNumbersAndPunctuations", document, initial, index);
                        return;
                }

                index += 1;
            }

            // Closes a number that runs to the end of the text, under the same rule that skips a
            // number ending in '.'.
            if (number != -1 && status != fraction)
            {
                highlights.Add(new HighlightToken
                {
                    Offset = number,
                    EndOffset = index,
                    Type = HighlightType.Number
                });
            }
            
            Report("ConsumeNumbersAndPunctuations", document, initial, index);
        }

        /// <summary>
        /// The caller has already matched the 'n' at index. This checks the next three letters and
        /// that the character after them breaks the word: "null," matches and "nullable" does not.
        /// </summary>
        static bool TestNullKeyword(ReadOnlySpan<char> document, int index)
        {
            if (index + 3 < document.Length
                && document[index + 1] == 'u'
                && document[index + 2] == 'l'
                && document[index + 3] == 'l'
                && TestNonKeywordBreakingCharacter(document, index + 4))
            {
                return true;
            }

            return false;
        }

        static bool TestTrueKeyword(ReadOnlySpan<char> document, int index)
        {
            if (index + 3 < document.Length
                && document[index + 1] == 'r'
                && document[index + 2] == 'u'
                && document[index + 3] == 'e'
                && TestNonKeywordBreakingCharacter(document, index + 4))
            {
                return true;
            }

            return false;
        }

        static bool TestFalseKeyword(ReadOnlySpan<char> document, int index)
        {
            // "false" has one more letter than "null" and "true", so the bounds check reaches
            // index + 4.
            if (index + 4 < document.Length
                && document[index + 1] == 'a'
                && document[index + 2] == 'l'
                && document[index + 3] == 's'
                && document[index + 4] == 'e'
                && TestNonKeywordBreakingCharacter(document, index + 5))
            {
                return true;
            }

            return false;
        }

        static bool TestNonKeywordBreakingCharacter(ReadOnlySpan<char> document, int index)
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
                        return (index + 1 < document.Length 
                            && (document[index + 1] == '/' || document[index + 1] == '*'));

                    default:
                        return false;
                }
            }

            // The end of the document does not break the keyword.
            return true;
        }

        static void CleanupFolds(List<FoldToken> foldNodes, IReadOnlyList<int> lineOffsets)
        {
            // capture folds, do not include blocks that start and finish on the same line
            // folds are in order of when the closing block/bracket is hit, so they are sorted afterwards
            int excludedCount  = 0;  

            // Compacts the list in place. Each fold that is kept moves left by the number excluded
            // so far. For example, with [A one-line, B, C], B moves to slot 0 and C to slot 1.
            for (int i = 0; i < foldNodes.Count; i++)
            {
                int startLine  = DetermineLine(lineOffsets, foldNodes[i].Offset);
                // A fold cannot end on an earlier line than it starts, so the search for the end
                // line begins at startLine.
                int finishLine = DetermineLine(lineOffsets, foldNodes[i].EndOffset, startLine);

                if (startLine == finishLine)
                {
                    excludedCount += 1;
                }
                else
                {
                    if (excludedCount > 0)
                    {
                        foldNodes[i - excludedCount] = foldNodes[i];
                    }
                }
            }

            // After compaction the last excludedCount entries are leftover copies, so they are
            // removed.
            foldNodes.RemoveRange(foldNodes.Count - excludedCount, excludedCount);
            foldNodes.Sort(new Comparison<FoldToken>(CompareFolds));
        }

        static int DetermineLine(IReadOnlyList<int> lineOffsets, int offset, int startLine = 0)
        {
            int line     = -1;
            int finished = lineOffsets.Count - 1;

            while (startLine <= finished)
            {
                int i        = (finished + startLine) / 2;
                int testPos  = lineOffsets[i];
                int cmpRes   = testPos.CompareTo(offset);

                if (cmpRes < 0)
                {
                    // This line starts before offset, so it is a candidate; the search continues
                    // with later lines that might also qualify.
                    line         = i;
                    startLine    = i + 1;
                }
                else if (cmpRes > 0)
                {
                    finished     = i - 1;
                }
                else
                {
                    line         = i;
                    break;
                }
            }

            // If no line start in the searched range is at or before offset, the result is one
            // past the last line index.
            if (line == -1)
            {
                line = lineOffsets.Count;
            }

            return line;
        }

        /// <summary>
        /// Orders folds by start offset, with ties broken by end offset, both ascending.
        /// </summary>
        static int CompareFolds(FoldToken x, FoldToken y)
        {
            int result = x.Offset.CompareTo(y.Offset);
            if (result == 0)
            {
                result = x.EndOffset.CompareTo(y.EndOffset);
            }
            return result;
        }

        /// <summary>
        /// Stops with index on the first character that is not whitespace. The start of the
        /// following line is recorded after each '\n', while '\r' is simply skipped.
        /// </summary>
        static void SkipWhiteSpace(ReadOnlySpan<char> document, IList<int> lineBuffer, ref int index, ref int line)
        {
            int start = index;

            while (index < document.Length)
            {
                switch (document[index])
                {
                    case '\n':
                        line += 1;
                        lineBuffer.Add(index+1);
                        break;

                    case ' ':
                    case '\r':
                    case '\t':
                        break;

                    default:
                        Report("SkipWhiteSpace", document, start, index);
                        return;
                }

                index++;
            }

            Report("SkipWhiteSpace", document, start, index);
        }

        /// <summary>
        /// Entered after the "//". Consumes up to and including the '\n' and returns true, or
        /// returns false if the text ends first.
        /// </summary>
        static bool WalkSinglelineComment(ReadOnlySpan<char> document, IList<int> lineBuffer, ref int index, ref int line)
        {
            int start = index;

            while (index < document.Length)
            {
                if (document[index] == '\n')
                {
                    line += 1;
                     index+=1;
                    lineBuffer.Add(index);

                    Report("WalkSinglelineComment", document, start, index);
                    return true;
                }

                index += 1;
            }

            Report("WalkSinglelineComment", document, start, index);
            return false;
        }
        
        /// <summary>
        /// Takes a routine name and a start..end range of the text. Its body is empty, so the calls
        /// from the walkers do not affect the results.
        /// </summary>
        static void Report(string name, ReadOnlySpan<char> buffer, int start, int end)
        {
        }

        static bool WalkMultilineComment(ReadOnlySpan<char> utf8Document, IList<int> lineBuffer, ref int index, ref int line)
        {
            int start = index;

            if (index >= utf8Document.Length)
            {
                return false;
            }

            if (utf8Document[index] == '\n')
            {
                line += 1;
                lineBuffer.Add(index+1);                
            }

            index += 1;

            while (index < utf8Document.Length)
            {
                switch (utf8Document[index])
                {
                    case '\n':
                        line += 1;
                        lineBuffer.Add(index + 1);
                        break;

                    case '/':
                        // Reading index - 1 is within range, because the loop starts one character
                        // past start.
                        if (utf8Document[index - 1] == '*')
                        {
                            index+=1;

                            Report("WalkMultilineComment", utf8Document, start, index);
                            return true;
                        }
                        break;
                }

                index+=1;
            }

            Report("WalkMultilineComment", utf8Document, start, index);
            return false;
        }

        /// <summary>
        /// Entered on the opening quote, which may be '"' or '\''. Returns true with index past the
        /// matching closing quote. Returns false if a line break or the end of the text comes
        /// first.
        /// </summary>
        static bool WalkString(ReadOnlySpan<char> document, IList<int> lineBuffer, ref int index, ref int line)
        {
            int  start    = index;
            // Only the same kind of quote closes the string, so a '"' inside a single-quoted
            // string is plain text.
            char quote    = document[index++];
            bool esscaped = false;

            while (index < document.Length)
            {
                bool resetEsscaped = false;

                switch (document[index])
                {
                    case '\\':
                        // Each backslash toggles the escape flag, which then covers exactly one
                        // following character. For example, in "a\\" the second backslash clears
                        // the flag and the quote after it closes the string, while in "a\"" the
                        // quote is escaped.
                        esscaped = !esscaped;
                        if (esscaped)
                        {
                            resetEsscaped = true;
                        }
                        break;

                    case '\r':
                        // A '\r' ends the string only when a '\n' follows it. A lone '\r' stays
                        // part of the string.
                        if (index + 1 < document.Length && document[index + 1] == '\n')
                        {
                            line += 1;
                            lineBuffer.Add(index+1);
                            index += 2;

                            Report("WalkString", document, start, index);
                            return false;
                        }
                        break;

                    case '\n':
                        // A raw newline ends the string without a closing quote. The start of the
                        // next line is recorded and index moves past the newline.
                        line += 1;
                        lineBuffer.Add(index+1);
                        index += 1;

                        Report("WalkString", document, start, index);
                        return false;

                    default:
                        if (!esscaped && (document[index] == quote))
                        {

                            index += 1;

                            Report("WalkString", document, start, index);
                            return true;
                        }
                        break;
                }

                // Clears the flag after any character except the backslash that just set it.
                if (!resetEsscaped)
                {
                    esscaped = false;
                }

                index += 1;
            }

            Report("WalkString", document, start, index);
            return false;
        }

    }
}
