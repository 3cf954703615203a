/*
 * Supplies the lexer's prediction objects for four decisions inside the duration and number rules.
 * Each nested class unpacks its compact tables once in a static constructor, and each instance
 * points the inherited DFA fields at those shared arrays so the Antlr.Runtime machinery can use
 * them. DFA155, DFA157 and DFA159 override Predict and hand the choice to the lexer's
 * PredictByTrial, passing themselves, their decision number and 2. DFA174 keeps the base Predict,
 * which walks its tables and sends its special states to the handler given at construction.
 */
using Antlr.Runtime;

#pragma warning disable 168, 219
#pragma warning disable 162


namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarLexer : Lexer {
    /// <summary>
    /// Decides the optional block shown in Description: either an optional '_' and a NANOSECONDS
    /// part follow, or the block is skipped. Its tables are built like the others, but its own
    /// Predict hands the decision to PredictByTrial instead of walking them itself.
    /// </summary>
    private class DFA155 : DFA {
        private const string DFA155_eotS = "";
        private const string DFA155_eofS = "\r\uFFFF";
        private const string DFA155_minS = "";
        private const string DFA155_maxS = "";
        private const string DFA155_acceptS = "";
        private const string DFA155_specialS = "\r\uFFFF}>";
        /// <summary>
        /// Filled in the static constructor, one encoded string per state; the jagged array below
        /// gets one row from each.
        /// </summary>
        private static readonly string[] DFA155_transitionS;
        private static readonly short[] DFA155_eot;
        private static readonly short[] DFA155_eof;
        private static readonly char[] DFA155_min;
        private static readonly char[] DFA155_max;
        private static readonly short[] DFA155_accept;
        private static readonly short[] DFA155_special;
        private static readonly short[][] DFA155_transition;
        /// <summary>
        /// Runs once per class before first use, so every instance shares the same unpacked arrays.
        /// The transition strings are assigned first because the loop below takes the state count
        /// from their length.
        /// </summary>
        static DFA155() {
            DFA155_transitionS = new string[] { "", "\n\u0002", "", "", "", "", "", "", "", "", "", "", "" };
            DFA155_eot = DFA.UnpackEncodedString(DFA155_eotS);
            DFA155_eof = DFA.UnpackEncodedString(DFA155_eofS);
            DFA155_min = DFA.UnpackEncodedStringToUnsignedChars(DFA155_minS);
            DFA155_max = DFA.UnpackEncodedStringToUnsignedChars(DFA155_maxS);
            DFA155_accept = DFA.UnpackEncodedString(DFA155_acceptS);
            DFA155_special = DFA.UnpackEncodedString(DFA155_specialS);
            // The state count is the number of transition strings, so the transition array always
            // has exactly one row per string.
            int numStates = DFA155_transitionS.Length;
            DFA155_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++) {
                DFA155_transition[i] = DFA.UnpackEncodedString(DFA155_transitionS[i]);
            }
        }
        /// <summary>
        /// Copies references, not arrays, into the inherited fields: all DFA155 instances read the
        /// same static tables, so nothing may write into them.
        /// </summary>
        public DFA155(BaseRecognizer recognizer) {
            this.recognizer = recognizer;
            this.decisionNumber = 155;
            this.eot = DFA155_eot;
            this.eof = DFA155_eof;
            this.min = DFA155_min;
            this.max = DFA155_max;
            this.accept = DFA155_accept;
            this.special = DFA155_special;
            this.transition = DFA155_transition;
        }
        /// <summary>
        /// The grammar text of this decision, kept for diagnostics about it; Predict does not read
        /// it.
        /// </summary>
        public override string Description { get { return "1625:4: ( ( \'_\' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )?"; } }
        /// <summary>
        /// Consumes nothing itself. It passes this DFA, its decisionNumber (155) and 2 to the
        /// lexer; the block in Description offers exactly two ways through, taken or skipped.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Left empty, so this class adds no handling of its own when the decision finds no viable
        /// alternative.
        /// </summary>
        public override void Error(NoViableAltException nvae) {
        }
    }

    /// <summary>
    /// Picks between FIXEDPOINTNUMBER and INTEGERNUMBER, both of which fill the same ref d, for the
    /// grammar position Description names.
    /// </summary>
    private class DFA157 : DFA {
        private const string DFA157_eotS = "";
        private const string DFA157_eofS = "\u0007\uFFFF";
        private const string DFA157_minS = "";
        private const string DFA157_maxS = "";
        private const string DFA157_acceptS = "";
        private const string DFA157_specialS = "\u0007\uFFFF}>";
        private static readonly string[] DFA157_transitionS;
        private static readonly short[] DFA157_eot;
        private static readonly short[] DFA157_eof;
        private static readonly char[] DFA157_min;
        private static readonly char[] DFA157_max;
        private static readonly short[] DFA157_accept;
        private static readonly short[] DFA157_special;
        private static readonly short[][] DFA157_transition;
        static DFA157() {
            DFA157_transitionS = new string[] { "\n\u0001", "", "", "", "", "", "" };
            DFA157_eot = DFA.UnpackEncodedString(DFA157_eotS);
            DFA157_eof = DFA.UnpackEncodedString(DFA157_eofS);
            DFA157_min = DFA.UnpackEncodedStringToUnsignedChars(DFA157_minS);
            DFA157_max = DFA.UnpackEncodedStringToUnsignedChars(DFA157_maxS);
            DFA157_accept = DFA.UnpackEncodedString(DFA157_acceptS);
            DFA157_special = DFA.UnpackEncodedString(DFA157_specialS);
            int numStates = DFA157_transitionS.Length;
            DFA157_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++) {
                DFA157_transition[i] = DFA.UnpackEncodedString(DFA157_transitionS[i]);
            }
        }
        public DFA157(BaseRecognizer recognizer) {
            this.recognizer = recognizer;
            // Predict passes this field on, so the value set here is the one PredictByTrial
            // receives; it must stay 157 to keep this decision apart from DFA159.
            this.decisionNumber = 157;
            this.eot = DFA157_eot;
            this.eof = DFA157_eof;
            this.min = DFA157_min;
            this.max = DFA157_max;
            this.accept = DFA157_accept;
            this.special = DFA157_special;
            this.transition = DFA157_transition;
        }
        public override string Description { get { return "1626:10: ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] )"; } }
        /// <summary>
        /// Same delegation as DFA155. The 2 matches the two alternatives Description lists.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae) {
        }
    }

    /// <summary>
    /// Makes the same choice as DFA157 at another grammar position. Its tables and delegation are
    /// identical; only decisionNumber and Description differ.
    /// </summary>
    private class DFA159 : DFA {
        private const string DFA159_eotS = "";
        private const string DFA159_eofS = "\u0007\uFFFF";
        private const string DFA159_minS = "";
        private const string DFA159_maxS = "";
        private const string DFA159_acceptS = "";
        private const string DFA159_specialS = "\u0007\uFFFF}>";
        private static readonly string[] DFA159_transitionS;
        private static readonly short[] DFA159_eot;
        private static readonly short[] DFA159_eof;
        private static readonly char[] DFA159_min;
        private static readonly char[] DFA159_max;
        private static readonly short[] DFA159_accept;
        private static readonly short[] DFA159_special;
        private static readonly short[][] DFA159_transition;
        static DFA159() {
            DFA159_transitionS = new string[] { "\n\u0001", "", "", "", "", "", "" };
            DFA159_eot = DFA.UnpackEncodedString(DFA159_eotS);
            DFA159_eof = DFA.UnpackEncodedString(DFA159_eofS);
            DFA159_min = DFA.UnpackEncodedStringToUnsignedChars(DFA159_minS);
            DFA159_max = DFA.UnpackEncodedStringToUnsignedChars(DFA159_maxS);
            DFA159_accept = DFA.UnpackEncodedString(DFA159_acceptS);
            DFA159_special = DFA.UnpackEncodedString(DFA159_specialS);
            int numStates = DFA159_transitionS.Length;
            DFA159_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++) {
                DFA159_transition[i] = DFA.UnpackEncodedString(DFA159_transitionS[i]);
            }
        }
        public DFA159(BaseRecognizer recognizer) {
            this.recognizer = recognizer;
            this.decisionNumber = 159;
            this.eot = DFA159_eot;
            this.eof = DFA159_eof;
            this.min = DFA159_min;
            this.max = DFA159_max;
            this.accept = DFA159_accept;
            this.special = DFA159_special;
            this.transition = DFA159_transition;
        }
        /// <summary>
        /// Differs from DFA157's text only in the grammar position, which is how the two identical
        /// decisions can be told apart in diagnostics.
        /// </summary>
        public override string Description { get { return "1630:4: ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] )"; } }
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae) {
        }
    }

    /// <summary>
    /// Chooses among the three Literal_NUMBER alternatives in Description. Unlike the other classes
    /// here it keeps the base Predict, which walks these tables and, on reaching a state the
    /// special table marks, calls the handler passed to the constructor; that is where the =&gt;
    /// guards of the first two alternatives get tested.
    /// </summary>
    private class DFA174 : DFA {
        // The states SpecialStateTransition174 names: 0 takes the first digit ('0'..'9') to 1;
        // 1, 3, 4 and 7 are its special states 0..3 (after a digit, a run of digits, a '_', a longer
        // run); 5 accepts the exponent form (alternative 1, synpred5), 6 the fixed point (2, synpred6),
        // 2 the plain integer (3).
        private const string DFA174_eotS = "\u0008\uFFFF";
        private const string DFA174_eofS = "\u0008\uFFFF";
        private const string DFA174_minS = "\u0001\u0030\u0007\u0000";
        private const string DFA174_maxS = "\u0001\u0039\u0007\u0000";
        private const string DFA174_acceptS = "\u0002\uFFFF\u0001\u0003\u0002\uFFFF\u0001\u0001\u0001\u0002\u0001\uFFFF";
        private const string DFA174_specialS = "\u0001\uFFFF\u0001\u0000\u0001\uFFFF\u0001\u0001\u0001\u0002\u0002\uFFFF\u0001\u0003";
        private static readonly string[] DFA174_transitionS;
        private static readonly short[] DFA174_eot;
        private static readonly short[] DFA174_eof;
        private static readonly char[] DFA174_min;
        private static readonly char[] DFA174_max;
        private static readonly short[] DFA174_accept;
        private static readonly short[] DFA174_special;
        private static readonly short[][] DFA174_transition;
        static DFA174() {
            DFA174_transitionS = new string[] { "\n\u0001", "", "", "", "", "", "", "" };
            DFA174_eot = DFA.UnpackEncodedString(DFA174_eotS);
            DFA174_eof = DFA.UnpackEncodedString(DFA174_eofS);
            DFA174_min = DFA.UnpackEncodedStringToUnsignedChars(DFA174_minS);
            DFA174_max = DFA.UnpackEncodedStringToUnsignedChars(DFA174_maxS);
            DFA174_accept = DFA.UnpackEncodedString(DFA174_acceptS);
            DFA174_special = DFA.UnpackEncodedString(DFA174_specialS);
            int numStates = DFA174_transitionS.Length;
            DFA174_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++) {
                DFA174_transition[i] = DFA.UnpackEncodedString(DFA174_transitionS[i]);
            }
        }
        /// <summary>
        /// Hands the special-state handler to the base constructor. The base Predict calls it for
        /// marked states, so the lexer must supply its own handler here.
        /// </summary>
        public DFA174(BaseRecognizer recognizer, SpecialStateTransitionHandler specialStateTransition) :
                base(specialStateTransition) {
            this.recognizer = recognizer;
            this.decisionNumber = 174;
            this.eot = DFA174_eot;
            this.eof = DFA174_eof;
            this.min = DFA174_min;
            this.max = DFA174_max;
            this.accept = DFA174_accept;
            this.special = DFA174_special;
            this.transition = DFA174_transition;
        }
        /// <summary>
        /// Text of the whole Literal_NUMBER rule. The exponent form is guarded by a lookahead for
        /// 'e' after the digits, the fixed point by a lookahead for '.' and a digit, and the plain
        /// integer takes the rest. Traced through the guards: 12e3 predicts 1, 1.5 predicts 2, and
        /// 1_000 predicts 3, since '_' is allowed inside the digit run.
        /// </summary>
        public override string Description { get { return "1713:1: Literal_NUMBER : ( ( DIGIT ( DIGIT | '_' )* 'e' )=> INTEGERNUMBER[ref v] ( 'e' ) ( '+' | '-' )? ( INTEGERNUMBER[ref v2] |) | ( DIGIT ( DIGIT | '_' )* '.' DIGIT )=> FIXEDPOINTNUMBER[ref v] ( ( 'e' ) ( '+' | '-' )? ( INTEGERNUMBER[ref v2] |) )? | INTEGERNUMBER[ref v] );"; } }
        /// <summary>
        /// Empty as in the other classes, so nothing here reacts when the tables reach no
        /// alternative.
        /// </summary>
        public override void Error(NoViableAltException nvae) {
        }
    }
}
}
