/*
 * Matches a compiled path formula against JSON as the JSON is streamed. JPathFormula holds the
 * stored form: token indices into a shared flat token table, a bitmask of recursive tokens and a
 * match limit. JPathFormulaContext holds the state for one message. The caller calls PushNode and
 * PopNode for each container it enters and leaves, and Evaluate for each scalar. PushNode moves
 * m_LastMatched down one depth at a time while tokens match. Evaluate tests the last token against
 * the scalar and fills in any tokens skipped over recursive steps through SolveTokensRecursively.
 * The active bit in m_Flags gates Evaluate, and m_MatchCounter counts matches up to MaxMatch.
 */
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.Platforms;
using System;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    /// <summary>
    /// Special version of JPathFormula used for in-execution evaluation
    /// </summary>
    public class JPathFormulaContext
    {
        private const byte ActiveFlag = 128; // 0x80
        /// <summary>
        /// Bit i set marks token i as recursive; IsTokenRecursive tests it, and PushNode ANDs it
        /// with the caller's depth mask.
        /// </summary>
        private readonly long m_RecursiveFlags;
        /// <summary>
        /// Number of matches after which IsComplete turns true and PushNode stops accepting nodes.
        /// </summary>
        private readonly byte m_MaxMatch;
        /// <summary>
        /// Formula tokens resolved from indices to token objects; PushNode tests token i against
        /// the container at depth i.
        /// </summary>
        private readonly JPathTokenBase[] m_TokenMap;

        /// <summary>
        /// Deepest depth whose token is confirmed on the current container path; PushNode and
        /// PopNode move it through the ref alias recCounter.
        /// </summary>
        private byte m_LastMatched;
        /// <summary>
        /// Matches found so far; each value before incrementing becomes the matchId that Evaluate
        /// returns.
        /// </summary>
        private byte m_MatchCounter;
        /// <summary>
        /// Bit 0x80 is the active flag; the constructor sets the low bits to the first recursive
        /// token index, or 63 when there is none.
        /// </summary>
        private int m_Flags;

        public bool IsComplete => m_MatchCounter >= m_MaxMatch;

        // Constructors

        public JPathFormulaContext(JPathFormula formula, JPathTokenBase[] flatTokens)
        {
            // Each map entry is an index into flatTokens, e.g. map {4, 7} picks flatTokens[4] and
            // flatTokens[7].
            byte[] original = formula.TokenMap;

            m_TokenMap = new JPathTokenBase[original.Length];
            for (int i = 0; i < original.Length; i++)
                m_TokenMap[i] = flatTokens[original[i]];


            m_MaxMatch = formula.MaxMatch;
            m_RecursiveFlags = formula.RecursiveFlags;
            m_Flags = 63;


            // Finds the lowest recursive token index within the map length; the active bit starts
            // cleared in both cases.
            long rf = formula.RecursiveFlags;
            for (int i = 0; i < formula.TokenMap.Length; i++)
            {
                if ((rf & (1L << i)) > 0)
                {
                    m_Flags = i;
                    break;
                }
            }
        }

        // Members

        public bool PushNode(MatcherState state, int depth, long recursiveFlags)
        {
            const byte active = 0x80;

            ref byte recCounter = ref m_LastMatched;
            // The mask covers depths 0 to depth, so a recursive token at or above this level
            // leaves the active state as it is and suspends step-by-step matching; Evaluate fills
            // those tokens in later.
            bool isRecursive = (m_RecursiveFlags & recursiveFlags) != 0;
            if (isRecursive)
            {
                bool result = (m_Flags & active) != 0;
                return result;
            }
            // Cleared so that scalars inside this container fail Evaluate unless a branch below
            // sets it again.
            m_Flags &= ~active;
            if (depth > m_TokenMap.Length) return false;
            if (m_MatchCounter == m_MaxMatch) return false;
            // Depth 0 is the root and is always accepted as the start of the path.
            if (depth == 0)
            {
                recCounter = 0;
                m_Flags |= active;
            }
            else if (recCounter == depth - 1)
            {
                // Only a child of the deepest confirmed node is tested, against the token whose
                // index equals its depth; e.g. with recCounter 1, a container at depth 2 is tested
                // with token 2 and on success recCounter becomes 2.
                state.Depth = depth;
                state.TokenMap = m_TokenMap;
                state.RecursiveFlags = recursiveFlags;

                if (EvaluateToken(state, depth))
                {
                    recCounter++;
                    m_Flags |= active;
                }
            }
            // True when this node is the current end of the confirmed path, which keeps the
            // processor from skipping its subtree.
            return recCounter == depth;
        }
        public void PopNode(MatcherState state, int depth)
        {
            ref byte recCounter = ref m_LastMatched;
            const byte active = 0x80;

            if (depth == 0)
                recCounter = 0;
            else if (depth == recCounter)
            {

                // Leaving the deepest confirmed node moves the path back one level; active is
                // restored while matches remain, so sibling scalars can still match.
                recCounter--;

                m_Flags |= m_MatchCounter < m_MaxMatch ? active : (byte)0;
            }
            else if (depth == recCounter + 1)
            {
                // Leaving an unconfirmed child of the deepest confirmed node re-enables scalars at
                // the parent's level if the limit is not yet reached.
                m_Flags |= m_MatchCounter < m_MaxMatch ? active : (byte)0;
            }
        }
        public bool Evaluate(MatcherState state, int depth, out int matchId)
        {
            matchId = 0;
            // Scalars count only while active and only deep enough for the last token to apply,
            // i.e. depth at least token count minus one.
            if ((m_Flags & ActiveFlag) != 0 && depth + 1 >= m_TokenMap.Length)
            {
                state.Depth = depth;
                state.TokenMap = m_TokenMap;
                state.RecursiveFlags = m_RecursiveFlags;
                int tokenMapLastItr = state.TokenMap.Length - 1;
                // The scalar must match the last token before the intermediate tokens are
                // examined.
                if (EvaluateToken(state, tokenMapLastItr))
                {
                    // Non-zero when tokens between the deepest confirmed one and the last were
                    // never confirmed by PushNode, as happens when recursive tokens suspended it.
                    if (state.TokenMap.Length - (m_LastMatched + 1) - 1 != 0)
                    {

                        int tokenItr = m_LastMatched + 1;
                        int stackItr;
                        int tokenEndItr;
                        // A recursive last token may sit any distance below the rest, so the whole
                        // range down to the scalar's depth is left to the solver.
                        if (IsTokenRecursive(tokenMapLastItr, state.RecursiveFlags))
                        {
                            stackItr = depth;
                            tokenEndItr = tokenMapLastItr;
                        }
                        else
                        {
                            stackItr = depth - 1;
                            tokenEndItr = tokenItr;
                            // Otherwise walks upward from the second-to-last token, one stack
                            // level per token starting at the scalar's parent, until it meets a
                            // recursive token; these tokens must sit directly above the scalar.
                            for (int i = state.TokenMap.Length - 2; i >= tokenItr; i--)
                            {
                                if (i < state.TokenMap.Length - 2)
                                    stackItr--;
                                state.Depth = stackItr;
                                if (!EvaluateToken(state, i))
                                    return false;
                                if (IsTokenRecursive(i, state.RecursiveFlags))
                                {
                                    tokenEndItr = i;
                                    break;
                                }
                            }
                        }
                        // Tokens tokenItr through tokenEndItr must be placed in order on stack
                        // levels tokenItr through stackItr.
                        if (!SolveTokensRecursively(state, tokenItr, tokenEndItr + 1, tokenItr, stackItr + 1))
                            return false;
                    }
                    else if (depth + 1 != state.TokenMap.Length && !IsTokenRecursive(tokenMapLastItr, state.RecursiveFlags))
                    {
                        // With no gap, a non-recursive last token needs the scalar exactly one
                        // level below the last container token, e.g. 4 tokens need depth 3.
                        return false;
                    }

                    // The first match gets id 0; reaching MaxMatch clears active so that later
                    // scalars are ignored.
                    matchId = m_MatchCounter++;
                    if (m_MatchCounter == m_MaxMatch)
                        m_Flags &= ~ActiveFlag;

                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Backtracking search that places tokens [tokenItr, tokenEndItr) onto stack levels
        /// [stackItr, stackEndItr) in order, each token on a deeper level than the one before.
        /// </summary>
        public bool SolveTokensRecursively(MatcherState state, int tokenItr, int tokenEndItr, int stackItr, int stackEndItr)
        {
            int effectiveLength = tokenEndItr - tokenItr;
            // The caller has already matched the range's final token at the last level, so only
            // the level count is checked: exactly one level left, or a recursive token with at
            // least one.
            if (effectiveLength == 1)
            {
                int remainingStackSize = stackEndItr - stackItr;
                if (remainingStackSize == 1 || (IsTokenRecursive(tokenItr, state.RecursiveFlags) && remainingStackSize > 0))
                    return true;
                else
                    return false;
            }

            // Stops once fewer levels remain than tokens; e.g. 3 tokens over levels 1 to 5 try
            // start levels 1, 2 and 3.
            while (stackEndItr - stackItr >= effectiveLength)
            {
                state.Depth = stackItr;

                if (EvaluateToken(state, tokenItr))
                {
                    if (SolveTokensRecursively(state, tokenItr + 1, tokenEndItr, stackItr + 1, stackEndItr))
                        return true;
                }
                else if (!IsTokenRecursive(tokenItr, state.RecursiveFlags))
                {
                    // A non-recursive token that fails at this level cannot move to a deeper one.
                    break;
                }

                stackItr++;    // try the next stack position
            }

            return false;
        }

        private static bool IsTokenRecursive(int index, long recursiveFlags)
        {
            return (recursiveFlags & (1L << index)) != 0;
        }

        /// <summary>
        /// Out-of-range token ids count as no match; the token reads state.Depth, which callers set
        /// first.
        /// </summary>
        public bool EvaluateToken(MatcherState state, int tokenId)
        {
            return tokenId >= 0 && tokenId < state.TokenMap.Length && state.TokenMap[tokenId].Match(state);
        }
        /// <summary>
        /// Mask of bits 0 through depth, e.g. depth 2 gives 7; depths above 63 give 0.
        /// </summary>
        public static long CreateRecursiveMask(int depth)
        {
            if (depth > 63)
                return 0;
            return (1L << (depth + 1)) - 1;
        }
    }

    /// <summary>
    /// Strucutre that respresents a jpath formula
    /// </summary>
    public struct JPathFormula
    {
        /// <summary>
        /// Indices into the processor's flat token table, one per path step.
        /// </summary>
        public byte[] TokenMap { get; set; }
        public long RecursiveFlags { get; set; }
        public byte MaxMatch { get; set; }

        /// <summary>
        /// Layout: a count byte, that many token index bytes, RecursiveFlags as a variable-length
        /// integer, then MaxMatch; always reports success.
        /// </summary>
        public bool Read(Endianness endian, BinaryReader br)
        {
            byte tic = GenericBitConverter.ReadUInt8(endian, br);
            byte[] tcm = new byte[tic];
            for (int j = 0; j < tic; j++)
                tcm[j] = GenericBitConverter.ReadUInt8(endian, br);
            TokenMap = tcm;
            RecursiveFlags = GenericBitConverter.ReadVarLength64IntMSB(endian, br);
            MaxMatch = GenericBitConverter.ReadUInt8(endian, br);
            return true;
        }
        public void Write(Endianness endian, BinaryWriter bw)
        {
            byte[] tcm = TokenMap;
            // The count is capped at 255 and only that many indices are written, to match the
            // one-byte count Read expects.
            byte tcc = (byte)Math.Min(255, tcm.Length);
            GenericBitConverter.WriteUInt8(endian, tcc, bw);
            for (int j = 0; j < tcc; j++)
                GenericBitConverter.WriteUInt8(endian, tcm[j], bw);
            GenericBitConverter.WriteVarLength64IntMSB(endian, bw, RecursiveFlags);
            GenericBitConverter.WriteUInt8(endian, MaxMatch, bw);
        }
    }
}
