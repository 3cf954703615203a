/*
 * Parses a JSONPath-style query, given as UTF-8 bytes, into tokens headed by a root token, plus a
 * bit stack that marks the steps reached through '..'. TryParse checks the leading '$' and feeds
 * the rest to TryParseToken one step at a time. Bracket content goes to TryParseFromBrackets, and
 * '?(...)' filters go to TryParseFilter, whose operator lists TryResolveGroup folds into And/Or
 * nodes with '&&' binding tighter than '||'. Errors go to an optional per-thread report opened by
 * UseParserDebug and closed by disposing it. Without a report, the Set helpers do nothing and a
 * failure shows only as a false return.
 */
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.Nt.Collections;
using System;
using System.Buffers;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using RALROVO.Core.JPath.Expressions;
using RALROVO.Core.JPath.Utility;

namespace RALROVO.Core.JPath
{
    /// <summary>
    /// All entry points are static, and the only shared state is the thread-static diagnostic
    /// report, so each thread parses against its own report slot.
    /// </summary>
    public static class JPathFactory
    {
        #region Tokens

        /// <summary>
        /// These are the ASCII bytes the parser dispatches on. Paths are compared byte by byte
        /// after UTF-8 encoding, and every byte of a multi-byte UTF-8 character is 0x80 or above,
        /// so such characters in names never match these values.
        /// </summary>
        private const byte GlobalMarker = (byte)'$';
        private const byte BracketStart = (byte)'[';
        private const byte BracketEnd = (byte)']';
        private const byte Dot = (byte)'.';
        private const byte Wildcard = (byte)'*';
        private const byte QuestionMark = (byte)'?';
        private const byte Minus = (byte)'-';
        private const byte Colon = (byte)':';
        private const byte Quote = (byte)'\'';
        private const byte DoubleQuote = (byte)'\"';
        private const byte Comma = (byte)',';
        private const byte AtSign = (byte)'@';
        private const byte ParenthesesStart = (byte)'(';
        private const byte ParenthesesEnd = (byte)')';
        private const byte Space = (byte)' ';
        private const byte EqualSign = (byte)'=';
        private const byte OrSign = (byte)'|';
        private const byte AndSign = (byte)'&';
        private const byte ExclamationMark = (byte)'!';
        private const byte LowerSign = (byte)'<';
        private const byte GreaterSign = (byte)'>';

        #endregion

        /// <summary>
        /// These are the first bytes of the false, true and null keywords; TryParseFiltervalue
        /// switches on them before it checks the remaining bytes.
        /// </summary>
        private const byte LowerCaseN = 0x6E;
        private const byte LowerCaseF = 0x66;
        private const byte LowerCaseT = 0x74;

        #region Diagnostic

        /// <summary>
        /// Reason recorded for the last parse on a thread that has an active report. A fresh report
        /// starts as Unknown, and NoError is written only when the byte overload of TryParse
        /// finishes successfully.
        /// </summary>
        public enum ErrorType
        {
            Unknown,
            NoError,
            UnexpectedToken,
            NotEnoughCharacters,
            EmptyBrackets,
            UnexpectedFilterValue,
            InvalidPredicate,
            OutOfRangeValue
        }

        /// <summary>
        /// Diagnostic result handed out by UseParserDebug. The parse methods fill it in as a side
        /// effect when they run on the same thread, and it must be disposed on that thread to free
        /// the slot for the next report.
        /// </summary>
        public class ErrorReport : IDisposable
        {
            #region Fields

            private ErrorType m_Error;

            /// <summary>
            /// Byte offset into the parsed UTF-8 path. TryParse advances it past '$' and past each
            /// completed step, and an unexpected-token error adds the index of the offending byte
            /// within the current step.
            /// </summary>
            internal int TokenOffset;

            /// <summary>
            /// Subtracted from the next step advance in MoveTokenOffset and then reset to zero;
            /// UseParserDebug starts it at zero.
            /// </summary>
            internal int LocalOffset;

            #endregion

            #region Properties

            /// <summary>
            /// Read-only view of TokenOffset for callers. It counts UTF-8 bytes, not chars, even
            /// when the char overload of TryParse was used.
            /// </summary>
            public int Offset => TokenOffset;

