/*
 * Matches JSON replies against pre-parsed JPath expressions without building a document tree. Init
 * parses each expression into tokens and a recurse stack stored under a formula id, and
 * SelectFormula picks one of them. ProcessFormula then streams the reply with Utf8JsonReader and
 * keeps one JNode per nesting depth, which records property names, array indexes and where each
 * container starts. At each scalar value, JPathRunner.EvaluateJPath tests the path from the root
 * down to that depth. Hits are stored as slices of the reply buffer and are decoded to strings
 * only when GetResult asks for them; they accumulate until Cleanup runs.
 */
using System;
using System.Linq;
using RALROVO.Core.Nt.Collections;
using System.Text;
using System.Runtime.CompilerServices;
using RALROVO.Core.JPath.Tokens;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Utility;
using System.Text.Json;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;

namespace RALROVO.SharkPLC.NetDriver.TextParser.Evaluators
{
    public class JPathEvaluator : TextEvaluatorBase
    {
        /// <summary>
        /// Nesting depth is used directly as an index into m_Stack, so tokens of a reply nested
        /// deeper than this are skipped.
        /// </summary>
        private const int MaxStackCount = 64;

        /// <summary>
        /// Parsed token arrays, one per formula id; an entry is null when its expression failed to
        /// parse in Init.
        /// </summary>
        private JPathTokenBase[][] m_Tokens;
        /// <summary>
        /// Kept in step with m_Tokens under the same index.
        /// </summary>
        private BitStack64[] m_RecurseStacks;

        /// <summary>
        /// Set by SelectFormula; while it is null, ProcessFormula returns false.
        /// </summary>
        private JPathTokenBase[] m_CurrentTokens;
        private BitStack64 m_CurrentRecurseStack;

        /// <summary>
        /// One node per JSON depth, reused across replies; entries 0 through the current depth form
        /// the path handed to EvaluateJPath.
        /// </summary>
        private JNode[] m_Stack;
        private byte m_MatchCount;
        /// <summary>
        /// Its capacity of 255 equals MaxMatchCount, so m_MatchCount never indexes past the end.
        /// </summary>
        private MatchNode[] m_Matches;

        [System.Diagnostics.DebuggerDisplay("M: {Debug_String}")]
        private struct MatchNode
        {
            /// <summary>
            /// Filled on the first GetResult for this entry and reused afterwards; Cleanup clears
            /// it.
            /// </summary>
            public string CachedString;
            /// <summary>
            /// A slice of the caller's reply buffer, not a copy, so that buffer must stay unchanged
            /// until GetResult has decoded it.
            /// </summary>
            public ReadOnlyMemory<byte> Utf8Result;

            private string Debug_String => this.CachedString ?? Encoding.UTF8.GetString(this.Utf8Result.ToArray());
        }


        /// <summary>
        /// jpathCount fixes how many ids Init may fill; Init throws for an id at or above it, and
        /// SelectFormula treats such an id as unselected.
        /// </summary>
        public JPathEvaluator(int jpathCount)
        {
            this.m_Matches = new MatchNode[byte.MaxValue];
            this.m_Stack = new JNode[MaxStackCount];
            this.m_Tokens = new JPathTokenBase[jpathCount][];
            this.m_RecurseStacks = new BitStack64[jpathCount];
        }

        /// <summary>
        /// The matchCount and checkOverlap arguments are not consulted here: matching stops only at
        /// MaxMatchCount, and overlap is always false.
        /// </summary>
        public override bool ProcessFormula(ReadOnlyMemory<byte> buffer, byte matchCount, bool checkOverlap, out bool overlap)
        {
            overlap = false;

            // Deref field performance
            var recurseStack = this.m_CurrentRecurseStack;
            if (this.m_CurrentTokens == null)
            {
                return false;
            }

            var stack = this.m_Stack.AsSpan();

            var reader = new Utf8JsonReader(buffer.Span, JsonExtensions.DefaultOptions);
            // Only the root node is reset for each call; deeper nodes are overwritten as their
            // tokens arrive.
            stack[0].SetAsRoot();

            while (reader.ReadSafe(false))
            {
                var depth = reader.CurrentDepth;
                if (depth >= stack.Length)
                {
                    continue;
                }

                switch (reader.TokenType)
                {
                    case JsonTokenType.StartObject:
                    {
                        // -1 marks an object, so its members are not counted as array items;
                        // StartIndex records where the container begins in the buffer.
                        stack[depth].ArrayCounter = -1;
                        stack[depth].StartIndex = (int)reader.TokenStartIndex;
                        // If the parent is an array, this container is itself one of its elements
                        // and takes the next index.
                        if (IncrementArrayElement(depth, stack, out var arrayIndex))
                        {
                            stack[depth].SetAsArrayItem(arrayIndex);
                        }
                        break;
                    }
                    case JsonTokenType.StartArray:
                    {
                        // 0 starts counting the elements that this array holds at depth + 1.
                        stack[depth].ArrayCounter = 0;
                        stack[depth].StartIndex = (int)reader.TokenStartIndex;
                        if (IncrementArrayElement(depth, stack, out var arrayIndex))
                        {
                            stack[depth].SetAsArrayItem(arrayIndex);
                        }
                        break;
                    }
                    case JsonTokenType.EndArray:
                    case JsonTokenType.EndObject:
                    {
                        // Resets the node once its container closes, before a sibling reuses that
                        // depth.
                        stack[depth].Reset();
                        break;
                    }
                    case JsonTokenType.PropertyName:
                    {
                        // A property name is reported at the same depth as its value, so the
                        // value's node still carries this name when EvaluateJPath runs, unless the
                        // parent is an array.
                        stack[depth].SetAsProperty((int)reader.FindEscapedString(buffer.Span, out var matchLength), matchLength);
                        break;
                    }
                    case JsonTokenType.String:
                    {
                        if (IncrementArrayElement(depth, stack, out var arrayIndex))
                        {
                            stack[depth].SetAsArrayItem(arrayIndex);
                        }

                        // match
                        if (this.m_MatchCount < MaxMatchCount && JPathRunner.EvaluateJPath(this.m_CurrentTokens, recurseStack, stack.Slice(0, depth + 1), buffer.Span))
                        {
                            // Stores the offset and length that FindEscapedString returns for this
                            // string, as a slice of the buffer.
                            this.m_Matches[this.m_MatchCount++].Utf8Result = buffer.Slice((int)reader.FindEscapedString(buffer.Span, out var matchLength), matchLength);
                        }

                        break;
                    }
                    case JsonTokenType.Number:
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                    case JsonTokenType.Null:
                    {
                        if (IncrementArrayElement(depth, stack, out var arrayIndex))
                        {
                            stack[depth].SetAsArrayItem(arrayIndex);
                        }

                        // match
                        if (this.m_MatchCount < MaxMatchCount && JPathRunner.EvaluateJPath(this.m_CurrentTokens, recurseStack, stack.Slice(0, depth + 1), buffer.Span))
                        {
                            // For numbers, true, false and null the raw value bytes begin at the
                            // token start, so the slice uses TokenStartIndex and the length of
                            // ValueSpan.
                            this.m_Matches[this.m_MatchCount++].Utf8Result = buffer.Slice((int)reader.TokenStartIndex, reader.ValueSpan.Length);
                        }

                        break;
                    }
                }
            }

            // Returns true even when nothing matched; a failing GetResult call is what shows that
            // a result is absent.
            return true;
        }

