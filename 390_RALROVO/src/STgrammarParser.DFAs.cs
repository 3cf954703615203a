// The decision DFAs the generated code constructs but whose classes never came: the loop
// continuations of orExpression (89), xorExpression (90), andExpression (92), mulExpression (96),
// postfixOperExpression (101) and the statement list of assignmentStatement (109). Written in the plain
// shape the ANTLR 3 C# target emits; the grammar and its tables never shipped, so each Predict decides
// from the next token, as the rules' follow sets show: the loop goes on while that token
// starts another round (its operator, a postfix operator, another statement), and ends otherwise.
#pragma warning disable 168, 219, 162
using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    /// <summary>The postfix operator a token starts (1 deref, 2 call, 3 index, 4 field), else 5 (none).</summary>
    private static int PredictPostfixOperator(int la)
    {
        // Switches on the token type. The case labels force each token constant to be a
        // compile-time constant and forbid duplicates, so two operators can never share a value
        // here.
        switch (la)
        {
            // Example: a Special_DEREF token yields 1, and Special_L_PAREN on the next line yields
            // 2.
            case Special_DEREF: return 1;
            case Special_L_PAREN: return 2;
            case Special_L_BRACKET: return 3;
            case Special_PERIOD: return 4;
            // Any other token type, end of input included, falls through to 5.
            default: return 5;
        }
    }

    /// <summary>
    /// A one-state shell for decision 89. Its tables are built like any DFA's so the inherited
    /// fields are set, while its Predict ignores them and looks only at the next token.
    /// </summary>
    private class DFA89 : DFA
    {
        /// <summary>
        /// Each table describes a single state; the strings are packed in the runtime's encoding
        /// and unpacked below.
        /// </summary>
        private const string DFA89_eotS = "\u0001\uffff";
        private const string DFA89_eofS = "\u0001\uffff";
        private const string DFA89_minS = "\u0001\u0001";
        private const string DFA89_maxS = "\u0001\u0000";
        private const string DFA89_acceptS = "\u0001\uffff";
        private const string DFA89_specialS = "\u0001\uffff";
        /// <summary>
        /// A single entry, so numStates below is 1 and the transition array gets one row.
        /// </summary>
        private static readonly string[] DFA89_transitionS = { "" };

        private static readonly short[] DFA89_eot = DFA.UnpackEncodedString(DFA89_eotS);
        private static readonly short[] DFA89_eof = DFA.UnpackEncodedString(DFA89_eofS);
        private static readonly char[] DFA89_min = DFA.UnpackEncodedStringToUnsignedChars(DFA89_minS);
        private static readonly char[] DFA89_max = DFA.UnpackEncodedStringToUnsignedChars(DFA89_maxS);
        private static readonly short[] DFA89_accept = DFA.UnpackEncodedString(DFA89_acceptS);
        private static readonly short[] DFA89_special = DFA.UnpackEncodedString(DFA89_specialS);
        /// <summary>
        /// Has no initializer because its rows are built in the static constructor from
        /// DFA89_transitionS.
        /// </summary>
        private static readonly short[][] DFA89_transition;

        /// <summary>
        /// Static field initializers run in textual order before this body, so DFA89_transitionS is
        /// already set when the loop reads its length.
        /// </summary>
        static DFA89()
        {
            int numStates = DFA89_transitionS.Length;
            DFA89_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA89_transition[i] = DFA.UnpackEncodedString(DFA89_transitionS[i]);
            }
        }

        /// <summary>
        /// Points the inherited fields at the static arrays, so every DFA89 instance shares them.
        /// </summary>
        public DFA89(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 89;
            this.eot = DFA89_eot;
            this.eof = DFA89_eof;
            this.min = DFA89_min;
            this.max = DFA89_max;
            this.accept = DFA89_accept;
            this.special = DFA89_special;
            this.transition = DFA89_transition;
        }

        /// <summary>
        /// Returns empty text, so this decision carries no grammar description.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Peeks at LA(1) without consuming it, so the token stays for the parser. It returns 1
        /// when the token is Keyword_OR and 2 for anything else, end of input included. Example:
        /// for a OR b OR c it gives 1 before each OR and 2 after c.
        /// </summary>
        public override int Predict(IIntStream input) => input.LA(1) == Keyword_OR ? 1 : 2;

        /// <summary>
        /// Empty. Since Predict always returns 1 or 2, nothing in this class raises the case this
        /// method would handle.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// The same one-state shell as DFA89, for decision 90; it differs only in the token it tests.
    /// </summary>
    private class DFA90 : DFA
    {
        private const string DFA90_eotS = "\u0001\uffff";
        private const string DFA90_eofS = "\u0001\uffff";
        private const string DFA90_minS = "\u0001\u0001";
        private const string DFA90_maxS = "\u0001\u0000";
        private const string DFA90_acceptS = "\u0001\uffff";
        private const string DFA90_specialS = "\u0001\uffff";
        private static readonly string[] DFA90_transitionS = { "" };

        private static readonly short[] DFA90_eot = DFA.UnpackEncodedString(DFA90_eotS);
        private static readonly short[] DFA90_eof = DFA.UnpackEncodedString(DFA90_eofS);
        private static readonly char[] DFA90_min = DFA.UnpackEncodedStringToUnsignedChars(DFA90_minS);
        private static readonly char[] DFA90_max = DFA.UnpackEncodedStringToUnsignedChars(DFA90_maxS);
        private static readonly short[] DFA90_accept = DFA.UnpackEncodedString(DFA90_acceptS);
        private static readonly short[] DFA90_special = DFA.UnpackEncodedString(DFA90_specialS);
        private static readonly short[][] DFA90_transition;

        static DFA90()
        {
            int numStates = DFA90_transitionS.Length;
            DFA90_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA90_transition[i] = DFA.UnpackEncodedString(DFA90_transitionS[i]);
            }
        }

        public DFA90(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 90;
            this.eot = DFA90_eot;
            this.eof = DFA90_eof;
            this.min = DFA90_min;
            this.max = DFA90_max;
            this.accept = DFA90_accept;
            this.special = DFA90_special;
            this.transition = DFA90_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns 1 only for Keyword_XOR; any other next token ends the loop with 2.
        /// </summary>
        public override int Predict(IIntStream input) => input.LA(1) == Keyword_XOR ? 1 : 2;

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Shell for decision 92, whose Predict accepts two token types instead of one.
    /// </summary>
    private class DFA92 : DFA
    {
        private const string DFA92_eotS = "\u0001\uffff";
        private const string DFA92_eofS = "\u0001\uffff";
        private const string DFA92_minS = "\u0001\u0001";
        private const string DFA92_maxS = "\u0001\u0000";
        private const string DFA92_acceptS = "\u0001\uffff";
        private const string DFA92_specialS = "\u0001\uffff";
        private static readonly string[] DFA92_transitionS = { "" };

        private static readonly short[] DFA92_eot = DFA.UnpackEncodedString(DFA92_eotS);
        private static readonly short[] DFA92_eof = DFA.UnpackEncodedString(DFA92_eofS);
        private static readonly char[] DFA92_min = DFA.UnpackEncodedStringToUnsignedChars(DFA92_minS);
        private static readonly char[] DFA92_max = DFA.UnpackEncodedStringToUnsignedChars(DFA92_maxS);
        private static readonly short[] DFA92_accept = DFA.UnpackEncodedString(DFA92_acceptS);
        private static readonly short[] DFA92_special = DFA.UnpackEncodedString(DFA92_specialS);
        private static readonly short[][] DFA92_transition;

        static DFA92()
        {
            int numStates = DFA92_transitionS.Length;
            DFA92_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA92_transition[i] = DFA.UnpackEncodedString(DFA92_transitionS[i]);
            }
        }

        public DFA92(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 92;
            this.eot = DFA92_eot;
            this.eof = DFA92_eof;
            this.min = DFA92_min;
            this.max = DFA92_max;
            this.accept = DFA92_accept;
            this.special = DFA92_special;
            this.transition = DFA92_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// LA(1) is read twice, but each read only peeks, so both see the same token. It returns 1
        /// for Special_AND or Keyword_AND and 2 otherwise.
        /// </summary>
        public override int Predict(IIntStream input) => input.LA(1) == Special_AND || input.LA(1) == Keyword_AND ? 1 : 2;

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Shell for decision 96, which tests three operator tokens.
    /// </summary>
    private class DFA96 : DFA
    {
        private const string DFA96_eotS = "\u0001\uffff";
        private const string DFA96_eofS = "\u0001\uffff";
        private const string DFA96_minS = "\u0001\u0001";
        private const string DFA96_maxS = "\u0001\u0000";
        private const string DFA96_acceptS = "\u0001\uffff";
        private const string DFA96_specialS = "\u0001\uffff";
        private static readonly string[] DFA96_transitionS = { "" };

        private static readonly short[] DFA96_eot = DFA.UnpackEncodedString(DFA96_eotS);
        private static readonly short[] DFA96_eof = DFA.UnpackEncodedString(DFA96_eofS);
        private static readonly char[] DFA96_min = DFA.UnpackEncodedStringToUnsignedChars(DFA96_minS);
        private static readonly char[] DFA96_max = DFA.UnpackEncodedStringToUnsignedChars(DFA96_maxS);
        private static readonly short[] DFA96_accept = DFA.UnpackEncodedString(DFA96_acceptS);
        private static readonly short[] DFA96_special = DFA.UnpackEncodedString(DFA96_specialS);
        private static readonly short[][] DFA96_transition;

        static DFA96()
        {
            int numStates = DFA96_transitionS.Length;
            DFA96_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA96_transition[i] = DFA.UnpackEncodedString(DFA96_transitionS[i]);
            }
        }

        public DFA96(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 96;
            this.eot = DFA96_eot;
            this.eof = DFA96_eof;
            this.min = DFA96_min;
            this.max = DFA96_max;
            this.accept = DFA96_accept;
            this.special = DFA96_special;
            this.transition = DFA96_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns 1 for Special_MULTIPLY, Special_DIVIDE or Keyword_MOD and 2 for any other token.
        /// For example, a Special_DIVIDE after an operand keeps mulExpression going, while any
        /// other token stops it.
        /// </summary>
        public override int Predict(IIntStream input) => input.LA(1) == Special_MULTIPLY || input.LA(1) == Special_DIVIDE || input.LA(1) == Keyword_MOD ? 1 : 2;

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Shell for decision 101, the only decision here with five outcomes rather than two.
    /// </summary>
    private class DFA101 : DFA
    {
        private const string DFA101_eotS = "\u0001\uffff";
        private const string DFA101_eofS = "\u0001\uffff";
        private const string DFA101_minS = "\u0001\u0001";
        private const string DFA101_maxS = "\u0001\u0000";
        private const string DFA101_acceptS = "\u0001\uffff";
        private const string DFA101_specialS = "\u0001\uffff";
        private static readonly string[] DFA101_transitionS = { "" };

        private static readonly short[] DFA101_eot = DFA.UnpackEncodedString(DFA101_eotS);
        private static readonly short[] DFA101_eof = DFA.UnpackEncodedString(DFA101_eofS);
        private static readonly char[] DFA101_min = DFA.UnpackEncodedStringToUnsignedChars(DFA101_minS);
        private static readonly char[] DFA101_max = DFA.UnpackEncodedStringToUnsignedChars(DFA101_maxS);
        private static readonly short[] DFA101_accept = DFA.UnpackEncodedString(DFA101_acceptS);
        private static readonly short[] DFA101_special = DFA.UnpackEncodedString(DFA101_specialS);
        private static readonly short[][] DFA101_transition;

        static DFA101()
        {
            int numStates = DFA101_transitionS.Length;
            DFA101_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA101_transition[i] = DFA.UnpackEncodedString(DFA101_transitionS[i]);
            }
        }

        public DFA101(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 101;
            this.eot = DFA101_eot;
            this.eof = DFA101_eof;
            this.min = DFA101_min;
            this.max = DFA101_max;
            this.accept = DFA101_accept;
            this.special = DFA101_special;
            this.transition = DFA101_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Delegates to PredictPostfixOperator. After an operand, Special_L_BRACKET gives 3 and a
        /// following Special_PERIOD gives 4, while a token outside the four operators gives 5.
        /// </summary>
        public override int Predict(IIntStream input) => PredictPostfixOperator(input.LA(1));

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Shell for decision 109. Its Predict asks a parser helper instead of comparing token types
    /// inline.
    /// </summary>
    private class DFA109 : DFA
    {
        private const string DFA109_eotS = "\u0001\uffff";
        private const string DFA109_eofS = "\u0001\uffff";
        private const string DFA109_minS = "\u0001\u0001";
        private const string DFA109_maxS = "\u0001\u0000";
        private const string DFA109_acceptS = "\u0001\uffff";
        private const string DFA109_specialS = "\u0001\uffff";
        private static readonly string[] DFA109_transitionS = { "" };

        private static readonly short[] DFA109_eot = DFA.UnpackEncodedString(DFA109_eotS);
        private static readonly short[] DFA109_eof = DFA.UnpackEncodedString(DFA109_eofS);
        private static readonly char[] DFA109_min = DFA.UnpackEncodedStringToUnsignedChars(DFA109_minS);
        private static readonly char[] DFA109_max = DFA.UnpackEncodedStringToUnsignedChars(DFA109_maxS);
        private static readonly short[] DFA109_accept = DFA.UnpackEncodedString(DFA109_acceptS);
        private static readonly short[] DFA109_special = DFA.UnpackEncodedString(DFA109_specialS);
        private static readonly short[][] DFA109_transition;

        static DFA109()
        {
            int numStates = DFA109_transitionS.Length;
            DFA109_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA109_transition[i] = DFA.UnpackEncodedString(DFA109_transitionS[i]);
            }
        }

        public DFA109(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 109;
            this.eot = DFA109_eot;
            this.eof = DFA109_eof;
            this.min = DFA109_min;
            this.max = DFA109_max;
            this.accept = DFA109_accept;
            this.special = DFA109_special;
            this.transition = DFA109_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns 1 when IsPostfixOperExpressionStart accepts the next token type and 2 otherwise.
        /// Like the others it only peeks, so the statement that follows is parsed from that same
        /// token.
        /// </summary>
        public override int Predict(IIntStream input) => IsPostfixOperExpressionStart(input.LA(1)) ? 1 : 2;

        public override void Error(NoViableAltException nvae)
        {
        }
    }

}
}