            public ErrorType Error
            {
                get => m_Error;
                set => m_Error = value;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Closes the report. It throws unless this instance is the one currently active on the
            /// calling thread, so a second Dispose, or a Dispose from another thread, fails instead
            /// of clearing a different report.
            /// </summary>
            public void Dispose()
            {
                if (!ReferenceEquals(m_ErrorReport, this))
                {
                    throw new InvalidOperationException("Unexpected state");
                }

                // Clearing the slot turns diagnostics off again and lets UseParserDebug open a new
                // report.
                m_ErrorReport = null;
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// One slot per thread. Null means no diagnostics are being collected, and every Set and
        /// Move helper returns without doing anything.
        /// </summary>
        [ThreadStatic]
        private static ErrorReport m_ErrorReport;
        /// <summary>
        /// Converts a UTF-8 path into tokens. On success tokens[0] is RootToken, and for each i the
        /// i-th pushed bit of isRecursiveStack tells whether tokens[i] followed '..'; the root gets
        /// false. Example: '$.store..book[0]' yields Root, the name 'store', the name 'book'
        /// (recursive) and index 0. On failure tokens is empty, and an active report names the
        /// error.
        /// </summary>
        public static bool TryParse(
            ReadOnlySpan<byte> path,
            out JPathTokenBase[] tokens,
            out BitStack64 isRecursiveStack)
        {
            // Both outputs are set before any check, so each false return leaves an empty token
            // array and a default stack.
            tokens = Array.Empty<JPathTokenBase>();
            isRecursiveStack = default;

            // The first byte must be '$'; an empty span is reported as an unexpected token at
            // offset 0.
            if (path.IsEmpty || path[0] != GlobalMarker)
            {
                SetUnexpectedToken(0);
                return false;
            }

            // The '$' byte is consumed, and the report offset follows it so that errors in the
            // first step are measured from index 1.
            var parseBuffer = path.Slice(1);
            MoveTokenOffset(1);

            var tokensBuilder = new List<JPathTokenBase>();
            // Root is added unconditionally, so '$' alone parses to a single RootToken.
            tokensBuilder.Add(RootToken.Instance);

            // Root's bit keeps the stack aligned with the token list at one bit per token.
            isRecursiveStack.Push(false);
            while (!parseBuffer.IsEmpty)
            {
                // Length before the step is parsed; the difference afterward is the number of
                // bytes the step used, which advances the report offset.
                var previousLength = parseBuffer.Length;
                if (!TryParseToken(parseBuffer, out parseBuffer, out var token, out var isRecursive))
                {
                    // TryParseToken has already recorded the error, and the partial token list is
                    // dropped.
                    return false;
                }

                isRecursiveStack.Push(isRecursive);
                tokensBuilder.Add(token);

                MoveTokenOffset(previousLength - parseBuffer.Length);
            }

            tokens = tokensBuilder.ToArray();
            // Replaces the Unknown state of an active report.
            SetNoError();
            return true;
        }

        /// <summary>
        /// Char overload: it encodes the path to UTF-8 in a pooled buffer and parses those bytes.
        /// Names and string literals kept in tokens are copied out with ToArray, so the buffer can
        /// go back to the pool once parsing ends. Error offsets refer to the encoded bytes.
        /// </summary>
        public static bool TryParse(
            ReadOnlySpan<char> path,
            out JPathTokenBase[] tokens,
            out BitStack64 isRecursiveStack)
        {
            var encoding = Encoding.UTF8;
            var byteCount = encoding.GetByteCount(path);

            // The pool may return a larger array than requested, so only the first byteCount bytes
            // are passed on.
            var checkedPath = ArrayPool<byte>.Shared.Rent(byteCount);
            try
            {
                // GetBytes reports how many bytes it actually wrote, and that count bounds the
                // slice below.
                byteCount = encoding.GetBytes(path, checkedPath.AsSpan());

                return TryParse(checkedPath.AsSpan(0, byteCount), out tokens, out isRecursiveStack);
            }
            finally
            {
                // The array is returned in finally, so an exception during parsing still gives it
                // back.
                ArrayPool<byte>.Shared.Return(checkedPath);
            }
        }

        /// <summary>
        /// Parses one step from the front of tokenBuffer and returns the token, the unparsed rest,
        /// and whether the step was '..'. The first byte is read unchecked, so tokenBuffer must not
        /// be empty. Accepted forms are '.name', '.*', '.[...]', '..name', '..*', '..[...]' and
        /// '[...]'. Anything else fails with an error at the offending byte's index within the
        /// step.
        /// </summary>
        private static bool TryParseToken(
            ReadOnlySpan<byte> tokenBuffer,
            out ReadOnlySpan<byte> remainingBuffer,
            out JPathTokenBase token,
            out bool isRecursive)
        {
            isRecursive = false;
            var ch = tokenBuffer[0];
            switch (ch)
            {
                case Dot:
                    {
                        // A lone trailing '.' has nothing to name.
                        if (tokenBuffer.Length < 2)
                        {
                            SetNotEnoughCharacters();
                            remainingBuffer = default;
                            token = default;
                            return false;
                        }

                        switch (tokenBuffer[1])
                        {
                            // A second dot means recursive descent. The step still needs a target
                            // after '..', so '$..' fails here.
                            case Dot:
                                isRecursive = true;
                                if (tokenBuffer.Length < 3)
                                {
                                    SetNotEnoughCharacters();
                                    remainingBuffer = default;
                                    token = default;
                                    return false;
                                }

                                switch (tokenBuffer[2])
                                {
                                    // '..*' matches every descendant and uses three bytes.
                                    case Wildcard:
                                        remainingBuffer = tokenBuffer.Slice(3);
                                        token = WildcardToken.Instance;
                                        return true;
                                    // The bracket parser starts at the '[', so its offsets match
                                    // those of a plain '[...]' step.
                                    case BracketStart:
                                        {
                                            isRecursive = true;
                                            return TryParseFromBrackets(tokenBuffer.Slice(2), out remainingBuffer, out token);
                                        }
                                    // This is three dots in a row, and error index 2 points at the
                                    // third dot. For '$...x' the report offset becomes 1 + 2 = 3.
                                    case Dot:
                                        {
                                            SetUnexpectedToken(2);
                                            remainingBuffer = default;
                                            token = default;
                                            return false;
                                        }
                                    // For '..name', the name runs up to the next delimiter and is
                                    // copied, so the token does not depend on the input buffer.
                                    default:
                                        {
                                            var prefix = ParseName(tokenBuffer.Slice(2));
                                            remainingBuffer = tokenBuffer.Slice(2 + prefix.Length);
                                            token = new OrdinalNameToken(prefix.ToArray());
                                            return true;
                                        }
                                }
                            // '.*' produces the same wildcard token as '..*', with the recursive
                            // flag left false.
                            case Wildcard:
                                remainingBuffer = tokenBuffer.Slice(2);
                                token = WildcardToken.Instance;
                                return true;
                            // '.]' is reported at the ']'.
                            case BracketEnd:
                                SetUnexpectedToken(1);
                                token = default;
                                remainingBuffer = default;
                                return false;
                            // '.[' is accepted, so '$.[0]' parses like '$[0]'.
                            case BracketStart:
                                return TryParseFromBrackets(tokenBuffer.Slice(1), out remainingBuffer, out token);
                            default:
                                {
                                    // For '.name', '.store.book' gives the name 'store' and leaves
                                    // '.book' for the next step.
                                    var prefix = ParseName(tokenBuffer.Slice(1));
                                    remainingBuffer = tokenBuffer.Slice(1 + prefix.Length);
                                    token = new OrdinalNameToken(prefix.ToArray());
                                    return true;
                                }
                        }
                    }
                // A bracket step may follow the previous step with no dot in between.
                case BracketStart:
                    return TryParseFromBrackets(tokenBuffer, out remainingBuffer, out token);
            }

            // Any other first byte, such as a letter right after '$', is an unexpected token at
            // the start of the step.
            SetUnexpectedToken(0);
            token = default;
            remainingBuffer = default;
            return false;
        }

        /// <summary>
        /// Returns the index of the first byte that ends a bare name, or -1 if there is none. The
        /// set includes the comparison and grouping bytes of filters, so '.price&lt;10' inside a
        /// filter yields the name 'price'.
        /// </summary>
        private static int GetNextTokenIndex(ReadOnlySpan<byte> tokenChars)
        {
            for (int i = 0; i < tokenChars.Length; i++)
            {
                switch (tokenChars[i])
                {
                    case Space:
                    case Dot:
                    case BracketStart:
                    case ExclamationMark:
                    case ParenthesesEnd:
                    case OrSign:
                    case LowerSign:
                    case EqualSign:
                    case GreaterSign:
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the bare name at the start of tokenChars: the bytes before the first delimiter,
        /// or the whole span when no delimiter is found.
        /// </summary>
        private static ReadOnlySpan<byte> ParseName(ReadOnlySpan<byte> tokenChars)
        {
            var index = GetNextTokenIndex(tokenChars);
            if (index > 0)
            {
                return tokenChars.Slice(0, index);
            }

            return tokenChars;
        }

        /// <summary>
        /// Accepts only single-quoted content and yields a name token without the quotes, so ['a
        /// b'] names the key a b. It sets no error on failure. The content must be non-empty, which
        /// TryParseFromBrackets ensures by rejecting '[]'.
        /// </summary>
        private static bool ParseEscapedName(ReadOnlySpan<byte> content, out JPathTokenBase token)
        {
            if (content[0] == Quote && content[content.Length - 1] == Quote &&
                content.Length > 1)
            {
                token = new OrdinalNameToken(content.Slice(1, content.Length - 2).ToArray());
                return true;
            }

            token = default;
            return false;
        }

        /// <summary>
        /// Parses a bracket step that starts at '['. The content up to the first ']' chooses the
        /// token: a quoted name, '*', ':n', a filter '?(...)', an index, an 'a:b' range, an 'a,b,c'
        /// list, or '-n' / '-n:' for the last n elements. remaining starts after the ']'.
        /// </summary>
        private static bool TryParseFromBrackets(
            ReadOnlySpan<byte> tokenChars,
            out ReadOnlySpan<byte> remaining,
            out JPathTokenBase token)
        {
            // The content ends at the first ']' after the '['; no quoting or nesting is considered
            // during this search.
            var startContentOffset = 1;
            while (startContentOffset < tokenChars.Length && tokenChars[startContentOffset] != BracketEnd)
            {
                startContentOffset++;
            }

            token = default;
            // No ']' before the end of the buffer means the bracket is unterminated.
            if (startContentOffset == tokenChars.Length || tokenChars[startContentOffset] != BracketEnd)
            {
                SetNotEnoughCharacters();
                remaining = ReadOnlySpan<byte>.Empty;
                return false;
            }

            // '[]' has the closing bracket right after the opening one.
            if (startContentOffset == 1)
            {
                SetEmptyBrackets();
                remaining = ReadOnlySpan<byte>.Empty;
                return false;
            }

            // prefix is the content between the brackets, for example '1:3' for '[1:3]'.
            var prefix = tokenChars.Slice(1, startContentOffset - 1);
            remaining = tokenChars.Slice(startContentOffset + 1);
            var startChar = prefix[0];
            switch (startChar)
            {
                // Only a single quote starts an escaped name; a double-quoted name falls to the
                // number parser below and fails there.
                case Quote:
                    return ParseEscapedName(tokenChars.Slice(1, startContentOffset - 1), out token);
                // '[*]' selects every array element.
                case Wildcard:
                    token = AnyArrayElementToken.Instance;
                    return true;
                // '[:n]' takes the first n elements as the range 0..n. n must lie in 1..65535 and
                // fill the rest of the content, so '[:0]' and '[:70000]' report OutOfRangeValue.
                // Other text after ':' falls through to an unexpected-token error.
                case Colon:
                    {
                        if (Utf8Parser.TryParse(prefix.Slice(1), out int n, out var consumed)
                            && consumed + 1 == prefix.Length)
                        {
                            if (n > ushort.MaxValue || n <= 0)
                            {
                                SetOutOfRangeValue();
                                return false;
                            }

                            token = ArrayElementsRangeToken.Create(0, (ushort)n);
                            return true;
                        }
                    }
                    break;
                // The filter parser checks the '?(' and ')' framing itself and records any error
                // on its own.
                case QuestionMark:
                    {
                        if (TryParseFilter(prefix, out token))
                        {
                            return true;
                        }

                        token = default;
                        return false;
                    }
                default:
                    {
                        // Utf8Parser reads an optional sign and digits and reports how many bytes
                        // it used, which shows what follows the number.
                        if (Utf8Parser.TryParse(prefix, out int n, out var consumed))
                        {
                            // A negative start selects the last n elements. '[-1]' is accepted
                            // alone, while any other count needs a trailing ':', as in '[-3:]';
                            // '[-3]' returns false without setting an error.
                            if (n < 0)
                            {
                                n = -n;
                                // Magnitudes above 65535 do not fit the ushort count.
                                if (n > ushort.MaxValue)
                                {
                                    SetUnexpectedFilterValue();
                                    return false;
                                }

                                var number = (ushort)n;
                                if ((number == 1 && prefix.Length == consumed) ||
                                    (consumed + 1 == prefix.Length && prefix[consumed] == (byte)':'))
                                {
                                    token = LastArrayElementsToken.Create(number);
                                    return true;
                                }

                                return false;
                            }
                            else
                            {
                                if (n > ushort.MaxValue)
                                {
                                    SetUnexpectedFilterValue();
                                    return false;
                                }

                                var number = (ushort)n;

                                // '[5]': the whole content is the index.
                                if (consumed == prefix.Length)
                                {
                                    token = new ArrayElementIndexToken(number);
                                    return true;
                                }
                                else if (prefix[consumed] == Colon)
                                {
                                    // '[a:b]': step over ':' and read the end number. '[2:]' has
                                    // no end and falls through to the unexpected-token error.
                                    consumed++;
                                    if (Utf8Parser.TryParse(prefix.Slice(consumed), out int rangeEnd, out var lastConsumed))
                                    {
                                        if (rangeEnd > ushort.MaxValue || rangeEnd < 0)
                                        {
                                            SetUnexpectedFilterValue();
                                            return false;
                                        }

                                        var number2 = (ushort)rangeEnd;

                                        consumed += lastConsumed;
                                        // Extra bytes after the end number, as in '[1:2x]', also
                                        // fall through to the error below.
                                        if (consumed == prefix.Length)
                                        {
                                            token = ArrayElementsRangeToken.Create(number, number2);
                                            return true;
                                        }
                                    }
                                }
                                else if (prefix[consumed] == Comma)
                                {
                                    // '[a,b,...]': each further number follows a comma. Duplicates
                                    // are dropped and the list is sorted, so '[3,1,3]' yields the
                                    // indexes 1 and 3.
                                    var numbers = new List<ushort>();
                                    numbers.Add(number);
                                    while (consumed < prefix.Length && prefix[consumed] == Comma)
                                    {
                                        consumed++;
                                        if (!Utf8Parser.TryParse(prefix.Slice(consumed),
                                            out int nextNumber,
                                            out var lastConsumed))
                                        {
                                            // A comma with no number after it fails without
                                            // setting an error.
                                            return false;
                                        }

                                        if (nextNumber > ushort.MaxValue || nextNumber < 0)
                                        {
                                            SetUnexpectedFilterValue();
                                            return false;
                                        }

                                        var number2 = (ushort)nextNumber;
                                        if (!numbers.Contains(number2))
                                        {
                                            numbers.Add(number2);
                                        }

                                        consumed += lastConsumed;
                                    }

                                    // Any byte left over that is not a comma, as in '[1,2x]',
                                    // rejects the list.
                                    if (consumed < prefix.Length)
                                    {
                                        return false;
                                    }

                                    numbers.Sort();
                                    token = new ArrayElementIndexesToken(numbers.ToArray());
                                    return true;
                                }
                            }
                        }
                        break;
                    }
            }

            // The remaining shapes are reported at index 1 from the start of the step, which is
            // the first byte inside the brackets for a '[...]' step.
            SetUnexpectedToken(1);
            return false;
        }

        /// <summary>
        /// Skips ASCII spaces only; tabs and other whitespace stay in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ConsumeSpaces(ReadOnlySpan<byte> content, ref int offset)
        {
            while (offset < content.Length && content[offset] == Space)
            {
                offset++;
            }
        }

        /// <summary>
        /// Opens diagnostics for the current thread and returns the report that later parses on
        /// this thread fill in. Use it in a using block and read Error and Offset after parsing.
        /// Opening a second report before disposing the first throws.
        /// </summary>
        public static ErrorReport UseParserDebug(ReadOnlySpan<byte> message)
        {
            if (m_ErrorReport != null)
            {
                throw new InvalidOperationException("Parser diagnostic is already active");
            }

            // The new report starts at offset 0 with Error set to Unknown, and a successful parse
            // changes it to NoError.
            m_ErrorReport = new ErrorReport();
            m_ErrorReport.TokenOffset = 0;
            m_ErrorReport.LocalOffset = 0;
            m_ErrorReport.Error = ErrorType.Unknown;
            return m_ErrorReport;
        }

        /// <summary>
        /// Called after each step with the number of bytes that step used, so errors in the next
        /// step are offset from its own start.
        /// </summary>
        private static void MoveTokenOffset(int offset)
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.TokenOffset += offset - m_ErrorReport.LocalOffset;
                m_ErrorReport.LocalOffset = 0;
            }
        }

        /// <summary>
        /// Shifts the offset inside the current step; TryParseFilter uses it to move past '?('.
        /// </summary>
        private static void MoveLocalOffset(int offset)
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.TokenOffset += offset;
            }
        }

        /// <summary>
        /// Records an unexpected byte at index, which is added to the running offset and is
        /// relative to the current step or filter content.
        /// </summary>
        private static void SetUnexpectedToken(int index)
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.Error = ErrorType.UnexpectedToken;
                m_ErrorReport.TokenOffset += index;
            }
        }