        /// <summary>
        /// Builds a readable path from node 0 to depth: each node's name from GetName is appended,
        /// with a '.' in front of those reported as properties.
        /// </summary>
        private static string GetPath(int depth, ReadOnlySpan<JNode> stack, ReadOnlySpan<byte> document)
        {
            var sb = new StringBuilder();
            for (int i = 0; i <= depth; i++)
            {
                var current = stack[i];
                var name = current.GetName(document, out var isProperty);
                if (isProperty)
                {
                    sb.Append('.');
                }

                sb.Append(name);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gives an element index when the parent node is an array, meaning its ArrayCounter is 0
        /// or more, and advances the parent's counter; at depth 0 there is no parent, so it returns
        /// false. Example: for [7,8] the array at depth 0 starts at 0, then 7 at depth 1 gets index
        /// 0 and leaves the counter at 1, and 8 gets index 1.
        /// </summary>
        private static bool IncrementArrayElement(int depth, Span<JNode> stack, out int arrayIndex)
        {
            if (depth > 0)
            {
                var counter = stack[depth - 1].ArrayCounter;
                if (counter > -1)
                {
                    stack[depth - 1].ArrayCounter++;
                    arrayIndex = counter;
                    return true;
                }
            }

            arrayIndex = -1;
            return false;
        }

        public override bool GetResult(byte resultIndex, byte resultSubIndex, out string result)
        {
            // JSON results have only sub index 0; any index past the stored matches fails and
            // returns an empty string.
            if (resultIndex < this.m_MatchCount && resultSubIndex == 0)
            {
                ref var cachedString = ref this.m_Matches[resultIndex].CachedString;
                // Decodes once and caches the string through the ref, so repeated reads of the
                // same match allocate no new string.
                result = cachedString ??= Encoding.UTF8.GetString(this.m_Matches[resultIndex].Utf8Result.Span);
                return true;
            }

            result = string.Empty;
            return false;
        }

        public override void SelectFormula(byte parserId)
        {
            // An out-of-range id clears the selection instead of throwing, so ProcessFormula then
            // reports failure.
            if (parserId >= this.m_Tokens.Length)
            {
                this.m_CurrentTokens = null;
                this.m_CurrentRecurseStack = default;
                return;
            }
            
            this.m_CurrentTokens = this.m_Tokens[parserId];
            this.m_CurrentRecurseStack = this.m_RecurseStacks[parserId];
        }

        public override void Cleanup()
        {
            // Clearing only the used entries drops both the buffer slices and the cached strings,
            // so the next reply starts with no stale results.
            Array.Clear(this.m_Matches, 0, this.m_MatchCount);
            this.m_MatchCount = 0;
        }

        public void Init(byte i, string jPath)
        {
            // The expression is parsed from its UTF-8 bytes; i must be below the jpathCount given
            // to the constructor.
            if (JPathFactory.TryParse(Encoding.UTF8.GetBytes(jPath), out var tokens, out var recurseStack))
            {
                this.m_Tokens[i] = tokens;
                this.m_RecurseStacks[i] = recurseStack;
            }
            else
            {
                // A failed parse stores null tokens, so selecting this id later makes
                // ProcessFormula return false.
                this.m_Tokens[i] = null;
                this.m_RecurseStacks[i] = default;
            }
        }
    }
}
