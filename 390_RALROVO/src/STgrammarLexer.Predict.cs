using System.Collections.Generic;
using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler {
// The lexer's decisions without their tables. The grammar and the prediction tables never
// shipped, but every token rule and every alternative is there with its backtracking guards, so a
// decision is made as ANTLR 3's lexer makes it with backtracking: each alternative is tried with mark,
// state.backtracking++ and rewind, the longest match wins and a tie goes to the earlier alternative.
// A trial runs the whole token from its start (mTokens) with the decision held at the alternative, so
// an alternative counts by the token it lets the rule end with (T#1h30ms takes no minutes after the
// hours, as 30m would leave the token without its ms). mTokens' own decision (DFA184) tries the 149
// token rules this way; the duration/time-literal and unit-fragment decisions likewise. The number
// literal's decision (DFA174) keeps its tables, its synpreds and SpecialStateTransition174.
public partial class STgrammarLexer : Lexer
{
    private const int TokensDecision = 184;

    // The alternative a running trial holds a decision at, by decision and input index.
    private readonly Dictionary<(int decision, int index), int> m_TrialAlternatives = new Dictionary<(int, int), int>();

    // The alternatives found for the current token, by token rule, decision and input index.
    private readonly Dictionary<(int rule, int decision, int index), int> m_PredictedAlternatives = new Dictionary<(int, int, int), int>();
    private int m_PredictedTokenStart = -1;
    private ICharStream m_PredictedInput;

    // The token rule the decisions at hand belong to (mTokens' alternative), and whether a trial ran
    // into a decision no alternative of which ends the token.
    private int m_TokenRule;
    private bool m_TrialDead;

    internal int PredictByTrial(DFA dfa, int decision, int alternatives, IIntStream _input)
    {
        int index = input.Index;
        if (m_TrialAlternatives.TryGetValue((decision, index), out int held))
        {
            if (decision == TokensDecision) m_TokenRule = held;
            return held;
        }
        if (m_PredictedTokenStart != state.tokenStartCharIndex || m_PredictedInput != input)
        {
            m_PredictedAlternatives.Clear();
            m_PredictedTokenStart = state.tokenStartCharIndex;
            m_PredictedInput = input;
        }
        var key = (decision == TokensDecision ? 0 : m_TokenRule, decision, index);
        if (!m_PredictedAlternatives.TryGetValue(key, out int best))
        {
            best = TryAlternatives(decision, index, alternatives);
            m_PredictedAlternatives[key] = best;
        }
        if (best == 0)
        {
            if (state.backtracking > 0) { state.failed = true; m_TrialDead = true; return 0; }
            NoViableAltException nvae = new NoViableAltException(dfa.Description, decision, 0, input);
            dfa.Error(nvae);
            throw nvae;
        }
        if (decision == TokensDecision) m_TokenRule = best;
        return best;
    }

    /// <summary>
    /// Runs the token from its start once for each alternative of the decision at the index, and
    /// gives the one that matches the longest (the earlier on a tie), or 0 when none matches.
    /// </summary>
    private int TryAlternatives(int decision, int index, int alternatives)
    {
        int best = 0, bestEnd = -1;
        int rule = m_TokenRule;
        bool dead = m_TrialDead;
        string errorDesc = m_ActiveTokenErrorDesc;
        for (int alt = 1; alt <= alternatives; alt++)
        {
            m_TrialAlternatives[(decision, index)] = alt;
            int marker = input.Mark();
            input.Seek(state.tokenStartCharIndex);
            input.Line = state.tokenStartLine;
            input.CharPositionInLine = state.tokenStartCharPositionInLine;
            state.backtracking++;
            m_TrialDead = false;
            try
            {
                mTokens();
            }
            catch (RecognitionException)
            {
                state.failed = true;
            }
            state.backtracking--;
            bool matched = !state.failed && !m_TrialDead;
            int end = input.Index;
            state.failed = false;
            input.Rewind(marker);
            m_TokenRule = rule;
            if (matched && end > bestEnd)
            {
                best = alt;
                bestEnd = end;
            }
        }
        m_TrialAlternatives.Remove((decision, index));
        m_TrialDead = dead;
        m_ActiveTokenErrorDesc = errorDesc;
        return best;
    }
}
}
