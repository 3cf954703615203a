// Generated-code pieces of the lexer and parser that never came, in the plain shape the
// ANTLR 3 C# target emits. The grammar never shipped: the decision tables hold only the start state
// (DFA79/DFA184: the halves that never came); their Predict tries the alternatives instead
// (PredictByTrial). tokenNames is the token-type table, listed from the token constants the
// parser declares (index = token type).
#pragma warning disable 168, 219, 162
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    /// <summary>
    /// Token-type names, indexed by type number. The first four slots hold the runtime's reserved
    /// names for invalid, end-of-rule, down and up, so ACCFIELD sits at index 4 and ACCINDEX at 5.
    /// After those the names run in alphabetical order. Inserting or removing one shifts every
    /// later index and puts the table out of step with the parser's token constants, so any lookup
    /// by token type would then return the wrong name.
    /// </summary>
    internal static readonly string[] tokenNames = new string[] {
        "<invalid>", "<EOR>", "<DOWN>", "<UP>",
        "ACCFIELD",
        "ACCINDEX",
        "ALPHA",
        "ARRAYFIELDINITVAL",
        "ARRAYINITVAL",
        "ASSIGNSTAT",
        "BINDIGIT",
        "BINNUMBER",
        "CASENODE",
        "CASESTAT",
        "COMMENT",
        "COMMENT_SINGLELINE",
        "COMMON_CHARACTER_REP",
        "COMPUNIT",
        "CONFLED",
        "CONSTANT",
        "DATE",
        "DAYS",
        "DERIVEDSPEC",
        "DIGIT",
        "ENUMSPEC",
        "EXECBLOCK",
        "EXITSTAT",
        "EXPADD",
        "EXPAND",
        "EXPCOMP",
        "EXPEQU",
        "EXPMUL",
        "EXPOR",
        "EXPPOSTFIX",
        "EXPPOW",
        "EXPPREFIX",
        "EXPPRIMARY",
        "EXPRSTAT",
        "EXPXOR",
        "FINISH",
        "FIXEDPOINTNUMBER",
        "FORENDVAL",
        "FORINITVAL",
        "FORSTAT",
        "FORSTEPVAL",
        "FUNCINVOCATION",
        "FUNCINVOCATIONSTAT",
        "FUNCTION",
        "FUNCTIONBLOCK",
        "HEXDIGIT",
        "HEXNUMBER",
        "HOURS",
        "IDENTIFIER",
        "IFELSESTAT",
        "IFSTAT",
        "INIT",
        "INTEGERNUMBER",
        "INTERFACE",
        "Keyword_ADR",
        "Keyword_AND",
        "Keyword_ANY",
        "Keyword_ANY_BIT",
        "Keyword_ANY_DATE",
        "Keyword_ANY_DERIVED",
        "Keyword_ANY_ELEMENTARY",
        "Keyword_ANY_INT",
        "Keyword_ANY_MAGNITUDE",
        "Keyword_ANY_NUM",
        "Keyword_ANY_REAL",
        "Keyword_ANY_STRING",
        "Keyword_ARRAY",
        "Keyword_AT",
        "Keyword_BOOL",
        "Keyword_BY",
        "Keyword_BYTE",
        "Keyword_CASE",
        "Keyword_CONFIGURATION",
        "Keyword_CONSTANT",
        "Keyword_DATE",
        "Keyword_DATE_AND_TIME",
        "Keyword_DINT",
        "Keyword_DO",
        "Keyword_DWORD",
        "Keyword_ELSE",
        "Keyword_ELSIF",
        "Keyword_END_CASE",
        "Keyword_END_CONFIGURATION",
        "Keyword_END_FINISH",
        "Keyword_END_FOR",
        "Keyword_END_FUNCTION",
        "Keyword_END_FUNCTION_BLOCK",
        "Keyword_END_GET_PROP",
        "Keyword_END_IF",
        "Keyword_END_INIT",
        "Keyword_END_INTERFACE",
        "Keyword_END_METHOD",
        "Keyword_END_NAMESPACE",
        "Keyword_END_PROGRAM",
        "Keyword_END_PROPERTY",
        "Keyword_END_REPEAT",
        "Keyword_END_RESOURCE",
        "Keyword_END_SET_PROP",
        "Keyword_END_STRUCT",
        "Keyword_END_TYPE",
        "Keyword_END_VAR",
        "Keyword_END_WHILE",
        "Keyword_EXIT",
        "Keyword_EXTENDS",
        "Keyword_FALSE",
        "Keyword_FINISH",
        "Keyword_FOR",
        "Keyword_FUNCTION",
        "Keyword_FUNCTION_BLOCK",
        "Keyword_F_EDGE",
        "Keyword_GET_PROP",
        "Keyword_IF",
        "Keyword_IMPLEMENTS",
        "Keyword_INIT",
        "Keyword_INT",
        "Keyword_INTERFACE",
        "Keyword_INTERVAL",
        "Keyword_LDATE",
        "Keyword_LDATE_AND_TIME",
        "Keyword_LINT",
        "Keyword_LREAL",
        "Keyword_LTIME",
        "Keyword_LTIME_OF_DAY",
        "Keyword_LWORD",
        "Keyword_METHOD",
        "Keyword_MOD",
        "Keyword_NAMESPACE",
        "Keyword_NON_RETAIN",
        "Keyword_NOT",
        "Keyword_OF",
        "Keyword_ON",
        "Keyword_OR",
        "Keyword_POINTER",
        "Keyword_PRIORITY",
        "Keyword_PROGRAM",
        "Keyword_PROPERTY",
        "Keyword_READ_ONLY",
        "Keyword_READ_WRITE",
        "Keyword_REAL",
        "Keyword_REFERENCE",
        "Keyword_REPEAT",
        "Keyword_RESOURCE",
        "Keyword_RETAIN",
        "Keyword_RETURN",
        "Keyword_R_EDGE",
        "Keyword_SET_PROP",
        "Keyword_SINGLE",
        "Keyword_SINT",
        "Keyword_STRING",
        "Keyword_STRUCT",
        "Keyword_SUPER",
        "Keyword_TASK",
        "Keyword_THEN",
        "Keyword_THIS",
        "Keyword_TIME",
        "Keyword_TIME_OF_DAY",
        "Keyword_TO",
        "Keyword_TRUE",
        "Keyword_TYPE",
        "Keyword_TYPEOF",
        "Keyword_UDINT",
        "Keyword_UINT",
        "Keyword_ULINT",
        "Keyword_UNTIL",
        "Keyword_USING",
        "Keyword_USINT",
        "Keyword_VAR",
        "Keyword_VAR_ACCESS",
        "Keyword_VAR_CONFIG",
        "Keyword_VAR_EXTERNAL",
        "Keyword_VAR_GLOBAL",
        "Keyword_VAR_INPUT",
        "Keyword_VAR_IN_OUT",
        "Keyword_VAR_OUTPUT",
        "Keyword_VAR_PARAM",
        "Keyword_VAR_TEMP",
        "Keyword_VIRTUAL",
        "Keyword_WHILE",
        "Keyword_WITH",
        "Keyword_WORD",
        "Keyword_WSTRING",
        "Keyword_XOR",
        "Literal_BININTEGER",
        "Literal_CHARACTER_STRING",
        "Literal_DATE",
        "Literal_DATE_AND_TIME",
        "Literal_DURATION",
        "Literal_HEXINTEGER",
        "Literal_INTEGER",
        "Literal_LDATE",
        "Literal_LDATE_AND_TIME",
        "Literal_LDURATION",
        "Literal_LTIME_OF_DAY",
        "Literal_NUMBER",
        "Literal_OCTINTEGER",
        "Literal_REAL",
        "Literal_TIME_OF_DAY",
        "METHOD",
        "MICROSECONDS",
        "MILLISECONDS",
        "MINUTES",
        "NANOSECONDS",
        "NLED",
        "OBJECTACC",
        "OCTDIGIT",
        "OCTNUMBER",
        "PARAMASSIGN",
        "PRAGMA",
        "PROGRAM",
        "REPEATSTAT",
        "RETURNSTAT",
        "SECONDS",
        "SIMPLEINITVAL",
        "STRFIELD",
        "STRINGSPEC",
        "STRUCTSPEC",
        "STRUCTUREFIELDINITVAL",
        "STRUCTUREINITVAL",
        "SUBRANGEVAL",
        "SUBSPEC",
        "Special_AND",
        "Special_ASSIGN",
        "Special_COLON",
        "Special_COMMA",
        "Special_DEREF",
        "Special_DIVIDE",
        "Special_DOUBLE_PERIOD",
        "Special_EQUAL",
        "Special_GREATER",
        "Special_GREATER_OR_EQUAL",
        "Special_HASH",
        "Special_LESS",
        "Special_LESS_OR_EQUAL",
        "Special_L_BRACKET",
        "Special_L_PAREN",
        "Special_MINUS",
        "Special_MULTIPLY",
        "Special_NOT_EQUAL",
        "Special_NOT_USED",
        "Special_OUTPUT_ASSIGN",
        "Special_PERIOD",
        "Special_PLUS",
        "Special_POWER",
        "Special_RESET_ASSIGN",
        "Special_R_BRACKET",
        "Special_R_PAREN",
        "Special_SEMICOLON",
        "Special_SET_ASSIGN",
        "TEST_LIT",
        "TIME",
        "VARDECL",
        "VARDECLGROUP",
        "WHILESTAT",
        "WHITESPACE",
    };

    /// <summary>
    /// Has no entries, so its Length is 0. Indexing it with any decision number throws
    /// IndexOutOfRangeException, so any code that reads it must check the length first.
    /// </summary>
    private static readonly bool[] decisionCanBacktrack = new bool[0];

    /// <summary>
    /// Result scope for the assignmentStatementOper rule. Besides the tree and the start and stop
    /// tokens inherited from AstParserRuleReturnScope, it carries kind. kind holds the enum's zero
    /// value until something assigns it, so a caller that reads it after a failed match gets that
    /// default.
    /// </summary>
    public class assignmentStatementOper_return : AstParserRuleReturnScope<object, IToken> { public AssignmentStatementNode.Kind kind; }
}