        /// <summary>
        /// This and the setters below record only the kind of error and leave the offset unchanged.
        /// </summary>
        private static void SetNotEnoughCharacters()
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.Error = ErrorType.NotEnoughCharacters;
            }
        }

        private static void SetEmptyBrackets()
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.Error = ErrorType.EmptyBrackets;
            }
        }

        private static void SetOutOfRangeValue()
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.Error = ErrorType.OutOfRangeValue;
            }
        }

        private static void SetUnexpectedFilterValue()
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.Error = ErrorType.UnexpectedFilterValue;
            }
        }

        private static void SetInvalidPredicate()
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.Error = ErrorType.InvalidPredicate;
            }
        }

        private static void SetNoError()
        {
            if (m_ErrorReport != null)
            {
                m_ErrorReport.Error = ErrorType.NoError;
            }
        }

        /// <summary>
        /// Kind of literal found on the right of a filter comparison; it decides which comparison
        /// expression is built.
        /// </summary>
        private enum FilterValueType
        {
            Null,
            Number,
            String,
            Boolean
        }

        /// <summary>
        /// Position and value of a filter literal. The offsets index the filter content and exclude
        /// the quotes for strings. NumberValue holds the number, or 1 and 0 for true and false.
        /// </summary>
        private struct FilterValue
        {
            public int StartOffset;
            public int EndOffset;
            public FilterValueType Type;
            public double NumberValue;
        }

        /// <summary>
        /// Reads a literal at offset: false, true, null, a quoted string or a number. On success,
        /// offset ends just past the literal. The keyword checks first make sure enough bytes
        /// remain, so a keyword cut off at the end of the content fails.
        /// </summary>
        private static bool TryParseFiltervalue(ReadOnlySpan<byte> content, ref int offset, out FilterValue value)
        {
            // Spaces between the operator and the literal are allowed, as in '@.a == 1'.
            ConsumeSpaces(content, ref offset);

            // Past the end, the zero byte falls to the number branch, which cannot parse an empty
            // span, so a missing literal is reported as UnexpectedFilterValue.
            var ch = offset < content.Length ? content[offset] : (byte)0;
            switch (ch)
            {
                case LowerCaseF:
                    {
                        if (content.Length > offset + 4 && content[offset + 1] == 97 && content[offset + 2] == 108 &&
                            content[offset + 3] == 115 && content[offset + 4] == 101)
                        {
                            value = new FilterValue()
                            {
                                StartOffset = offset,
                                EndOffset = offset + 5,
                                Type = FilterValueType.Boolean,
                                NumberValue = 0
                            };
                            offset += 5;
                            return true;
                        }
                        break;
                    }
                case LowerCaseT:
                    {
                        if (content.Length > offset + 3 && content[offset + 1] == 114 && content[offset + 2] == 117 && content[offset + 3] == 101)
                        {
                            value = new FilterValue()
                            {
                                StartOffset = offset,
                                EndOffset = offset + 4,
                                Type = FilterValueType.Boolean,
                                NumberValue = 1
                            };
                            offset += 4;
                            return true;
                        }

                        break;
                    }
                case LowerCaseN:
                    {
                        if (content.Length > offset + 3 && content[offset + 1] == 117 && content[offset + 2] == 108 && content[offset + 3] == 108)
                        {
                            value = new FilterValue()
                            {
                                StartOffset = offset,
                                EndOffset = offset + 4,
                                Type = FilterValueType.Null,
                            };
                            offset += 4;
                            return true;
                        }

                        break;
                    }
                case DoubleQuote:
                case Quote:
                    {
                        // The opening quote, single or double, must also close the string. There
                        // is no escape handling, so the first matching quote ends it, and "it's"
                        // keeps its single quote inside.
                        var quote = content[offset];
                        offset++;
                        var strStart = offset;
                        while (offset < content.Length && content[offset] != quote)
                        {
                            offset++;
                        }

                        // Reaching the end of the content means there was no closing quote.
                        if (offset != content.Length)
                        {
                            value = new FilterValue()
                            {
                                StartOffset = strStart,
                                EndOffset = offset,
                                Type = FilterValueType.String,
                            };
                            // Step past the closing quote.
                            offset++;
                            return true;
                        }

                        break;
                    }
                default:
                    {
                        // Any number that Utf8Parser reads as a double, such as '10' or '-2.5', is
                        // accepted, and offset moves past the bytes it consumed.
                        if (Utf8Parser.TryParse(content.Slice(offset), out double number, out var consumed)
                            && consumed > 0)
                        {
                            value = new FilterValue()
                            {
                                StartOffset = offset,
                                EndOffset = offset + consumed,
                                NumberValue = number,
                                Type = FilterValueType.Number,
                            };
                            offset += consumed;
                            return true;
                        }
                        break;
                    }
            }

            // All failed branches end here with the same error kind.
            SetUnexpectedFilterValue();
            value = default;
            return false;

        }

        /// <summary>
        /// Parses bracket content of the form '?(...)' into a filter token. Terms are '@.name',
        /// '!@.name' or a dotted '@.path', each with an optional comparison. They are joined with
        /// '&amp;&amp;' and '||' and may be grouped in parentheses. Plain attribute names get ids
        /// in order of first use. A lone term becomes an ExpressionToken or NestedExpressionToken,
        /// and anything larger becomes an ExpressionChainToken.
        /// </summary>
        private static bool TryParseFilter(ReadOnlySpan<byte> content, out JPathTokenBase token)
        {
            token = default;
            // The content needs at least '?(' plus ')', and its last byte must close the outer
            // parenthesis.
            if (content.Length < 3 || content[0] != QuestionMark || content[1] != ParenthesesStart ||
                content[content.Length - 1] != ParenthesesEnd)
            {
                SetNotEnoughCharacters();
                return false;
            }

            // Distinct plain attribute names; an expression's attrId is its index in this list.
            var attributeNames = new List<ReadOnlyMemory<byte>>();

            MoveLocalOffset(2);

            // Drop '?(' and the final ')', so '?(@.a>1)' leaves '@.a>1'.
            content = content.Slice(2, content.Length - 3);

            // One list per open parenthesis level. Each list alternates terms (expressions or
            // nodes) with boxed AndSign/OrSign bytes, and TryResolveGroup checks that order later.
            var expressionStack = new Stack<List<object>>();
            expressionStack.Push(new List<object>());
            int offset = 0;

            while (offset < content.Length)
            {
                var ch = content[offset];
                switch (ch)
                {
                    // Open a nested group; its terms collect in a new list until the matching ')'.
                    case ParenthesesStart:
                        {
                            offset++;
                            expressionStack.Push(new List<object>());
                            break;
                        }
                    // Close the group. An empty group fails, a single term moves up unchanged, and
                    // several terms are folded into one node by TryResolveGroup.
                    case ParenthesesEnd:
                        {
                            offset++;
                            var items = expressionStack.Pop();

                            switch (items.Count)
                            {
                                case 0:
                                    SetNotEnoughCharacters();
                                    return false;
                                case 1:
                                    {
                                        // The stack is empty when a ')' has no matching '('. For
                                        // example, '?(@.a))' leaves the inner content '@.a)'.
                                        if (expressionStack.Count == 0)
                                        {
                                            return false;
                                        }

                                        expressionStack.Peek()
                                            .Add(items[0]);
                                        break;
                                    }
                                default:
                                    {
                                        if (!TryResolveGroup(items, out var node))
                                        {
                                            return false;
                                        }

                                        if (expressionStack.Count == 0)
                                        {
                                            return false;
                                        }

                                        expressionStack.Peek()
                                            .Add(node);
                                        break;
                                    }
                            }

                            break;
                        }
                    // The second byte of '&&' is stepped over. An operator with no term before it
                    // in the current group, as in '?(&& @.a)', fails.
                    case AndSign:
                        {
                            offset++;
                            if (content.Length > offset + 2 && content[offset] != AndSign)
                            {
                                return false;
                            }
                            offset++;

                            var lastExpressionItems = expressionStack.Peek();
                            if (lastExpressionItems.Count == 0)
                            {
                                return false;
                            }

                            // Operators are stored as boxed bytes so TryResolveGroup can tell them
                            // apart from terms.
                            lastExpressionItems.Add(AndSign);

                            break;
                        }
                    case OrSign:
                        {
                            offset++;
                            if (content.Length > offset + 2 && content[offset] != OrSign)
                            {
                                return false;
                            }
                            offset++;

                            var lastExpressionItems = expressionStack.Peek();
                            if (lastExpressionItems.Count == 0)
                            {
                                return false;
                            }

                            lastExpressionItems.Add(OrSign);

                            break;
                        }
                    // A term starting with '@' continues with '.' and a name. A '.' inside the
                    // name marks a nested path instead of a plain attribute.
                    case AtSign:
                        {
                            offset++;
                            if (content.Length > offset + 2 && content[offset] != Dot)
                            {
                                return false;
                            }
                            offset++;

                            AttributeExpressionBase expression;
                            byte attrId;
                            NestedPathExpression nestedPathExpression = null;
                            if (!TryReadFilterAttributeName(content, ref offset, out var attrStart))
                            {
                                // Go back to the '.' before the name so the step parser sees
                                // '.name' again.
                                offset = attrStart - 1;

                                // For a nested path, steps are parsed like a top-level path from a
                                // new root until the end, or until a byte that starts a comparison
                                // or closes the term. For example, '@.a.b>1' yields Root, 'a' and
                                // 'b' and stops at '>'.
                                BitStack64 whatever = default;
                                var subToken = new List<JPathTokenBase>();
                                subToken.Add(RootToken.Instance);
                                whatever.Push(false);
                                while (TryParseToken(content.Slice(offset), out var buffer, out var nestedToken, out var isRecursive))
                                {
                                    subToken.Add(nestedToken);
                                    whatever.Push(isRecursive);
                                    // Converts the remaining span back to an index into content.
                                    offset = content.Length - buffer.Length;
                                    if (buffer.IsEmpty ||
                                        buffer[0] == Space ||
                                        buffer[0] == ExclamationMark ||
                                        buffer[0] == ParenthesesEnd ||
                                        buffer[0] == LowerSign ||
                                        buffer[0] == EqualSign ||
                                        buffer[0] == GreaterSign ||
                                        buffer[0] == OrSign)
                                    {
                                        break;
                                    }


                                }

                                // If no step was parsed after the root, there is no usable path.
                                if (subToken.Count == 1)
                                {
                                    return false;
                                }

                                // A nested path registers no attribute name. The comparison built
                                // below uses id 0 and is attached to this path instead.
                                nestedPathExpression = new NestedPathExpression(subToken.ToArray(), whatever);
                                attrId = 0;
                            }
                            else
                            {
                                //Ensure attribute
                                attrId = EnsureAttributeId(content.Slice(attrStart, offset - attrStart), attributeNames);
                            }

                            // Spaces before an operator or comparison are skipped, so '@.a == 1'
                            // and '@.a && @.b' both work.
                            ConsumeSpaces(content, ref offset);

                            expression = null;

                            // With bytes left, the term may continue with a comparison; without
                            // them it is only an existence test.
                            if (content.Length > offset) //Extended 
                            {
                                switch (content[offset])
                                {
                                    case AndSign:
                                    case ParenthesesEnd:
                                    case OrSign:
                                        {
                                            //Handled later
                                            break;
                                        }
                                    // A comparison operator: read it, then the literal, and keep
                                    // only the pairings the operator supports. '==' and '!=' work
                                    // with every literal kind, while '<', '<=', '>' and '>=' work
                                    // only with numbers and booleans, so '@.a < null' fails.
                                    case ExclamationMark:
                                    case LowerSign:
                                    case EqualSign:
                                    case GreaterSign:
                                        {
                                            //there is a function
                                            if (!TryResolveFunction(content, ref offset,
                                                out var nullFunction,
                                                out var strFunc,
                                                out var numFunc))
                                            {
                                                return false;
                                            }

                                            // The literal follows the operator, with optional
                                            // spaces before it.
                                            if (!TryParseFiltervalue(content, ref offset, out var filterValue))
                                            {
                                                return false;
                                            }

                                            switch (filterValue.Type)
                                            {
                                                case FilterValueType.Null:
                                                    if (!nullFunction.HasValue)
                                                    {
                                                        return false;
                                                    }

                                                    expression = new AttributeNullCompareExpression(attrId, nullFunction.Value);
                                                    break;
                                                case FilterValueType.Number:
                                                    if (!numFunc.HasValue)
                                                    {
                                                        return false;
                                                    }

                                                    expression = new AttributeNumberCompareExpression(attrId, numFunc.Value, filterValue.NumberValue);
                                                    break;
                                                // Booleans reuse the number operator, and
                                                // NumberValue 1 stands for true.
                                                case FilterValueType.Boolean:
                                                    if (!numFunc.HasValue)
                                                    {
                                                        return false;
                                                    }

                                                    expression = new AttributeBooleanCompareExpression(attrId, numFunc.Value, filterValue.NumberValue == 1);
                                                    break;
                                                // The string bytes are copied from content without
                                                // their quotes.
                                                case FilterValueType.String:
                                                    if (!strFunc.HasValue)
                                                    {
                                                        return false;
                                                    }

                                                    expression = new AttributeStringCompareExpression(attrId, strFunc.Value,
                                                        content.Slice(filterValue.StartOffset, filterValue.EndOffset - filterValue.StartOffset)
                                                        .ToArray());
                                                    break;
                                                default:
                                                    throw new Exception();
                                            }

                                            break;
                                        }
                                    // Any other byte right after a term, such as a letter, fails.
                                    default:
                                        {
                                            return false;
                                        }
                                }
                            }

                            // Without a comparison, the term only tests that the attribute exists.
                            if (expression == null)
                            {
                                expression = new AttributeExistsExpression(attrId, true);
                            }

                            // A nested path carries the comparison and goes into the group in
                            // place of the expression.
                            if (nestedPathExpression != null)
                            {
                                nestedPathExpression.Expression = expression;
                                expressionStack.Peek()
                                    .Add(nestedPathExpression);
                            }
                            else
                            {
                                expressionStack.Peek().Add(expression);
                            }

                            break;
                        }
                    // Spaces between terms and operators are skipped.
                    case Space:
                        {
                            offset++;
                            break;
                        }
                    // "!@.name" means the attribute is absent. It works only for plain names, and
                    // a filter that ends early fails.
                    case ExclamationMark:
                        {
                            offset++;
                            if (offset >= content.Length || content[offset] != AtSign)
                            {
                                return false;
                            }

                            offset++;

                            if (offset >= content.Length || content[offset] != Dot)
                            {
                                return false;
                            }

                            offset++;

                            if (!TryReadFilterAttributeName(content, ref offset, out var attrStart))
                            {
                                return false;
                            }

                            var attrName = content.Slice(attrStart, offset - attrStart);

                            ConsumeSpaces(content, ref offset);

                            var attrId = EnsureAttributeId(attrName, attributeNames);

                            expressionStack.Peek().Add(new AttributeExistsExpression(attrId, false));

                            break;
                        }
                    // Any other byte where a term or operator is expected, such as a bare literal,
                    // fails.
                    default:
                        return false;
                }
            }

            // An unclosed '(' leaves more than one list on the stack.
            if (expressionStack.Count != 1)
            {
                return false;
            }

            var expressions = expressionStack.Peek();
            if (expressions.Count == 0)
            {
                return false;
            }

            // A single term needs no And/Or node. A plain expression must use the one attribute
            // name, and a nested path must not use any.
            if (expressions.Count == 1)
            {
                if (expressions[0] is AttributeExpressionBase exprs)
                {
                    if (attributeNames.Count != 1)
                    {
                        return false;
                    }

                    token = new ExpressionToken(exprs, attributeNames[0]);
                    return true;
                }
                else if (expressions[0] is NestedPathExpression nestedExpr)
                {
                    if (attributeNames.Count != 0)
                    {
                        return false;
                    }

                    token = new NestedExpressionToken(nestedExpr);
                    return true;
                }
            }

            // Several terms, or a parenthesized node standing alone, are folded into one node.
            if (!TryResolveGroup(expressionStack.Peek(), out var resultNode))
            {
                return false;
            }

            // The chain receives every name, in id order, so each attrId indexes this array.
            token = new ExpressionChainToken(resultNode, attributeNames.ToArray());
            return true;
        }

        /// <summary>
        /// Folds an alternating term/operator list into an EvaluationNode in which '&amp;&amp;'
        /// binds tighter than '||'. Runs of terms joined by '&amp;&amp;' become And nodes, and
        /// these together with lone terms become the children of an Or node. Example: [a,
        /// &amp;&amp;, b, ||, c] gives Or(And(a, b), c).
        /// </summary>
        private static bool TryResolveGroup(List<object> group, out EvaluationNode node)
        {
            node = default;
            // A valid list has an odd count, such as three for 'a && b'; an even count means a
            // dangling operator or a missing term.
            if ((group.Count & 1) == 0)
            {
                SetInvalidPredicate();
                return false;
            }

            // Collects the children of the Or node, which are And nodes and single terms.
            var andOrBuffer = new List<object>();

            // Position of the first '&&' in the current run, or -1 when no run is open.
            var andStart = -1;

            // i walks the operator positions 1, 3, 5 and so on; terms sit at the even positions.
            for (int i = 1; i < group.Count - 1; i += 2)
            {
                // A term position must not hold an operator, so two operators in a row fail here.
                if (group[i - 1] is byte)
                {
                    //Expected expression
                    SetUnexpectedToken(0);
                    return false;
                }

                object orNodeOrExpression = group[i];
                byte andOrDummy;
                if (orNodeOrExpression is byte andOr)
                {
                    andOrDummy = andOr;
                }
                else
                {
                    //Expected And group
                    SetUnexpectedToken(0);
                    return false;
                }

                // The first '&&' of a run records where the run starts, and later ones extend it.
                if (andOrDummy == AndSign)
                {
                    if (andStart == -1)
                    {
                        andStart = i;
                    }
                }
                else
                {
                    // At '||' with no run open, the term before it stands alone as an Or child.
                    if (andStart == -1)
                    {
                        andOrBuffer.Add(group[i - 1]);
                    }

                    // At '||' with a run open, the run ends at the term before this operator and
                    // becomes an And node.
                    andStart = CommitAndGroup(group, andOrBuffer, andStart, i);
                }
            }

            // The final term sits at Count-1 and is never visited by the loop, so it closes any
            // open run here. When no run is open, it is added to the buffer on its own.
            if (andStart == -1)
            {
                andOrBuffer.Add(group[group.Count - 1]);
            }

            CommitAndGroup(group, andOrBuffer, andStart, group.Count - 1);

            //Resolve result
            if (andOrBuffer.Count == 1)
            {
                // With one child, that child is the result; for 'a && b' it is the And node.
                node = (EvaluationNode)andOrBuffer[0];
                // A node whose only child is another node is replaced by that child.
                if (node.NodesOrExpressions.Length == 1)
                {
                    var orNodeOrExpression = node.NodesOrExpressions[0];
                    if (orNodeOrExpression is EvaluationNode andOrNode)
                    {
                        node = andOrNode;
                    }
                }
            }
            else
            {
                // Two or more children are joined with Or, so 'a || b && c' gives Or(a, And(b,
                // c)).
                node = new EvaluationNode
                {
                    NodesOrExpressions = andOrBuffer.ToArray(),
                    Type = EvaluationNodeType.Or,
                };
            }

            return true;
        }

        /// <summary>
        /// Closes an open '&amp;&amp;' run: the terms from andStart - 1 through andEnd, skipping
        /// operators, become an And node appended to the Or list. It returns -1 whether or not a
        /// run was open. Example: for group [a, &amp;&amp;, b, &amp;&amp;, c] with andStart 1 and
        /// andEnd 4, it takes positions 0, 2 and 4.
        /// </summary>
        private static int CommitAndGroup(List<object> groupBuffer, List<object> orExpressionsAndAndGroups, int andStart, int andEnd)
        {
            if (andStart != -1)
            {
                var andOrGroup = new List<object>();
                // andEnd is either an operator position, in which case the last term taken is
                // andEnd - 1, or the last term. Stepping by 2 from an even start visits only
                // terms.
                for (int j = andStart - 1; j <= andEnd; j += 2)
                {
                    andOrGroup.Add(groupBuffer[j]);
                }

                orExpressionsAndAndGroups.Add(new EvaluationNode
                {
                    NodesOrExpressions = andOrGroup.ToArray(),
                    Type = EvaluationNodeType.And,
                });

                andStart = -1;
            }

            return andStart;
        }

        /// <summary>
        /// Reads a comparison operator at offset and moves past it. The three outputs show which
        /// literal kinds the operator supports. Null comparisons get true for '==' and false for
        /// '!='. '&lt;', '&lt;=', '&gt;' and '&gt;=' set only the number function.
        /// </summary>
        private static bool TryResolveFunction(
            ReadOnlySpan<byte> content, ref int offset, out bool? nullFunction,
            out StringCompareFunction? stringFunction, out NumberCompareFunction? numberFunction)
        {
            nullFunction = default;
            stringFunction = default;
            numberFunction = default;

            // The caller has already checked that offset is in range and points at one of these
            // bytes.
            switch (content[offset])
            {
                case ExclamationMark: //NotEqual
                    {
                        offset++;
                        // A lone '!' is not an operator; it must be followed by '='.
                        if (offset >= content.Length || content[offset] != EqualSign)
                        {
                            return false;
                        }

                        offset++;

                        nullFunction = false;
                        stringFunction = StringCompareFunction.NotEqual;
                        numberFunction = NumberCompareFunction.NotEqual;
                        break;
                    }
                case EqualSign: //DoubleEquals
                    {
                        offset++;
                        // A single '=' is not accepted; equality needs '=='.
                        if (offset >= content.Length || content[offset] != EqualSign)
                        {
                            return false;
                        }

                        offset++;

                        nullFunction = true;
                        stringFunction = StringCompareFunction.Equal;
                        numberFunction = NumberCompareFunction.Equal;
                        break;
                    }
                case LowerSign: // Lower
                    {
                        offset++;
                        if (offset < content.Length && content[offset] == EqualSign)
                        {
                            offset++;
                            numberFunction = NumberCompareFunction.LowerOrEqual;
                        }
                        else
                        {
                            numberFunction = NumberCompareFunction.Lower;
                        }
                        break;
                    }
                case GreaterSign: // Greater
                    {
                        offset++;
                        if (offset < content.Length && content[offset] == EqualSign)
                        {
                            offset++;
                            numberFunction = NumberCompareFunction.GreaterOrEqual;
                        }
                        else
                        {
                            numberFunction = NumberCompareFunction.Greater;
                        }
                        break;
                    }
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the id of attrName in attributeNames, adding a copy when the name is new. Ids
        /// follow first appearance, so for '@.a &amp;&amp; @.b || @.a' the ids are 0, 1 and 0. The
        /// checked cast throws OverflowException instead of wrapping once an id would pass 255.
        /// </summary>
        private static byte EnsureAttributeId(ReadOnlySpan<byte> attrName, List<ReadOnlyMemory<byte>> attributeNames)
        {
            byte attrId = 0;
            while (attrId < attributeNames.Count &&
                   !attrName.SequenceEqual(
                        attributeNames[attrId]
                            .Span))
            {
                attrId = checked((byte)(attrId + 1));
            }

            if (attrId == attributeNames.Count)
            {
                attributeNames.Add(attrName.ToArray());
            }

            return attrId;
        }

        /// <summary>
        /// Reads a plain attribute name at offset, after skipping spaces, up to the first byte that
        /// ends it; startOffset gets the name's first byte. A '.' inside the name fails with an
        /// unexpected-token error so the caller can switch to a nested path. An empty name at the
        /// end of content fails with NotEnoughCharacters.
        /// </summary>
        private static bool TryReadFilterAttributeName(ReadOnlySpan<byte> content, ref int offset, out int startOffset)
        {
            ConsumeSpaces(content, ref offset);

            startOffset = offset;

            while (offset < content.Length)
            {
                switch (content[offset])
                {
                    // A dotted name is not a plain attribute.
                    case Dot:
                        SetUnexpectedToken(offset);
                        return false;
                    case Space:
                    case ExclamationMark:
                    case ParenthesesEnd:
                    case LowerSign:
                    case EqualSign:
                    case GreaterSign:
                    case OrSign:
                        // The name ends before this byte, and offset is left on it for the caller.
                        return true;
                }

                offset++;
            }

            // The end was reached; the name is valid only if at least one byte was read.
            if (startOffset >= offset)
            {
                SetNotEnoughCharacters();
                return false;
            }

            return true;
        }
    }
}
