/*
 * Turns dotted identifier text such as "a.b[1,2]" or "$x.y$.z" into compound identifier objects,
 * and renders such objects back to text. Parse and TryParse first look up the lower-cased text in
 * a shared cache. On a miss, TryParseInternal drives the span-based Tokenizer through
 * TokenizeToBuffer, which maps each token into a pooled object[] as an identifier, a point
 * operator or an ArrayOperator before CasePreservingCompoundIdentifier is built from it. Append
 * uses the same path to extend an existing identifier. The render methods measure the parts, grow
 * a per-thread char buffer and write into it, and Tokenize is an eager variant of the same state
 * machine that returns Token objects.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    /// <summary>
    /// Holds only static members; the nested Tokenizer, Token and ListWrapper types carry the
    /// per-call state.
    /// </summary>
    public sealed class IdentifierHelpers
    {
        /// <summary>
        /// Per-thread scratch for Peek, replaced by a larger array when too small and never shrunk.
        /// Each thread has its own, so concurrent renders do not collide, but a span returned by
        /// Peek is overwritten by the next Peek on the same thread.
        /// </summary>
        [ThreadStatic] private static char[] m_RenderBuffer;

        /// <summary>
        /// Parsed identifiers keyed by the lower-cased full name, so spellings that differ only in
        /// case share one entry and get whichever identifier was stored for that key. Built with
        /// concurrency level 10 and initial capacity 1000.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IIdentifier> m_Cache =
            new ConcurrentDictionary<string, IIdentifier>(10, 1000);

        /// <summary>
        /// Pool of object arrays used as token buffers; its factory makes 8-slot arrays, and
        /// ReturnTokenBuffer only gives back arrays of at most 32 slots.
        /// </summary>
        private static ThrowawayObjectPool<object[]> m_TokenBufferPool =
            new ThrowawayObjectPool<object[]>(4, () => new object[8]);

        #region Parsing

        public static IIdentifier Parse(string fullName)
        {
            // Not partial, so the text must start with a name or a '$' escape, not with '.' or
            // '['.
            return Parse(fullName, false);
        }

        /// <summary>
        /// Returns the cached identifier when the lower-cased text is already known, and otherwise
        /// parses the text and stores the result. Exceptions from parsing propagate and nothing is
        /// cached; a null fullName fails at ToLowerInvariant.
        /// </summary>
        public static IIdentifier Parse(string fullName, bool partialPath)
        {
            IIdentifier identifier = null;

            if (m_Cache.TryGetValue(fullName.ToLowerInvariant(), out identifier))
            {
                return identifier;
            }

            identifier = TryParseInternal(fullName, partialPath);
            // Two threads that miss at the same time may both parse; AddOrUpdate lets the later
            // one overwrite the entry, and each caller still returns its own result.
            m_Cache.AddOrUpdate(fullName.ToLowerInvariant(), identifier, (key, value) => identifier);
            return identifier;
        }

        public static bool TryParse(string fullName, out IIdentifier identifier)
        {
            return TryParse(fullName, false, out identifier);
        }

        /// <summary>
        /// Like Parse, but it reports failure instead of throwing: an exception of any type from
        /// parsing gives false. The cache lookup sits outside the try, so a null fullName still
        /// throws.
        /// </summary>
        public static bool TryParse(string fullName, bool partialPath, out IIdentifier identifier)
        {
            identifier = null;

            if (m_Cache.TryGetValue(fullName.ToLowerInvariant(), out identifier))
            {
                return true;
            }

            IIdentifier result = null;
            try
            {
                result = TryParseInternal(fullName, partialPath);
                m_Cache.AddOrUpdate(fullName.ToLowerInvariant(), result, (key, value) => result);
                identifier = result;
                return true;
            }
            catch (Exception)
            {
            }

            // Reached only when parsing threw; identifier is still null, since a failed
            // TryGetValue sets it to default.
            return false;
        }

        /// <summary>
        /// Returns just the IIdentifier entries of a compound parts array, in order. When
        /// identifierCount equals the array length, every entry is taken to be an identifier, and
        /// the same array is reinterpreted through Unsafe.As with no type check, so the caller
        /// shares it with compounds. Otherwise a new array of exactly identifierCount slots is
        /// filled, so parts a . b with count 2 give [a, b]. identifierCount must match the real
        /// count: a larger value leaves trailing nulls and a smaller one overruns the index.
        /// </summary>
        internal static IIdentifier[] GetIdentifiersOnly(object[] compounds, int identifierCount)
        {
            IIdentifier[] identifiers;
            if (identifierCount == compounds.Length)
            {
                identifiers = Unsafe.As<IIdentifier[]>(compounds);
            }
            else
            {

                // Operator parts such as '.' and ArrayOperator fail the cast and are skipped.
                identifiers = new IIdentifier[identifierCount];

                int i = 0;
                for (int ti = 0; ti < compounds.Length; ti++)
                {
                    var identifier = compounds[ti] as IIdentifier;
                    if (identifier != null)
                        identifiers[i++] = identifier;
                }
            }

            return identifiers;
        }

        /// <summary>
        /// Eager tokenizer that walks value once with the same states as Tokenizer.ReadNextToken
        /// and returns Token objects. For example, "a.b[1,2]" gives String a, Operator ., String b
        /// and Array "1,2". partialPath starts in Partial, so a leading '.' or '[' is accepted. An
        /// IdentifierParserException is thrown at the first bad character.
        /// </summary>
        public static List<Token> Tokenize(string value, bool partialPath)
        {
            var tokens = new List<IdentifierHelpers.Token>(6);

            // tokenStart marks where the text of the current token begins; for an escaped name it
            // points just after the opening '$'.
            var state = partialPath ? State.Partial : State.Idle;
            int tokenStart = 0;
            for (int i = 0; i < value.Length; i++)
            {
                switch (value[i])
                {
                    // '$' opens a quoted name in which every character except '$' is taken
                    // literally, even '.', '[' and ']', because the Escaping state has no case for
                    // them. A second '$' moves to EscapingDual, which is either the closing mark
                    // or, if another '$' follows, a doubled '$' that stays in the token text, so
                    // "$a$$b$" yields a$$b.
                    case '$':
                        switch (state)
                        {
                            case State.Idle:
                            case State.Partial:
                                state = State.Escaping;
                                tokenStart = i + 1;
                                break;
                            // A '$' after a name character throws, so "a$b" is rejected, while
                            // "$a$b" is accepted because there the '$' follows an escape.
                            case State.Char:
                                throw new IdentifierParserException("Character $ must not be in middle of identifier");
                            case State.Escaping:
                                state = State.EscapingDual;
                                break;
                            case State.EscapingDual:
                                state = State.Escaping;
                                break;
                            case State.Array:
                            case State.ArrayIndices:
                            case State.MaybeNextArray:
                                throw new IdentifierParserException("Array indices can contain only numbers and commas");
                        }

                        break;
                    case '.':
                        switch (state)
                        {
                            case State.Idle:
                                throw new IdentifierParserException("Point operator must not be at begin");
                            case State.Char:
                            case State.EscapingDual:
                                if (i - tokenStart > 0)
                                {
                                    // The String token ends before the '.', and in EscapingDual
                                    // the closing '$' is also dropped. For example, in "$a$.b"
                                    // tokenStart is 1 and '.' is at 3, so the length is 3-1-1 = 1,
                                    // giving "a", followed by the point operator.
                                    var validStringLength = state == State.Char ? i - tokenStart : i - tokenStart - 1;
                                    tokens.Add(new Token(TokenType.String, value.Substring(tokenStart, validStringLength)));
                                    tokens.Add(new Token(TokenType.Operator, @"."));
                                }
                                else
                                {
                                    throw new IdentifierParserException("Invalid identifier - cannot be empty");
                                }

                                // The next token starts after the '.'; Idle rejects another '.' or
                                // a '[' right away, so "a..b" and "a.[1]" throw.
                                tokenStart = i + 1;
                                state = State.Idle;

                                break;
                            case State.Array:
                            case State.ArrayIndices:
                                throw new IdentifierParserException("Array indices must contain only numbers and commas");
                            // After ']' a '.' continues the path, as in "a[1].b"; no name is
                            // pending, so only the operator is added.
                            case State.MaybeNextArray:
                                tokenStart = i + 1;
                                tokens.Add(new Token(TokenType.Operator, @"."));
                                state = State.Idle;

                                break;
                            // Partial is left at the first character, so it meets '.' only at
                            // index 0; the dot is skipped and no operator token is added for it.
                            case State.Partial:
                                if (i == 0)
                                {
                                    tokenStart = i + 1;
                                    state = State.Idle;
                                }
                                else
                                {
                                    throw new IdentifierParserException("Invalid identifier begin");
                                }
                                break;
                        }

                        break;

                    case '[':
                        switch (state)
                        {
                            // '[' needs a name before it, except at the very start of a partial
                            // path.
                            case State.Idle:
                                throw new IdentifierParserException("Array indices must be placed after identifier");
                            case State.Char:
                            case State.EscapingDual:
                                // The name is closed before '[' in the same way as before '.', and
                                // in EscapingDual the closing '$' is cut off.
                                var validStringLength = state == State.Char ? i - tokenStart : i - tokenStart - 1;
                                tokens.Add(new Token(TokenType.String, value.Substring(tokenStart, validStringLength)));
                                tokenStart = i + 1;
                                state = State.Array;
                                break;
                            // Another '[' right after ']' opens a further index group, so
                            // "a[1][2]" gives two Array tokens.
                            case State.MaybeNextArray:
                                tokenStart = i + 1;
                                state = State.Array;
                                break;
                            case State.Array:
                            case State.ArrayIndices:
                                throw new IdentifierParserException("Array indices must contain only numbers and commas");
                            case State.Partial:
                                if (i == 0)
                                {
                                    tokenStart = i + 1;
                                    state = State.Array;
                                }
                                else
                                {
                                    throw new IdentifierParserException("Invalid identifier begin");
                                }
                                break;
                        }

                        break;
                    case ']':
                        switch (state)
                        {
                            case State.Idle:
                            case State.Partial:
                                throw new IdentifierParserException("Array indices cannot start identifier");
                            case State.EscapingDual:
                                throw new IdentifierParserException("Array indices cannot start identifier");
                            case State.Char:
                                throw new IdentifierParserException("Identifier can contain only alphanumerical characters");
                            case State.Array:
                            case State.MaybeNextArray:
                                throw new IdentifierParserException("Array indices must contain only numbers and commas");
                            case State.ArrayIndices:
                                // The Array token holds the raw text between the brackets, spaces
                                // and commas included; the numbers are parsed later by
                                // Token.GetArrayIndexes.
                                tokens.Add(new Token(TokenType.Array, value.Substring(tokenStart, i - tokenStart)));
                                state = State.MaybeNextArray;
                                tokenStart = i + 1;

                                break;
                        }

                        break;
                    default:
                        switch (state)
                        {
                            case State.Idle:
                            case State.Char:
                            case State.Partial:
                                // Name characters are letters and digits as CanonicalIdentifier
                                // defines them, plus spaces and '_'.
                                if (CanonicalIdentifier.IsLetter(value[i]) || CanonicalIdentifier.IsNumber(value[i]) ||
                                    value[i] == ' ' || value[i] == '_')
                                {
                                    state = State.Char;
                                }
                                else
                                {
                                    throw new IdentifierParserException(string.Format("Invalid character({0}) in identifier", value[i]));
                                }

                                break;
                            case State.Array:
                                // The first character after '[' must be a digit or a space, so
                                // "a[]" and "a[,1]" throw.
                                if (CanonicalIdentifier.IsNumber(value[i]) || value[i] == ' ')
                                {
                                    state = State.ArrayIndices;
                                }
                                else
                                {
                                    throw new IdentifierParserException("Array indices must contain only numbers and commas");
                                }

                                break;
                            case State.ArrayIndices:
                                if (!(CanonicalIdentifier.IsNumber(value[i]) || value[i] == ',' || value[i] == ' '))
                                {
                                    throw new IdentifierParserException("Array indices must contain only numbers and commas");
                                }

                                break;
                            // Any character other than '$', '.', '[' or ']' right after a '$' ends
                            // the escape and continues as plain text, with the '$' kept in the
                            // token, so "$a$b" yields a$b.
                            case State.EscapingDual:
                                state = State.Char;
                                break;
                            case State.MaybeNextArray:
                                throw new IdentifierParserException("Invalid character after array indexes");
                        }

                        break;
                }
            }

            // Runs only when text remains after tokenStart. A trailing name is added, and an
            // escape or bracket group left open with text after it throws, so "$ab" and "a[1" are
            // rejected.
            if (tokenStart < value.Length)
            {
                switch (state)
                {
                    case State.Idle:
                    case State.MaybeNextArray:
                        break;
                    case State.EscapingDual:
                        // In EscapingDual the final '$' is the closing mark and is cut off, so
                        // "$x$" yields x.
                        tokens.Add(new Token(TokenType.String, value.Substring(tokenStart, value.Length - tokenStart - 1)));
                        break;
                    case State.Char:
                        tokens.Add(new Token(TokenType.String, value.Substring(tokenStart)));
                        break;
                    default:
                        throw new IdentifierParserException("Unclosed operator or escaping");
                }
            }

            return tokens;
        }

        /// <summary>
        /// Rents an array from the pool and wraps it in a new LocalBuffer; pair it with
        /// ReturnTokenBuffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static LocalBuffer<object> GetTokenBuffer()
        {
            LocalBuffer<object> buffer = new LocalBuffer<object>();
            buffer.Init(m_TokenBufferPool.Get(), 0);
            return buffer;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void GetTokenBuffer(ref LocalBuffer<object> buffer)
        {
            // Same as the parameterless overload, but it initialises a buffer the caller already
            // holds.
            buffer.Init(m_TokenBufferPool.Get(), 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static object[] GetTokenBufferArray()
        {
            // Hands out the raw pooled array without a LocalBuffer around it.
            return m_TokenBufferPool.Get();
        }

        /// <summary>
        /// Gives the buffer's array back to the pool, skipping null arrays and arrays longer than
        /// 32. Nothing here clears the buffer, so it must not be used once its array is back in the
        /// pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReturnTokenBuffer(ref LocalBuffer<object> buffer)
        {
            if (buffer.Array != null && buffer.Array.Length <= 32)
                m_TokenBufferPool.Return(buffer.Array);
        }

        /// <summary>
        /// Parses a whole name. Tokens are collected into a pooled buffer, and the compound is
        /// built from buffer.ToArray() with the counted identifiers before the pooled array is
        /// returned, so the pool cannot hand the array out while it is still being read.
        /// </summary>
        private static IIdentifier TryParseInternal(string fullName, bool partialPath)
        {
            var buffer = GetTokenBuffer();

            var tokenizer = new Tokenizer();
            tokenizer.Reset(fullName.AsSpan(), partialPath);

            int identifierCount;
            // The ref struct tokenizer is passed by value, and TokenizeToBuffer advances its own
            // copy.
            TokenizeToBuffer(ref buffer, tokenizer, out identifierCount);
            var result = CasePreservingCompoundIdentifier.CreateUnchecked(buffer.ToArray(), identifierCount, true);
            ReturnTokenBuffer(ref buffer);

            return result;
        }

        /// <summary>
        /// Pulls tokens until ReadNextToken returns false and appends one part per token: a
        /// CasePreservingIdentifier for each name, counted in identifierCount; the shared point
        /// operator for "."; and an ArrayOperator for each index group. The Tokenizer here emits
        /// only String, Operator and Array, and any other operator text or a Keyword token goes to
        /// ExceptionsWrapper. For "a.b[1]" the buffer receives a, ., b, [1] and identifierCount
        /// ends at 2.
        /// </summary>
        private static void TokenizeToBuffer(ref LocalBuffer<object> tokenBuffer, Tokenizer tokenizer, out int identifierCount)
        {
            identifierCount = 0;

            while (tokenizer.ReadNextToken())
            {
                switch (tokenizer.TokenType)
                {
                    case TokenType.String:
                        identifierCount++;
                        // Token is a slice of the source span, so it is turned into a string
                        // before the identifier is made.
                        tokenBuffer.Add(CasePreservingIdentifier.Create(tokenizer.Token.ToString()));
                        break;
                    case TokenType.Operator:
                        if (tokenizer.Token.Length == 1 && tokenizer.Token[0] == '.')
                        {
                            tokenBuffer.Add(PointCompoundOperator.GetOrCreate());
                        }
                        else
                        {
                            ExceptionsWrapper.ThrowUnknownOperatorToken(tokenizer.Token.ToString());
                        }

                        break;
                    case TokenType.Array:
                        // GetArrayIndexes returns a span over a per-thread buffer, and ToArray
                        // takes the values out before another parse on this thread can overwrite
                        // them.
                        tokenBuffer.Add(new ArrayOperator(Token.GetArrayIndexes(tokenizer.Token).ToArray()));
                        break;
                    case TokenType.Keyword:
                        ExceptionsWrapper.ThrowUnknownKeywordToken(tokenizer.Token.ToString());
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Appending

        /// <summary>
        /// Builds a new compound from the parts of baseIdentifier followed by the parsed path.
        /// Example: base "a.b" plus ".c[1]" gives parts a . b . c [1] with 3 identifiers. The path
        /// is tokenized in partial mode, so it may begin with a '.' or '['.
        /// </summary>
        public static IIdentifier Append(IIdentifier baseIdentifier, string path, bool cache = false)
        {
            var buffer = GetTokenBuffer();

            var precedingTokensCount = 0;
            // Case order matters. A compound is matched first, its parts are copied in and its
            // identifier count comes from GetIdentifiers(false); any other identifier becomes a
            // single part. A null base matches neither case and leaves the buffer empty with a
            // count of 0.
            switch (baseIdentifier)
            {
                case ICompoundIdentifier c:
                    buffer.AddRange(c.Compounds.AsSpan());
                    precedingTokensCount = c.GetIdentifiers(false).Length;
                    break;

                case IIdentifier i:
                    buffer.Add(i);
                    precedingTokensCount = 1;
                    break;
            }

            // In partial mode the tokenizer skips a leading '.' without emitting it, so the point
            // operator that joins the base and the first new name is added here. A leading '['
            // needs nothing, because the index group attaches to the last base name.
            if (path.Length > 0 && path[0] == '.')
                buffer.Add(PointCompoundOperator.GetOrCreate());

            var tokenizer = new Tokenizer();
            tokenizer.Reset(path.AsSpan(), true);

            int identifierCount;
            TokenizeToBuffer(ref buffer, tokenizer, out identifierCount);
            // The identifier count covers the base and the path together, and cache is passed on
            // to CreateUnchecked.
            precedingTokensCount += identifierCount;

            var result = CasePreservingCompoundIdentifier.CreateUnchecked(buffer.ToArray(), precedingTokensCount, cache);
            ReturnTokenBuffer(ref buffer);

            return result;
        }

        #endregion

        #region Lists

        /// <summary>
        /// Copies an IList into a new object[]; an empty list gives the shared empty array instead
        /// of a new allocation.
        /// </summary>
        internal static object[] GetNewArray(IList list)
        {
            if (list.Count == 0)
                return Array.Empty<object>();

            object[] array = new object[list.Count];
            list.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Gives an IList view of source with as little copying as its type allows. An IList is
        /// returned as is, an IList&lt;T&gt; gets a read-only ListWrapper, and anything else is
        /// copied into a List&lt;T&gt;. A string is rejected through ExceptionsWrapper, because it
        /// is an IEnumerable of chars.
        /// </summary>
        internal static IList AsList<T>(IEnumerable<T> source)
        {
            if (source is string)
            {
                ExceptionsWrapper.ThrowStringInAsList();
            }

            if (source as IList != null)
                return (IList) source;

            if (source as IList<T> != null)
                return new ListWrapper<T>((IList<T>) source);

            return source.ToList();
        }


        /// <summary>
        /// Non-generic form of AsList, whose fallback enumerates source once through
        /// Cast&lt;object&gt;() into a new List&lt;object&gt;.
        /// </summary>
        internal static IList AsList(IEnumerable source)
        {
            if (source is string)
            {
                ExceptionsWrapper.ThrowStringInAsList();
            }

            if (source as IList != null)
                return (IList) source;

            if (source as IList<object> != null)
                return new ListWrapper<object>((IList<object>) source);

            return source.Cast<object>().ToList();
        }
        #endregion

        #region Render

        /// <summary>
        /// Makes the per-thread render buffer hold at least count chars. The size starts at 64 and
        /// doubles until it is large enough, so a count of 150 goes 64, 128, 256. A replaced
        /// buffer's contents are not carried over.
        /// </summary>
        private static void EnsureBuffer(int count)
        {
            if (m_RenderBuffer == null || m_RenderBuffer.Length < count)
            {
                var newSize = m_RenderBuffer == null ? 64 : m_RenderBuffer.Length;

                while (newSize < count)
                {
                    newSize *= 2;
                }

                m_RenderBuffer = new char[newSize];
            }
        }

        /// <summary>
        /// Renders one identifier into the per-thread buffer and returns a span over the chars
        /// written. The span is overwritten by the next render on this thread, so copy it to keep
        /// it, as ComposeStringValue does.
        /// </summary>
        public static ReadOnlySpan<char> Peek(IIdentifier identifier, IdentifierRenderType type,
            bool useCanonicalForm = false)
        {
            EnsureBuffer(identifier.Measure(type));

            if (useCanonicalForm)
                identifier = identifier.CanonicalForm;
            return new Span<char>(m_RenderBuffer, 0, identifier.WriteTo(type, false, m_RenderBuffer.AsSpan()));
        }

        /// <summary>
        /// Renders a sequence of parts. Zero parts give an empty span, and one part returns that
        /// part's own string without touching the shared buffer. Two or more parts are measured,
        /// written into the per-thread buffer and returned as a span over it.
        /// </summary>
        public static ReadOnlySpan<char> Peek(ReadOnlySpan<object> compounds, IdentifierRenderType type,
            bool useCanonicalForm = false)
        {
            if (compounds.Length == 0)
                return ReadOnlySpan<char>.Empty;

            if (compounds.Length == 1)
            {
                // A lone identifier returns its stored string for the render type: EscapedValue
                // and OptEscapedValue pick the matching properties, and every other type falls
                // back to Value.
                if (compounds[0] is IIdentifier singleIdenitfier)
                {
                    if (useCanonicalForm)
                        singleIdenitfier = singleIdenitfier.CanonicalForm;

                    if (type == IdentifierRenderType.EscapedValue)
                        return singleIdenitfier.EscapedValue.AsSpan();

                    if (type == IdentifierRenderType.OptEscapedValue)
                        return singleIdenitfier.OptEscapedValue.AsSpan();

                    return singleIdenitfier.Value.AsSpan();
                }

                if (compounds[0] is ICompoundOperator)
                    return ((ICompoundOperator) compounds[0]).Process(string.Empty, type).AsSpan();

                ExceptionsWrapper.ThrowUnsupportedIdentifierPart(compounds[0]);
            }

            // The exact size is measured first, so EnsureBuffer grows the buffer at most once and
            // the span covers only the written chars.
            var textSize = Measure(compounds, type);
            EnsureBuffer(textSize);
            var total = new Span<char>(m_RenderBuffer, 0, textSize);
            WriteTo(compounds, type, useCanonicalForm, total);
            return total;
        }

        /// <summary>
        /// Sums the rendered length of every part by asking each identifier and operator for its
        /// own Measure; any other part type goes to
        /// ExceptionsWrapper.ThrowUnsupportedIdentifierPart. Peek sizes its span from this total,
        /// so WriteTo is expected to write exactly this many chars for the same type.
        /// </summary>
        public static int Measure(ReadOnlySpan<object> compounds, IdentifierRenderType type)
        {
            int textSize = 0;

            for (int i = 0; i < compounds.Length; i++)
            {
                if (compounds[i] is IIdentifier singleIdenitfier)
                {
                    textSize += singleIdenitfier.Measure(type);
                    continue;
                }

                if (compounds[i] is ICompoundOperator)
                {
                    textSize += ((ICompoundOperator) compounds[i]).Measure(type);
                }
                else
                {
                    ExceptionsWrapper.ThrowUnsupportedIdentifierPart(compounds[i]);
                }
            }

            return textSize;
        }

        /// <summary>
        /// Writes the parts one after another, each into the slice after what was already written,
        /// and returns the total count. buffer must be at least Measure(compounds, type) long.
        /// useCanonicalForm reaches identifiers only; operators get just the render type.
        /// </summary>
        public static int WriteTo(ReadOnlySpan<object> compounds, IdentifierRenderType type, bool useCanonicalForm,
            Span<char> buffer)
        {
            int written = 0;
            for (int i = 0; i < compounds.Length; i++)
            {
                if (compounds[i] is IIdentifier singleIdenitfier)
                {
                    written += singleIdenitfier.WriteTo(type, useCanonicalForm, buffer.Slice(written));
                    continue;
                }

                if (compounds[i] is ICompoundOperator)
                    written += ((ICompoundOperator) compounds[i]).WriteTo(type, buffer.Slice(written));
                else
                    ExceptionsWrapper.ThrowUnsupportedIdentifierPart(compounds[i]);
            }

            return written;
        }

        public static string ComposeStringValue(ReadOnlySpan<object> compounds, IdentifierRenderType type,
            bool useCanonicalForm = false)
        {
            // ToString copies the span into a new string, so the result outlives the per-thread
            // buffer.
            return Peek(compounds, type, useCanonicalForm).ToString();
        }

        #endregion

        /// <summary>
        /// One token from Tokenize, holding its type and text; for Array tokens the parsed indexes
        /// are computed on first request and then kept.
        /// </summary>
        public class Token
        {
            /// <summary>
            /// Per-thread scratch for the static GetArrayIndexes, at least 32 slots, replaced only
            /// when a token has more indexes than it holds.
            /// </summary>
            [ThreadStatic] private static int[] m_ArrayIndexesBuffer;
            private                       int[] m_CachedIndexes;

            public Token(TokenType type, string text)
            {
                Type = type;
                Text = text;
            }

            public TokenType Type { get; set; }
            public string    Text { get; set; }

            /// <summary>
            /// Parses comma-separated indexes from the text between brackets. The count is the
            /// number of commas plus one. Each step skips whitespace, consumes a ',' from the
            /// second index on, and passes the rest to ArrayOperator.TryParseIndex, whose read
            /// length moves position forward. For "1,2" the count is 2, and the ',' is consumed
            /// before the second index is read. The returned span aliases the per-thread buffer and
            /// is overwritten by the next call on this thread.
            /// </summary>
            public static ReadOnlySpan<int> GetArrayIndexes(ReadOnlySpan<char> tokenText)
            {
                int iCount = 1;
                for (var idx = 0; idx < tokenText.Length; idx++)
                {
                    if (tokenText[idx] == ',')
                        iCount++;
                }

                if (m_ArrayIndexesBuffer == null || m_ArrayIndexesBuffer.Length < iCount)
                    m_ArrayIndexesBuffer = new int[iCount > 32 ? iCount : 32];

                int position = 0;
                int arrayId = 0;
                for (int i = 0; i < iCount; i++)
                {
                    SkipWhitespace(ref position, tokenText);
                    if (i > 0 && tokenText[position] == ',')
                    {
                        position++;
                        arrayId++;
                    }
                    else
                    {
                        SkipWhitespace(ref position, tokenText);
                    }

                    int readLength;
                    if (ArrayOperator.TryParseIndex(tokenText.Slice(position), out m_ArrayIndexesBuffer[arrayId], out readLength))
                    {
                        position += readLength;
                    }
                    else
                    {
                        ExceptionsWrapper.ThrowInvalidArrayIndexToken(tokenText.Slice(position).ToString());
                    }
                }

                return new Span<int>(m_ArrayIndexesBuffer, 0, iCount);
            }

            /// <summary>
            /// Returns the indexes of an Array token as a separate array, parsing Text only once; a
            /// token of any other type throws InvalidOperationException.
            /// </summary>
            public int[] GetArrayIndexes()
            {
                if (Type != TokenType.Array)
                {
                    throw new InvalidOperationException("This token is not array");
                }

                var indexes = m_CachedIndexes;
                if (indexes == null)
                    indexes = Interlocked.CompareExchange(ref m_CachedIndexes, indexes = GetArrayIndexes(Text.AsSpan()).ToArray(), null) ?? indexes;

                return indexes;
            }

            /// <summary>
            /// Moves offset past whitespace and stops at the end of buffer.
            /// </summary>
            private static void SkipWhitespace(ref int offset, ReadOnlySpan<char> buffer)
            {
                while (offset < buffer.Length && char.IsWhiteSpace(buffer[offset]))
                {
                    offset++;
                }
            }

            public override string ToString()
            {
                return string.Format("{0} '{1}'", Type, Text);
            }
        }


        /// <summary>
        /// None is the Tokenizer's value before its first token. Keyword is handled in
        /// TokenizeToBuffer, but neither tokenizer here produces it.
        /// </summary>
        public enum TokenType
        {
            None,
            String,
            Operator,
            Array,
            Keyword,
        }

        /// <summary>
        /// States shared by both tokenizers. Escaping is inside a $-quoted name and EscapingDual is
        /// just after a '$' in it. Array follows '[', ArrayIndices has seen an index character, and
        /// MaybeNextArray follows ']'. Partial is the starting state for a path that may begin with
        /// '.' or '['. HoldingOperator is used only by Tokenizer, after it has returned a name and
        /// still owes the '.' operator.
        /// </summary>
        private enum State
        {
            Idle,
            Char,
            Escaping,
            EscapingDual,
            Array,
            ArrayIndices,
            MaybeNextArray,
            Partial,
            HoldingOperator,
        }

        /// <summary>
        /// Allocation-free tokenizer over a span. Each ReadNextToken call scans from Offset and
        /// returns one token as a slice of Source, keeping its position and state in the struct
        /// between calls. As a ref struct it cannot live on the heap and stays within the lifetime
        /// of the span it reads. Reset sets the source and the starting state before reading.
        /// </summary>
        public ref struct Tokenizer
        {
            public ReadOnlySpan<char> Source;
            /// <summary>
            /// Slice of Source holding the last token returned; it is valid only as long as the
            /// text behind Source.
            /// </summary>
            public ReadOnlySpan<char> Token;
            public TokenType          TokenType;
            /// <summary>
            /// Start of the pending token in Source; once the end has been handled it is set to
            /// Source.Length, so later calls return false.
            /// </summary>
            private int               StartOffset;
            private int               Offset;
            private State             State;

            /// <summary>
            /// partial selects the Partial state, so the source may begin with '.' or '['.
            /// </summary>
            public void Reset(ReadOnlySpan<char> source, bool partial)
            {
                Source = source;
                StartOffset = Offset = 0;
                State = partial ? State.Partial : State.Idle;
                Token = ReadOnlySpan<char>.Empty;
                TokenType = TokenType.None;
            }

            /// <summary>
            /// Returns true with Token and TokenType set to the next token, or false at the end. A
            /// return inside the loop skips the loop's Offset++, so each returning branch sets
            /// Offset itself. After '[' and ']' it moves past the bracket, but after a name ended
            /// by '.' it stays on the '.' so the next call emits the operator from HoldingOperator.
            /// For "a.b" the calls give String a, Operator ., String b, then false.
            /// </summary>
            public bool ReadNextToken()
            {
                for (; Offset < Source.Length; Offset++)
                {
                    switch (Source[Offset])
                    {
                        case '$':
                            switch (State)
                            {
                                case State.Idle:
                                case State.Partial:
                                    State = State.Escaping;
                                    StartOffset = Offset + 1;
                                    break;
                                case State.Char:
                                    ThrowHelper.ThrowDollarInMiddle();
                                    break;
                                case State.Escaping:
                                    State = State.EscapingDual;
                                    break;
                                case State.EscapingDual:
                                    State = State.Escaping;
                                    break;
                                case State.Array:
                                case State.ArrayIndices:
                                case State.MaybeNextArray:
                                    ThrowHelper.ThrowNotArrayIndicies();
                                    break;
                            }

                            break;
                        case '.':
                            switch (State)
                            {
                                case State.Idle:
                                    ThrowHelper.ThrowInvalidPointAtStart();
                                    break;
                                case State.Char:
                                case State.EscapingDual:
                                    if (Offset - StartOffset > 0)
                                    {
                                        var validStringLength = State == State.Char
                                            ? Offset - StartOffset
                                            : Offset - StartOffset - 1;

                                        Token = Source.Slice(StartOffset, validStringLength);
                                        TokenType = TokenType.String;
                                        // The '.' is not consumed; the next call reads it again in
                                        // this state.
                                        State = State.HoldingOperator;

                                        return true;
                                    }

                                    ThrowHelper.THrowEmptyIdentifier();
                                    break;
                                // On the second visit to the same '.', it is emitted as an
                                // Operator token and scanning moves past it.
                                case State.HoldingOperator:
                                    Token = Source.Slice(Offset, 1);
                                    TokenType = TokenType.Operator;

                                    Offset = StartOffset = Offset + 1;
                                    State = State.Idle;
                                    return true;
                                case State.Array:
                                case State.ArrayIndices:
                                    ThrowHelper.ThrowNotArrayIndicies();
                                    break;
                                // A '.' after ']' is emitted at once, since no name is pending.
                                case State.MaybeNextArray:
                                    Token = Source.Slice(Offset, 1);
                                    TokenType = TokenType.Operator;

                                    Offset = StartOffset = Offset + 1;
                                    State = State.Idle;
                                    return true;
                                case State.Partial:
                                    if (Offset == 0)
                                    {
                                        //happens in append - and there we already have property as id
                                        StartOffset = 1;
                                        State = State.Idle;
                                    }
                                    else
                                    {
                                        ThrowHelper.ThrowInvalidIdentifierStart();
                                    }

                                    break;
                            }

                            break;

                        case '[':
                            switch (State)
                            {
                                case State.Idle:
                                    ThrowHelper.ThrowArrayIndicesPlacement();
                                    break;
                                case State.Char:
                                case State.EscapingDual:
                                    var validStringLength = State == State.Char
                                        ? Offset - StartOffset
                                        : Offset - StartOffset - 1;

                                    Token = Source.Slice(StartOffset, validStringLength);
                                    TokenType = TokenType.String;
                                    // The name ends before '['; scanning resumes after the bracket
                                    // in the Array state, and no token is made for the bracket
                                    // itself.
                                    Offset = StartOffset = Offset + 1;
                                    State = State.Array;
                                    return true;
                                // A further '[' right after ']' starts the next index group
                                // without a token, so "a[1][2]" gives String a, Array 1, Array 2.
                                case State.MaybeNextArray:
                                    StartOffset = Offset + 1;
                                    State = State.Array;
                                    break;
                                case State.Array:
                                case State.ArrayIndices:
                                    ThrowHelper.ThrowNotArrayIndicies();
                                    break;
                                case State.Partial:
                                    if (Offset == 0)
                                    {
                                        //happens in append - and there we already have property as id
                                        StartOffset = Offset + 1;
                                        State = State.Array;
                                    }
                                    else
                                    {
                                        ThrowHelper.ThrowInvalidIdentifierStart();
                                    }

                                    break;
                            }

                            break;
                        case ']':
                            switch (State)
                            {
                                case State.Idle:
                                case State.Partial:
                                    ThrowHelper.ThrowArrayIndicesStartIdentifier();
                                    break;
                                case State.EscapingDual:
                                    ThrowHelper.ThrowArrayIndicesStartIdentifier();
                                    break;
                                case State.Char:
                                    ThrowHelper.ThrowInvalidIdentifierChar(Source[Offset]);
                                    break;
                                case State.Array:
                                case State.MaybeNextArray:
                                    ThrowHelper.ThrowNotArrayIndicies();
                                    break;
                                case State.ArrayIndices:
                                    // The Array token is the raw text between the brackets, parsed
                                    // later by Token.GetArrayIndexes.
                                    Token = Source.Slice(StartOffset, Offset - StartOffset);
                                    TokenType = TokenType.Array;

                                    State = State.MaybeNextArray;
                                    Offset = StartOffset = Offset + 1;
                                    return true;
                            }

                            break;
                        default:
                            switch (State)
                            {
                                case State.Idle:
                                case State.Char:
                                case State.Partial:
                                    if (CanonicalIdentifier.IsLetter(Source[Offset]) ||
                                        CanonicalIdentifier.IsNumber(Source[Offset])    ||
                                        Source[Offset] == ' '                           || Source[Offset] == '_')
                                    {
                                        State = State.Char;
                                    }
                                    else
                                    {
                                        ThrowHelper.ThrowInvalidIdentifierChar(Source[Offset]);
                                    }

                                    break;
                                case State.Array:
                                    if (CanonicalIdentifier.IsNumber(Source[Offset]) || Source[Offset] == ' ')
                                    {
                                        State = State.ArrayIndices;
                                    }
                                    else
                                    {
                                        ThrowHelper.ThrowNotArrayIndicies();
                                    }

                                    break;
                                case State.ArrayIndices:
                                    // Inside an index group, digits, ',' and spaces are accepted
                                    // without a state change, and anything else throws.
                                    if (CanonicalIdentifier.IsNumber(Source[Offset]) || Source[Offset] == ',' || Source[Offset] == ' ')
                                    {
                                    }
                                    else
                                    {
                                        ThrowHelper.ThrowNotArrayIndicies();
                                    }

                                    break;
                                case State.EscapingDual:
                                    State = State.Char;
                                    break;
                                case State.MaybeNextArray:
                                    ThrowHelper.ThrowInvalidCharAfterIndices();
                                    break;
                            }

                            break;
                    }
                }


                // At the end of input, a pending name is returned as the last token, an Idle or
                // MaybeNextArray end returns nothing, and any other state with unread text throws.
                // Every branch sets StartOffset to Source.Length, so the next call returns false.
                // For "a[1]" the final ']' has already moved StartOffset to the end, so this block
                // is skipped.
                if (StartOffset < Source.Length)
                {
                    switch (State)
                    {
                        case State.Idle:
                        case State.MaybeNextArray:
                            StartOffset = Source.Length;
                            break;
                        case State.EscapingDual:
                            // The final '$' closes the escape and is left out of the token.
                            Token = Source.Slice(StartOffset, Source.Length - StartOffset - 1);
                            TokenType = TokenType.String;
                            StartOffset = Source.Length;
                            return true;
                        case State.Char:
                            Token = Source.Slice(StartOffset);
                            TokenType = TokenType.String;
                            StartOffset = Source.Length;
                            return true;
                        default:
                            StartOffset = Source.Length;
                            ThrowHelper.ThrowUnclosedOperatorOrEscape();
                            break;
                    }
                }

                return false;
            }

            /// <summary>
            /// Each helper only throws an IdentifierParserException with a fixed message; the break
            /// after each call in ReadNextToken is never reached at run time.
            /// </summary>
            private static class ThrowHelper
            {
                internal static void ThrowDollarInMiddle()
                {
                    throw new IdentifierParserException("Character $ must not be in middle of identifier");
                }

                internal static void ThrowNotArrayIndicies()
                {
                    throw new IdentifierParserException("Array indices can contain only numbers and commas");
                }

                internal static void ThrowInvalidPointAtStart()
                {
                    throw new IdentifierParserException("Point operator must not be at begin");
                }

                internal static void THrowEmptyIdentifier()
                {
                    throw new IdentifierParserException("Invalid identifier - cannot be empty");
                }

                internal static void ThrowArrayIndicesPlacement()
                {
                    throw new IdentifierParserException("Array indices must be placed after identifier");
                }

                internal static void ThrowInvalidIdentifierStart()
                {
                    throw new IdentifierParserException("Invalid identifier begin");
                }

                internal static void ThrowArrayIndicesStartIdentifier()
                {
                    throw new IdentifierParserException("Array indices cannot start identifier");
                }

                internal static void ThrowInvalidIdentifierChar(char invalid)
                {
                    throw new IdentifierParserException(string.Format("Invalid character({0}) in identifier", invalid));
                }

                internal static void ThrowInvalidCharAfterIndices()
                {
                    throw new IdentifierParserException("Invalid character after array indexes");
                }

                internal static void ThrowUnclosedOperatorOrEscape()
                {
                    throw new IdentifierParserException("Unclosed operator or escaping");
                }
            }
        }

        /// <summary>
        /// Read-only, non-generic IList view over an IList&lt;T&gt;, used by AsList. Reads go to
        /// the wrapped list, while every mutating member, the indexer setter and SyncRoot throw
        /// NotImplementedException. Being a struct, it is boxed when returned as IList.
        /// </summary>
        private struct ListWrapper<T> : IList
        {
            private readonly IList<T> m_Wrapped;

            public ListWrapper(IList<T> wrappable)
            {
                m_Wrapped = wrappable;
            }

            object IList.this[int index]
            {
                get { return m_Wrapped[index]; }
                set { throw new NotImplementedException(); }
            }

            bool IList.IsReadOnly
            {
                get { return true; }
            }

            bool IList.IsFixedSize
            {
                get { return true; }
            }

            int ICollection.Count
            {
                get { return m_Wrapped.Count; }
            }

            bool ICollection.IsSynchronized
            {
                get { return false; }
            }

            bool IList.Contains(object value)
            {
                return m_Wrapped.Contains((T) value);
            }

            void ICollection.CopyTo(Array array, int index)
            {
                m_Wrapped.CopyTo((T[]) array, index);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                // Enumeration goes straight to the wrapped list; nothing is copied.
                return m_Wrapped.GetEnumerator();
            }

            int IList.IndexOf(object value)
            {
                return m_Wrapped.IndexOf((T) value);
            }

            object ICollection.SyncRoot
            {
                get { throw new NotImplementedException(); }
            }

            int IList.Add(object value)
            {
                throw new NotImplementedException();
            }

            void IList.Clear()
            {
                throw new NotImplementedException();
            }

            void IList.Insert(int index, object value)
            {
                throw new NotImplementedException();
            }

            void IList.Remove(object value)
            {
                throw new NotImplementedException();
            }

            void IList.RemoveAt(int index)
            {
                throw new NotImplementedException();
            }
        }
    }
}