public partial class STgrammarLexer : Lexer
{
    private partial class DFA79 : DFA
    {
        /// <summary>
        /// Packed sources for decision 79's per-state tables. In the runtime's layout, eot and eof
        /// hold the transitions taken at end of token and at end of input, min and max bound the
        /// characters each state handles, accept gives the alternative a state predicts, and
        /// special marks states that need hand-written transition code.
        /// </summary>
        private const string DFA79_eotS = "\u0001\uffff";
        private const string DFA79_eofS = "\u0001\uffff";
        private const string DFA79_minS = "\u0001\u0001";
        private const string DFA79_maxS = "\u0001\u0000";
        private const string DFA79_acceptS = "\u0001\uffff";
        private const string DFA79_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed transition string per state. Once unpacked, a row maps an input character,
        /// offset by that state's min, to a target state.
        /// </summary>
        private static readonly string[] DFA79_transitionS;

        /// <summary>
        /// These are static readonly and have no initializer, so C# lets them be assigned only in a
        /// static constructor of DFA79; until then they read as null.
        /// </summary>
        private static readonly short[] DFA79_eot;
        private static readonly short[] DFA79_eof;
        private static readonly char[] DFA79_min;
        private static readonly char[] DFA79_max;
        private static readonly short[] DFA79_accept;
        private static readonly short[] DFA79_special;
        /// <summary>
        /// Jagged array holding one short[] per state, indexed first by state number and then by
        /// the character minus that state's min.
        /// </summary>
        private static readonly short[][] DFA79_transition;
    }

    private partial class DFA100 : DFA
    {
        /// <summary>
        /// Assigns every DFA100 table in one place. DFA100_transitionS is set first because
        /// numStates is read from its Length below. With zero entries the loop never runs, and
        /// DFA100_transition ends up as a zero-length outer array. The packed constants it unpacks
        /// are compile-time consts, so they already hold their values when this runs.
        /// </summary>
        static DFA100()
        {
            DFA100_transitionS = new string[] { };

            DFA100_eot = DFA.UnpackEncodedString(DFA100_eotS);
            DFA100_eof = DFA.UnpackEncodedString(DFA100_eofS);
            // min and max go through the unsigned-char unpacker because they hold character
            // bounds, not state numbers.
            DFA100_min = DFA.UnpackEncodedStringToUnsignedChars(DFA100_minS);
            DFA100_max = DFA.UnpackEncodedStringToUnsignedChars(DFA100_maxS);
            DFA100_accept = DFA.UnpackEncodedString(DFA100_acceptS);
            DFA100_special = DFA.UnpackEncodedString(DFA100_specialS);
            // This is 0 here, because the array built above has no elements.
            int numStates = DFA100_transitionS.Length;
            DFA100_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA100_transition[i] = DFA.UnpackEncodedString(DFA100_transitionS[i]);
            }
        }

        /// <summary>
        /// Points the base DFA fields at the shared static arrays by reference, so every DFA100
        /// instance sees the same tables. The parameter is typed BaseRecognizer, but Predict casts
        /// it to STgrammarLexer, so a wrong recognizer type is only caught at the first prediction.
        /// </summary>
        public DFA100(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Predict passes this number on to PredictByTrial, so it must match the decision this
            // class serves.
            this.decisionNumber = 100;
            this.eot = DFA100_eot;
            this.eof = DFA100_eof;
            this.min = DFA100_min;
            this.max = DFA100_max;
            this.accept = DFA100_accept;
            this.special = DFA100_special;
            this.transition = DFA100_transition;
        }

        /// <summary>
        /// Text that a NoViableAltException carries for this decision; this one supplies none.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Never reads the tables wired up in the constructor. It casts recognizer to
        /// STgrammarLexer, which throws InvalidCastException for any other recognizer, and returns
        /// whatever PredictByTrial gives for this DFA, decision 100, the literal 2 and the current
        /// input.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Does nothing, so reporting a NoViableAltException through this DFA has no side effect;
        /// whoever raised it still decides whether to throw.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    private partial class DFA184 : DFA
    {
        /// <summary>
        /// Packed sources for decision 184, with the same six roles as decision 79's: end-of-token,
        /// end-of-input, character bounds, accepting alternative and special-state routing.
        /// </summary>
        private const string DFA184_eotS = "\u0001\uffff";
        private const string DFA184_eofS = "\u0001\uffff";
        private const string DFA184_minS = "\u0001\u0001";
        private const string DFA184_maxS = "\u0001\u0000";
        private const string DFA184_acceptS = "\u0001\uffff";
        private const string DFA184_specialS = "\u0001\uffff";

        // The token rule: each of the 149 rules tried from the token's start (PredictByTrial).
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 149, input);
    }

    /// <summary>
    /// Handles decision 184's special states, and in every case either fails softly or throws; it
    /// never returns a target state. While backtracking is above zero, it sets state.failed and
    /// returns -1, so a speculative attempt unwinds without an exception. Otherwise it builds a
    /// NoViableAltException that names decision 184 and the state it was given, passes it to
    /// dfa.Error, then throws it.
    /// </summary>
    private int SpecialStateTransition184(DFA dfa, int s, IIntStream _input)
    {
        IIntStream input = _input;
        // Keeps the incoming state so that the exception reports the state in which the decision
        // stopped.
        int _s = s;
        // During speculation, a dead end is reported through state.failed instead of an exception,
        // which lets the caller rewind and try another alternative.
        if (state.backtracking > 0) {state.failed = true; return -1;}
        NoViableAltException nvae184 =
            new NoViableAltException(dfa.Description, 184, _s, input);
        // The throw on the next line happens whatever Error does, unless Error throws first.
        dfa.Error(nvae184);
        throw nvae184;
    }
}
}
