// The decision DFAs the generated code constructs but whose classes never came, in the plain
// shape the ANTLR 3 C# target emits. The grammar and its tables never shipped: each Predict tries the
// decision's alternatives (PredictByTrial, STgrammarLexer.Predict.cs).
#pragma warning disable 168, 219, 162
using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarLexer : Lexer
{
    /// <summary>
    /// Lexer decision 10. All table data is static and shared by every instance. The constructor
    /// only points the base DFA fields at that data, and the overridden Predict hands the choice to
    /// the lexer's PredictByTrial instead of walking those tables. The class is private and nested,
    /// so only STgrammarLexer code can create it.
    /// </summary>
    private class DFA10 : DFA
    {
        /// <summary>
        /// Packed sources for the six per-state arrays below. In the runtime's layout, eot and eof
        /// hold end-of-token and end-of-input transitions, min and max hold each state's character
        /// bounds, accept holds the predicted alternative, and special holds the index of a state
        /// that needs hand-written code.
        /// </summary>
        private const string DFA10_eotS = "\u0001\uffff";
        private const string DFA10_eofS = "\u0001\uffff";
        private const string DFA10_minS = "\u0001\u0001";
        private const string DFA10_maxS = "\u0001\u0000";
        private const string DFA10_acceptS = "\u0001\uffff";
        private const string DFA10_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed string per state. There is a single element here, so numStates below is 1 and
        /// DFA10_transition gets exactly one row.
        /// </summary>
        private static readonly string[] DFA10_transitionS = { "" };

        /// <summary>
        /// Static field initializers run in textual order and all finish before the static
        /// constructor body, so these arrays and DFA10_transitionS are ready when the loop below
        /// reads them.
        /// </summary>
        private static readonly short[] DFA10_eot = DFA.UnpackEncodedString(DFA10_eotS);
        private static readonly short[] DFA10_eof = DFA.UnpackEncodedString(DFA10_eofS);
        /// <summary>
        /// min and max are unpacked to char arrays rather than shorts because they hold character
        /// bounds, not state numbers.
        /// </summary>
        private static readonly char[] DFA10_min = DFA.UnpackEncodedStringToUnsignedChars(DFA10_minS);
        private static readonly char[] DFA10_max = DFA.UnpackEncodedStringToUnsignedChars(DFA10_maxS);
        private static readonly short[] DFA10_accept = DFA.UnpackEncodedString(DFA10_acceptS);
        private static readonly short[] DFA10_special = DFA.UnpackEncodedString(DFA10_specialS);
        /// <summary>
        /// Has no initializer; because it is static readonly, only the static constructor below can
        /// fill it, and it does so row by row.
        /// </summary>
        private static readonly short[][] DFA10_transition;

        static DFA10()
        {
            // The row count comes from the packed string array, which gives 1 for this decision.
            int numStates = DFA10_transitionS.Length;
            DFA10_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Each row is unpacked on its own. A row's entries are indexed by the input
                // character minus that state's min.
                DFA10_transition[i] = DFA.UnpackEncodedString(DFA10_transitionS[i]);
            }
        }

        /// <summary>
        /// The arrays are assigned by reference, not copied, so every DFA10 shares them, and
        /// writing into one instance's table would change it for all of them.
        /// </summary>
        public DFA10(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Must equal 10: Predict forwards this number to PredictByTrial, so it has to match
            // the decision this class serves.
            this.decisionNumber = 10;
            this.eot = DFA10_eot;
            this.eof = DFA10_eof;
            this.min = DFA10_min;
            this.max = DFA10_max;
            this.accept = DFA10_accept;
            this.special = DFA10_special;
            this.transition = DFA10_transition;
        }

        /// <summary>
        /// Description text for error reports about decision 10; this one supplies none.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Never reads the tables set up above. It casts recognizer to STgrammarLexer, which throws
        /// InvalidCastException for any other recognizer, and returns whatever PredictByTrial gives
        /// for this DFA, decision 10, the literal 2 and the current input.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Empty, so reporting a no-viable-alternative through this DFA has no effect, and throwing
        /// is left to whoever raised the exception.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Lexer decision 11, built the same way as decision 10: static tables shared by all instances,
    /// plus a Predict override that defers to PredictByTrial.
    /// </summary>
    private class DFA11 : DFA
    {
        private const string DFA11_eotS = "\u0001\uffff";
        private const string DFA11_eofS = "\u0001\uffff";
        private const string DFA11_minS = "\u0001\u0001";
        private const string DFA11_maxS = "\u0001\u0000";
        private const string DFA11_acceptS = "\u0001\uffff";
        private const string DFA11_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row, so the static constructor allocates exactly one transition row for
        /// decision 11.
        /// </summary>
        private static readonly string[] DFA11_transitionS = { "" };

        private static readonly short[] DFA11_eot = DFA.UnpackEncodedString(DFA11_eotS);
        private static readonly short[] DFA11_eof = DFA.UnpackEncodedString(DFA11_eofS);
        private static readonly char[] DFA11_min = DFA.UnpackEncodedStringToUnsignedChars(DFA11_minS);
        private static readonly char[] DFA11_max = DFA.UnpackEncodedStringToUnsignedChars(DFA11_maxS);
        private static readonly short[] DFA11_accept = DFA.UnpackEncodedString(DFA11_acceptS);
        private static readonly short[] DFA11_special = DFA.UnpackEncodedString(DFA11_specialS);
        private static readonly short[][] DFA11_transition;

        /// <summary>
        /// Runs after the field initializers above, which is why DFA11_transitionS already holds
        /// its one string when its Length is read.
        /// </summary>
        static DFA11()
        {
            int numStates = DFA11_transitionS.Length;
            DFA11_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA11_transition[i] = DFA.UnpackEncodedString(DFA11_transitionS[i]);
            }
        }

        public DFA11(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 11. Apart from recognizer, this is the only value that varies per class,
            // because every table field points at shared statics.
            this.decisionNumber = 11;
            this.eot = DFA11_eot;
            this.eof = DFA11_eof;
            this.min = DFA11_min;
            this.max = DFA11_max;
            this.accept = DFA11_accept;
            this.special = DFA11_special;
            this.transition = DFA11_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Delegates to the lexer with 2 as the third argument. The tables assigned in the
        /// constructor are not consulted by this override, and any exception from PredictByTrial
        /// reaches the caller unchanged.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 12. Construction only wires references, so creating several instances costs no
    /// table memory beyond the shared statics.
    /// </summary>
    private class DFA12 : DFA
    {
        private const string DFA12_eotS = "\u0001\uffff";
        private const string DFA12_eofS = "\u0001\uffff";
        private const string DFA12_minS = "\u0001\u0001";
        private const string DFA12_maxS = "\u0001\u0000";
        private const string DFA12_acceptS = "\u0001\uffff";
        private const string DFA12_specialS = "\u0001\uffff";
        /// <summary>
        /// Length 1, which gives numStates 1 in the static constructor and a single row in
        /// DFA12_transition.
        /// </summary>
        private static readonly string[] DFA12_transitionS = { "" };

        private static readonly short[] DFA12_eot = DFA.UnpackEncodedString(DFA12_eotS);
        private static readonly short[] DFA12_eof = DFA.UnpackEncodedString(DFA12_eofS);
        private static readonly char[] DFA12_min = DFA.UnpackEncodedStringToUnsignedChars(DFA12_minS);
        private static readonly char[] DFA12_max = DFA.UnpackEncodedStringToUnsignedChars(DFA12_maxS);
        private static readonly short[] DFA12_accept = DFA.UnpackEncodedString(DFA12_acceptS);
        private static readonly short[] DFA12_special = DFA.UnpackEncodedString(DFA12_specialS);
        /// <summary>
        /// Assigned only inside the static constructor, as C# requires for a static readonly field
        /// without an initializer.
        /// </summary>
        private static readonly short[][] DFA12_transition;

        static DFA12()
        {
            int numStates = DFA12_transitionS.Length;
            DFA12_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA12_transition[i] = DFA.UnpackEncodedString(DFA12_transitionS[i]);
            }
        }

        public DFA12(BaseRecognizer recognizer)
        {
            // Predict later casts the recognizer set here to STgrammarLexer, so passing any other
            // BaseRecognizer fails at the first prediction, not at construction.
            this.recognizer = recognizer;
            this.decisionNumber = 12;
            this.eot = DFA12_eot;
            this.eof = DFA12_eof;
            this.min = DFA12_min;
            this.max = DFA12_max;
            this.accept = DFA12_accept;
            this.special = DFA12_special;
            this.transition = DFA12_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// A no-op: a NoViableAltException passed here is neither logged nor rethrown.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 13, the same shape as its neighbours. Only the decision number differs, and
    /// Predict's third argument is again 2.
    /// </summary>
    private class DFA13 : DFA
    {
        private const string DFA13_eotS = "\u0001\uffff";
        private const string DFA13_eofS = "\u0001\uffff";
        /// <summary>
        /// Packed per-state character bounds, expanded by UnpackEncodedStringToUnsignedChars in the
        /// field initializer below.
        /// </summary>
        private const string DFA13_minS = "\u0001\u0001";
        private const string DFA13_maxS = "\u0001\u0000";
        private const string DFA13_acceptS = "\u0001\uffff";
        private const string DFA13_specialS = "\u0001\uffff";
        private static readonly string[] DFA13_transitionS = { "" };

        private static readonly short[] DFA13_eot = DFA.UnpackEncodedString(DFA13_eotS);
        private static readonly short[] DFA13_eof = DFA.UnpackEncodedString(DFA13_eofS);
        private static readonly char[] DFA13_min = DFA.UnpackEncodedStringToUnsignedChars(DFA13_minS);
        private static readonly char[] DFA13_max = DFA.UnpackEncodedStringToUnsignedChars(DFA13_maxS);
        private static readonly short[] DFA13_accept = DFA.UnpackEncodedString(DFA13_acceptS);
        private static readonly short[] DFA13_special = DFA.UnpackEncodedString(DFA13_specialS);
        private static readonly short[][] DFA13_transition;

        /// <summary>
        /// Type initializer for decision 13. The runtime runs it at most once, before first use of
        /// DFA13, and it fills DFA13_transition from DFA13_transitionS.
        /// </summary>
        static DFA13()
        {
            int numStates = DFA13_transitionS.Length;
            DFA13_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA13_transition[i] = DFA.UnpackEncodedString(DFA13_transitionS[i]);
            }
        }

        public DFA13(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision number 13, forwarded by Predict; keep it matching the class name and the
            // decision this class serves.
            this.decisionNumber = 13;
            this.eot = DFA13_eot;
            this.eof = DFA13_eof;
            this.min = DFA13_min;
            this.max = DFA13_max;
            this.accept = DFA13_accept;
            this.special = DFA13_special;
            this.transition = DFA13_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// The result is the alternative PredictByTrial picks for decision 13; no table walk
        /// happens here.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 14 of the lexer. It is predicted by trial through the owning lexer rather than by
    /// the packed state machine.
    /// </summary>
    private class DFA14 : DFA
    {
        private const string DFA14_eotS = "\u0001\uffff";
        private const string DFA14_eofS = "\u0001\uffff";
        private const string DFA14_minS = "\u0001\u0001";
        private const string DFA14_maxS = "\u0001\u0000";
        private const string DFA14_acceptS = "\u0001\uffff";
        private const string DFA14_specialS = "\u0001\uffff";
        /// <summary>
        /// One element. A longer array would mean more states, and the loop below would unpack each
        /// into its own row.
        /// </summary>
        private static readonly string[] DFA14_transitionS = { "" };

        private static readonly short[] DFA14_eot = DFA.UnpackEncodedString(DFA14_eotS);
        private static readonly short[] DFA14_eof = DFA.UnpackEncodedString(DFA14_eofS);
        private static readonly char[] DFA14_min = DFA.UnpackEncodedStringToUnsignedChars(DFA14_minS);
        private static readonly char[] DFA14_max = DFA.UnpackEncodedStringToUnsignedChars(DFA14_maxS);
        private static readonly short[] DFA14_accept = DFA.UnpackEncodedString(DFA14_acceptS);
        private static readonly short[] DFA14_special = DFA.UnpackEncodedString(DFA14_specialS);
        private static readonly short[][] DFA14_transition;

        static DFA14()
        {
            // Equals DFA14_transitionS.Length, which is 1 here.
            int numStates = DFA14_transitionS.Length;
            DFA14_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA14_transition[i] = DFA.UnpackEncodedString(DFA14_transitionS[i]);
            }
        }

        public DFA14(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Identifies decision 14 to PredictByTrial; copying the wrong number here would pass
            // another decision to it.
            this.decisionNumber = 14;
            this.eot = DFA14_eot;
            this.eof = DFA14_eof;
            this.min = DFA14_min;
            this.max = DFA14_max;
            this.accept = DFA14_accept;
            this.special = DFA14_special;
            this.transition = DFA14_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Does nothing, so no-viable-alternative reports for decision 14 leave no trace here.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 15: static tables shared across instances, constructor wiring, and a trial-based
    /// Predict.
    /// </summary>
    private class DFA15 : DFA
    {
        private const string DFA15_eotS = "\u0001\uffff";
        private const string DFA15_eofS = "\u0001\uffff";
        private const string DFA15_minS = "\u0001\u0001";
        private const string DFA15_maxS = "\u0001\u0000";
        private const string DFA15_acceptS = "\u0001\uffff";
        private const string DFA15_specialS = "\u0001\uffff";
        private static readonly string[] DFA15_transitionS = { "" };

        /// <summary>
        /// Field initializers unpack in declaration order and need only the const strings above,
        /// which are compile-time constants and so always have their values.
        /// </summary>
        private static readonly short[] DFA15_eot = DFA.UnpackEncodedString(DFA15_eotS);
        private static readonly short[] DFA15_eof = DFA.UnpackEncodedString(DFA15_eofS);
        private static readonly char[] DFA15_min = DFA.UnpackEncodedStringToUnsignedChars(DFA15_minS);
        private static readonly char[] DFA15_max = DFA.UnpackEncodedStringToUnsignedChars(DFA15_maxS);
        private static readonly short[] DFA15_accept = DFA.UnpackEncodedString(DFA15_acceptS);
        private static readonly short[] DFA15_special = DFA.UnpackEncodedString(DFA15_specialS);
        private static readonly short[][] DFA15_transition;

        static DFA15()
        {
            int numStates = DFA15_transitionS.Length;
            DFA15_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks row i of decision 15's transitions; with one packed string, the loop
                // body runs exactly once.
                DFA15_transition[i] = DFA.UnpackEncodedString(DFA15_transitionS[i]);
            }
        }

        public DFA15(BaseRecognizer recognizer)
        {
            // Stores the lexer, which Predict depends on being an STgrammarLexer.
            this.recognizer = recognizer;
            this.decisionNumber = 15;
            this.eot = DFA15_eot;
            this.eof = DFA15_eof;
            this.min = DFA15_min;
            this.max = DFA15_max;
            this.accept = DFA15_accept;
            this.special = DFA15_special;
            this.transition = DFA15_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Forwards decision 15 to PredictByTrial with 2 as the third argument.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 16, with the same structure as decisions 10 to 15.
    /// </summary>
    private class DFA16 : DFA
    {
        private const string DFA16_eotS = "\u0001\uffff";
        private const string DFA16_eofS = "\u0001\uffff";
        private const string DFA16_minS = "\u0001\u0001";
        private const string DFA16_maxS = "\u0001\u0000";
        private const string DFA16_acceptS = "\u0001\uffff";
        private const string DFA16_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row for decision 16's transitions.
        /// </summary>
        private static readonly string[] DFA16_transitionS = { "" };

        private static readonly short[] DFA16_eot = DFA.UnpackEncodedString(DFA16_eotS);
        private static readonly short[] DFA16_eof = DFA.UnpackEncodedString(DFA16_eofS);
        private static readonly char[] DFA16_min = DFA.UnpackEncodedStringToUnsignedChars(DFA16_minS);
        private static readonly char[] DFA16_max = DFA.UnpackEncodedStringToUnsignedChars(DFA16_maxS);
        private static readonly short[] DFA16_accept = DFA.UnpackEncodedString(DFA16_acceptS);
        private static readonly short[] DFA16_special = DFA.UnpackEncodedString(DFA16_specialS);
        private static readonly short[][] DFA16_transition;

        static DFA16()
        {
            // numStates is 1, so there is one state row to unpack.
            int numStates = DFA16_transitionS.Length;
            DFA16_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA16_transition[i] = DFA.UnpackEncodedString(DFA16_transitionS[i]);
            }
        }

        public DFA16(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 16;
            this.eot = DFA16_eot;
            this.eof = DFA16_eof;
            this.min = DFA16_min;
            this.max = DFA16_max;
            this.accept = DFA16_accept;
            this.special = DFA16_special;
            // transition is the last base field set. After this the instance carries all six
            // unpacked arrays and the transition rows, all shared with every other DFA16.
            this.transition = DFA16_transition;
        }

        /// <summary>
        /// Description text for error reports about decision 16; this one supplies none.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// An empty override: nothing is reported for decision 16.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 23, the first in this set whose Predict passes 3 to PredictByTrial rather than 2.
    /// </summary>
    private class DFA23 : DFA
    {
        private const string DFA23_eotS = "\u0001\uffff";
        private const string DFA23_eofS = "\u0001\uffff";
        private const string DFA23_minS = "\u0001\u0001";
        private const string DFA23_maxS = "\u0001\u0000";
        private const string DFA23_acceptS = "\u0001\uffff";
        private const string DFA23_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row, so numStates is 1 regardless of the 3 passed in Predict; the two values
        /// come from different places and do not constrain each other.
        /// </summary>
        private static readonly string[] DFA23_transitionS = { "" };

        private static readonly short[] DFA23_eot = DFA.UnpackEncodedString(DFA23_eotS);
        private static readonly short[] DFA23_eof = DFA.UnpackEncodedString(DFA23_eofS);
        private static readonly char[] DFA23_min = DFA.UnpackEncodedStringToUnsignedChars(DFA23_minS);
        private static readonly char[] DFA23_max = DFA.UnpackEncodedStringToUnsignedChars(DFA23_maxS);
        private static readonly short[] DFA23_accept = DFA.UnpackEncodedString(DFA23_acceptS);
        private static readonly short[] DFA23_special = DFA.UnpackEncodedString(DFA23_specialS);
        private static readonly short[][] DFA23_transition;

        static DFA23()
        {
            int numStates = DFA23_transitionS.Length;
            DFA23_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA23_transition[i] = DFA.UnpackEncodedString(DFA23_transitionS[i]);
            }
        }

        /// <summary>
        /// Shares the static tables by reference and records the recognizer for Predict's cast.
        /// </summary>
        public DFA23(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 23, used together with the 3 in Predict; both must be kept matching this
            // decision.
            this.decisionNumber = 23;
            this.eot = DFA23_eot;
            this.eof = DFA23_eof;
            this.min = DFA23_min;
            this.max = DFA23_max;
            this.accept = DFA23_accept;
            this.special = DFA23_special;
            this.transition = DFA23_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Passes 3 where most decisions here pass 2. This literal is the only place in this class
        /// where that value for decision 23 is set.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 3, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 31: trial prediction through the lexer, with static tables built once per type.
    /// </summary>
    private class DFA31 : DFA
    {
        private const string DFA31_eotS = "\u0001\uffff";
        private const string DFA31_eofS = "\u0001\uffff";
        private const string DFA31_minS = "\u0001\u0001";
        private const string DFA31_maxS = "\u0001\u0000";
        private const string DFA31_acceptS = "\u0001\uffff";
        private const string DFA31_specialS = "\u0001\uffff";
        /// <summary>
        /// Packed transition strings, one per state; there is a single entry here.
        /// </summary>
        private static readonly string[] DFA31_transitionS = { "" };

        private static readonly short[] DFA31_eot = DFA.UnpackEncodedString(DFA31_eotS);
        private static readonly short[] DFA31_eof = DFA.UnpackEncodedString(DFA31_eofS);
        private static readonly char[] DFA31_min = DFA.UnpackEncodedStringToUnsignedChars(DFA31_minS);
        private static readonly char[] DFA31_max = DFA.UnpackEncodedStringToUnsignedChars(DFA31_maxS);
        private static readonly short[] DFA31_accept = DFA.UnpackEncodedString(DFA31_acceptS);
        private static readonly short[] DFA31_special = DFA.UnpackEncodedString(DFA31_specialS);
        private static readonly short[][] DFA31_transition;

        /// <summary>
        /// Builds the jagged transition table, sizing the outer array before any row is unpacked
        /// into it.
        /// </summary>
        static DFA31()
        {
            int numStates = DFA31_transitionS.Length;
            DFA31_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA31_transition[i] = DFA.UnpackEncodedString(DFA31_transitionS[i]);
            }
        }

        public DFA31(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 31, handed to PredictByTrial on every call to Predict.
            this.decisionNumber = 31;
            this.eot = DFA31_eot;
            this.eof = DFA31_eof;
            this.min = DFA31_min;
            this.max = DFA31_max;
            this.accept = DFA31_accept;
            this.special = DFA31_special;
            this.transition = DFA31_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Casts the recognizer and asks PredictByTrial for decision 31 with 2, bypassing the base
        /// DFA's table-driven prediction.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 33 of the lexer, with the same layout as the others. If its type initializer ever
    /// threw, the runtime would raise TypeInitializationException and every later use of DFA33
    /// would fail.
    /// </summary>
    private class DFA33 : DFA
    {
        private const string DFA33_eotS = "\u0001\uffff";
        private const string DFA33_eofS = "\u0001\uffff";
        /// <summary>
        /// Packed per-state character bounds for decision 33.
        /// </summary>
        private const string DFA33_minS = "\u0001\u0001";
        private const string DFA33_maxS = "\u0001\u0000";
        private const string DFA33_acceptS = "\u0001\uffff";
        private const string DFA33_specialS = "\u0001\uffff";
        private static readonly string[] DFA33_transitionS = { "" };

        private static readonly short[] DFA33_eot = DFA.UnpackEncodedString(DFA33_eotS);
        private static readonly short[] DFA33_eof = DFA.UnpackEncodedString(DFA33_eofS);
        private static readonly char[] DFA33_min = DFA.UnpackEncodedStringToUnsignedChars(DFA33_minS);
        private static readonly char[] DFA33_max = DFA.UnpackEncodedStringToUnsignedChars(DFA33_maxS);
        private static readonly short[] DFA33_accept = DFA.UnpackEncodedString(DFA33_acceptS);
        private static readonly short[] DFA33_special = DFA.UnpackEncodedString(DFA33_specialS);
        private static readonly short[][] DFA33_transition;

        static DFA33()
        {
            // Taken from the packed array's Length, which is 1 here, so the outer table has one
            // slot.
            int numStates = DFA33_transitionS.Length;
            DFA33_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA33_transition[i] = DFA.UnpackEncodedString(DFA33_transitionS[i]);
            }
        }

        public DFA33(BaseRecognizer recognizer)
        {
            // Recognizer for this decision; its concrete type must be STgrammarLexer for Predict
            // to work.
            this.recognizer = recognizer;
            this.decisionNumber = 33;
            this.eot = DFA33_eot;
            this.eof = DFA33_eof;
            this.min = DFA33_min;
            this.max = DFA33_max;
            this.accept = DFA33_accept;
            this.special = DFA33_special;
            this.transition = DFA33_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// No-op error hook for decision 33.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 35; its prediction defers to PredictByTrial.
    /// </summary>
    private class DFA35 : DFA
    {
        private const string DFA35_eotS = "\u0001\uffff";
        private const string DFA35_eofS = "\u0001\uffff";
        private const string DFA35_minS = "\u0001\u0001";
        private const string DFA35_maxS = "\u0001\u0000";
        /// <summary>
        /// Packed table of the alternative each state predicts, unpacked into DFA35_accept by the
        /// field initializer below.
        /// </summary>
        private const string DFA35_acceptS = "\u0001\uffff";
        private const string DFA35_specialS = "\u0001\uffff";
        private static readonly string[] DFA35_transitionS = { "" };

        private static readonly short[] DFA35_eot = DFA.UnpackEncodedString(DFA35_eotS);
        private static readonly short[] DFA35_eof = DFA.UnpackEncodedString(DFA35_eofS);
        private static readonly char[] DFA35_min = DFA.UnpackEncodedStringToUnsignedChars(DFA35_minS);
        private static readonly char[] DFA35_max = DFA.UnpackEncodedStringToUnsignedChars(DFA35_maxS);
        /// <summary>
        /// Unpacked from DFA35_acceptS when the type initializes; the readonly reference cannot
        /// change afterwards, but its elements are still writable.
        /// </summary>
        private static readonly short[] DFA35_accept = DFA.UnpackEncodedString(DFA35_acceptS);
        private static readonly short[] DFA35_special = DFA.UnpackEncodedString(DFA35_specialS);
        private static readonly short[][] DFA35_transition;

        static DFA35()
        {
            int numStates = DFA35_transitionS.Length;
            DFA35_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA35_transition[i] = DFA.UnpackEncodedString(DFA35_transitionS[i]);
            }
        }

        public DFA35(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 35, the value Predict forwards.
            this.decisionNumber = 35;
            this.eot = DFA35_eot;
            this.eof = DFA35_eof;
            this.min = DFA35_min;
            this.max = DFA35_max;
            this.accept = DFA35_accept;
            this.special = DFA35_special;
            this.transition = DFA35_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns PredictByTrial's answer for decision 35; any exception it raises propagates to
        /// the caller unchanged.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 35 wired this way too: shared tables and trial prediction.
    /// </summary>
    private class DFA37 : DFA
    {
        private const string DFA37_eotS = "\u0001\uffff";
        private const string DFA37_eofS = "\u0001\uffff";
        private const string DFA37_minS = "\u0001\u0001";
        private const string DFA37_maxS = "\u0001\u0000";
        private const string DFA37_acceptS = "\u0001\uffff";
        private const string DFA37_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row for decision 37.
        /// </summary>
        private static readonly string[] DFA37_transitionS = { "" };

        private static readonly short[] DFA37_eot = DFA.UnpackEncodedString(DFA37_eotS);
        private static readonly short[] DFA37_eof = DFA.UnpackEncodedString(DFA37_eofS);
        private static readonly char[] DFA37_min = DFA.UnpackEncodedStringToUnsignedChars(DFA37_minS);
        private static readonly char[] DFA37_max = DFA.UnpackEncodedStringToUnsignedChars(DFA37_maxS);
        private static readonly short[] DFA37_accept = DFA.UnpackEncodedString(DFA37_acceptS);
        private static readonly short[] DFA37_special = DFA.UnpackEncodedString(DFA37_specialS);
        private static readonly short[][] DFA37_transition;

        /// <summary>
        /// The static constructor is the only place DFA37_transition can be assigned, and it runs
        /// after the field initializers.
        /// </summary>
        static DFA37()
        {
            int numStates = DFA37_transitionS.Length;
            DFA37_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA37_transition[i] = DFA.UnpackEncodedString(DFA37_transitionS[i]);
            }
        }

        public DFA37(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 37;
            this.eot = DFA37_eot;
            this.eof = DFA37_eof;
            this.min = DFA37_min;
            // The base min field now refers to DFA37_min itself; no copy is made.
            this.max = DFA37_max;
            this.accept = DFA37_accept;
            this.special = DFA37_special;
            this.transition = DFA37_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Trial prediction for decision 37, with 2 as the third argument.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 39: shared tables, constructor wiring and PredictByTrial.
    /// </summary>
    private class DFA39 : DFA
    {
        private const string DFA39_eotS = "\u0001\uffff";
        private const string DFA39_eofS = "\u0001\uffff";
        private const string DFA39_minS = "\u0001\u0001";
        private const string DFA39_maxS = "\u0001\u0000";
        private const string DFA39_acceptS = "\u0001\uffff";
        private const string DFA39_specialS = "\u0001\uffff";
        /// <summary>
        /// A single-entry transition source, so numStates will be 1.
        /// </summary>
        private static readonly string[] DFA39_transitionS = { "" };

        private static readonly short[] DFA39_eot = DFA.UnpackEncodedString(DFA39_eotS);
        private static readonly short[] DFA39_eof = DFA.UnpackEncodedString(DFA39_eofS);
        private static readonly char[] DFA39_min = DFA.UnpackEncodedStringToUnsignedChars(DFA39_minS);
        private static readonly char[] DFA39_max = DFA.UnpackEncodedStringToUnsignedChars(DFA39_maxS);
        private static readonly short[] DFA39_accept = DFA.UnpackEncodedString(DFA39_acceptS);
        private static readonly short[] DFA39_special = DFA.UnpackEncodedString(DFA39_specialS);
        private static readonly short[][] DFA39_transition;

        static DFA39()
        {
            int numStates = DFA39_transitionS.Length;
            DFA39_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks the one row decision 39 has.
                DFA39_transition[i] = DFA.UnpackEncodedString(DFA39_transitionS[i]);
            }
        }

        public DFA39(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Sets decision 39, the number Predict forwards and that the base DFA exposes as
            // decisionNumber.
            this.decisionNumber = 39;
            this.eot = DFA39_eot;
            this.eof = DFA39_eof;
            this.min = DFA39_min;
            this.max = DFA39_max;
            this.accept = DFA39_accept;
            this.special = DFA39_special;
            this.transition = DFA39_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Silently ignores no-viable-alternative reports for decision 39.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 41, with the same shape again.
    /// </summary>
    private class DFA41 : DFA
    {
        private const string DFA41_eotS = "\u0001\uffff";
        private const string DFA41_eofS = "\u0001\uffff";
        private const string DFA41_minS = "\u0001\u0001";
        private const string DFA41_maxS = "\u0001\u0000";
        private const string DFA41_acceptS = "\u0001\uffff";
        private const string DFA41_specialS = "\u0001\uffff";
        /// <summary>
        /// Transition rows in packed form; there is one row.
        /// </summary>
        private static readonly string[] DFA41_transitionS = { "" };

        private static readonly short[] DFA41_eot = DFA.UnpackEncodedString(DFA41_eotS);
        private static readonly short[] DFA41_eof = DFA.UnpackEncodedString(DFA41_eofS);
        private static readonly char[] DFA41_min = DFA.UnpackEncodedStringToUnsignedChars(DFA41_minS);
        private static readonly char[] DFA41_max = DFA.UnpackEncodedStringToUnsignedChars(DFA41_maxS);
        private static readonly short[] DFA41_accept = DFA.UnpackEncodedString(DFA41_acceptS);
        private static readonly short[] DFA41_special = DFA.UnpackEncodedString(DFA41_specialS);
        private static readonly short[][] DFA41_transition;

        static DFA41()
        {
            int numStates = DFA41_transitionS.Length;
            DFA41_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Runs once, producing row 0 of DFA41_transition.
                DFA41_transition[i] = DFA.UnpackEncodedString(DFA41_transitionS[i]);
            }
        }

        public DFA41(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 41;
            this.eot = DFA41_eot;
            this.eof = DFA41_eof;
            this.min = DFA41_min;
            this.max = DFA41_max;
            // accept shares DFA41_accept by reference with every other DFA41.
            this.accept = DFA41_accept;
            this.special = DFA41_special;
            this.transition = DFA41_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Decision 41 is predicted by trial, with 2 as the third argument.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 43 of the lexer. The constructor takes a plain BaseRecognizer, so its type is
    /// checked only when Predict casts it.
    /// </summary>
    private class DFA43 : DFA
    {
        private const string DFA43_eotS = "\u0001\uffff";
        private const string DFA43_eofS = "\u0001\uffff";
        /// <summary>
        /// Packed minimum characters per state for decision 43.
        /// </summary>
        private const string DFA43_minS = "\u0001\u0001";
        private const string DFA43_maxS = "\u0001\u0000";
        private const string DFA43_acceptS = "\u0001\uffff";
        private const string DFA43_specialS = "\u0001\uffff";
        private static readonly string[] DFA43_transitionS = { "" };

        private static readonly short[] DFA43_eot = DFA.UnpackEncodedString(DFA43_eotS);
        private static readonly short[] DFA43_eof = DFA.UnpackEncodedString(DFA43_eofS);
        private static readonly char[] DFA43_min = DFA.UnpackEncodedStringToUnsignedChars(DFA43_minS);
        private static readonly char[] DFA43_max = DFA.UnpackEncodedStringToUnsignedChars(DFA43_maxS);
        private static readonly short[] DFA43_accept = DFA.UnpackEncodedString(DFA43_acceptS);
        private static readonly short[] DFA43_special = DFA.UnpackEncodedString(DFA43_specialS);
        private static readonly short[][] DFA43_transition;

        static DFA43()
        {
            // numStates is 1, from the single packed string.
            int numStates = DFA43_transitionS.Length;
            DFA43_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA43_transition[i] = DFA.UnpackEncodedString(DFA43_transitionS[i]);
            }
        }

        public DFA43(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 43, forwarded by Predict.
            this.decisionNumber = 43;
            this.eot = DFA43_eot;
            this.eof = DFA43_eof;
            this.min = DFA43_min;
            this.max = DFA43_max;
            this.accept = DFA43_accept;
            this.special = DFA43_special;
            this.transition = DFA43_transition;
        }

        /// <summary>
        /// Description used when reporting decision 43; it supplies no text.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 46: shared tables and prediction by trial.
    /// </summary>
    private class DFA46 : DFA
    {
        private const string DFA46_eotS = "\u0001\uffff";
        private const string DFA46_eofS = "\u0001\uffff";
        private const string DFA46_minS = "\u0001\u0001";
        private const string DFA46_maxS = "\u0001\u0000";
        private const string DFA46_acceptS = "\u0001\uffff";
        private const string DFA46_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row; numStates is derived from this length.
        /// </summary>
        private static readonly string[] DFA46_transitionS = { "" };

        private static readonly short[] DFA46_eot = DFA.UnpackEncodedString(DFA46_eotS);
        private static readonly short[] DFA46_eof = DFA.UnpackEncodedString(DFA46_eofS);
        private static readonly char[] DFA46_min = DFA.UnpackEncodedStringToUnsignedChars(DFA46_minS);
        private static readonly char[] DFA46_max = DFA.UnpackEncodedStringToUnsignedChars(DFA46_maxS);
        private static readonly short[] DFA46_accept = DFA.UnpackEncodedString(DFA46_acceptS);
        private static readonly short[] DFA46_special = DFA.UnpackEncodedString(DFA46_specialS);
        private static readonly short[][] DFA46_transition;

        static DFA46()
        {
            int numStates = DFA46_transitionS.Length;
            DFA46_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 46's single row.
                DFA46_transition[i] = DFA.UnpackEncodedString(DFA46_transitionS[i]);
            }
        }

        /// <summary>
        /// Wires the recognizer and the shared tables; no table is allocated per instance.
        /// </summary>
        public DFA46(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 46;
            this.eot = DFA46_eot;
            this.eof = DFA46_eof;
            this.min = DFA46_min;
            this.max = DFA46_max;
            this.accept = DFA46_accept;
            this.special = DFA46_special;
            this.transition = DFA46_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Forwards decision 46 to PredictByTrial with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 48 of the lexer, laid out like the decisions above.
    /// </summary>
    private class DFA48 : DFA
    {
        private const string DFA48_eotS = "\u0001\uffff";
        private const string DFA48_eofS = "\u0001\uffff";
        private const string DFA48_minS = "\u0001\u0001";
        private const string DFA48_maxS = "\u0001\u0000";
        private const string DFA48_acceptS = "\u0001\uffff";
        private const string DFA48_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed transition row for decision 48.
        /// </summary>
        private static readonly string[] DFA48_transitionS = { "" };

        private static readonly short[] DFA48_eot = DFA.UnpackEncodedString(DFA48_eotS);
        private static readonly short[] DFA48_eof = DFA.UnpackEncodedString(DFA48_eofS);
        private static readonly char[] DFA48_min = DFA.UnpackEncodedStringToUnsignedChars(DFA48_minS);
        private static readonly char[] DFA48_max = DFA.UnpackEncodedStringToUnsignedChars(DFA48_maxS);
        private static readonly short[] DFA48_accept = DFA.UnpackEncodedString(DFA48_acceptS);
        private static readonly short[] DFA48_special = DFA.UnpackEncodedString(DFA48_specialS);
        private static readonly short[][] DFA48_transition;

        /// <summary>
        /// Fills DFA48_transition once, when the type is first used.
        /// </summary>
        static DFA48()
        {
            int numStates = DFA48_transitionS.Length;
            DFA48_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA48_transition[i] = DFA.UnpackEncodedString(DFA48_transitionS[i]);
            }
        }

        public DFA48(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // The number Predict passes for decision 48.
            this.decisionNumber = 48;
            this.eot = DFA48_eot;
            this.eof = DFA48_eof;
            this.min = DFA48_min;
            this.max = DFA48_max;
            this.accept = DFA48_accept;
            this.special = DFA48_special;
            this.transition = DFA48_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// An empty hook, so decision 48 reports nothing.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 50, wired like its neighbours.
    /// </summary>
    private class DFA50 : DFA
    {
        private const string DFA50_eotS = "\u0001\uffff";
        private const string DFA50_eofS = "\u0001\uffff";
        private const string DFA50_minS = "\u0001\u0001";
        private const string DFA50_maxS = "\u0001\u0000";
        private const string DFA50_acceptS = "\u0001\uffff";
        private const string DFA50_specialS = "\u0001\uffff";
        /// <summary>
        /// One element, and so one state row.
        /// </summary>
        private static readonly string[] DFA50_transitionS = { "" };

        private static readonly short[] DFA50_eot = DFA.UnpackEncodedString(DFA50_eotS);
        private static readonly short[] DFA50_eof = DFA.UnpackEncodedString(DFA50_eofS);
        private static readonly char[] DFA50_min = DFA.UnpackEncodedStringToUnsignedChars(DFA50_minS);
        private static readonly char[] DFA50_max = DFA.UnpackEncodedStringToUnsignedChars(DFA50_maxS);
        private static readonly short[] DFA50_accept = DFA.UnpackEncodedString(DFA50_acceptS);
        private static readonly short[] DFA50_special = DFA.UnpackEncodedString(DFA50_specialS);
        private static readonly short[][] DFA50_transition;

        static DFA50()
        {
            // The row count from the packed array, which is 1.
            int numStates = DFA50_transitionS.Length;
            DFA50_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA50_transition[i] = DFA.UnpackEncodedString(DFA50_transitionS[i]);
            }
        }

        public DFA50(BaseRecognizer recognizer)
        {
            // Recognizer for decision 50, cast to STgrammarLexer in Predict.
            this.recognizer = recognizer;
            this.decisionNumber = 50;
            this.eot = DFA50_eot;
            this.eof = DFA50_eof;
            this.min = DFA50_min;
            this.max = DFA50_max;
            this.accept = DFA50_accept;
            this.special = DFA50_special;
            this.transition = DFA50_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Calls PredictByTrial for decision 50 with 2 as the third argument.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 52, predicted by trial.
    /// </summary>
    private class DFA52 : DFA
    {
        private const string DFA52_eotS = "\u0001\uffff";
        private const string DFA52_eofS = "\u0001\uffff";
        /// <summary>
        /// Packed per-state character minimums for decision 52.
        /// </summary>
        private const string DFA52_minS = "\u0001\u0001";
        private const string DFA52_maxS = "\u0001\u0000";
        private const string DFA52_acceptS = "\u0001\uffff";
        private const string DFA52_specialS = "\u0001\uffff";
        private static readonly string[] DFA52_transitionS = { "" };

        private static readonly short[] DFA52_eot = DFA.UnpackEncodedString(DFA52_eotS);
        private static readonly short[] DFA52_eof = DFA.UnpackEncodedString(DFA52_eofS);
        private static readonly char[] DFA52_min = DFA.UnpackEncodedStringToUnsignedChars(DFA52_minS);
        private static readonly char[] DFA52_max = DFA.UnpackEncodedStringToUnsignedChars(DFA52_maxS);
        private static readonly short[] DFA52_accept = DFA.UnpackEncodedString(DFA52_acceptS);
        private static readonly short[] DFA52_special = DFA.UnpackEncodedString(DFA52_specialS);
        private static readonly short[][] DFA52_transition;

        static DFA52()
        {
            int numStates = DFA52_transitionS.Length;
            DFA52_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 52's only row.
                DFA52_transition[i] = DFA.UnpackEncodedString(DFA52_transitionS[i]);
            }
        }

        public DFA52(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 52, passed on by Predict.
            this.decisionNumber = 52;
            this.eot = DFA52_eot;
            this.eof = DFA52_eof;
            this.min = DFA52_min;
            this.max = DFA52_max;
            this.accept = DFA52_accept;
            this.special = DFA52_special;
            this.transition = DFA52_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Ignores reports for decision 52.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 54, with the same layout.
    /// </summary>
    private class DFA54 : DFA
    {
        private const string DFA54_eotS = "\u0001\uffff";
        private const string DFA54_eofS = "\u0001\uffff";
        private const string DFA54_minS = "\u0001\u0001";
        private const string DFA54_maxS = "\u0001\u0000";
        private const string DFA54_acceptS = "\u0001\uffff";
        private const string DFA54_specialS = "\u0001\uffff";
        /// <summary>
        /// One-row source for decision 54's transitions.
        /// </summary>
        private static readonly string[] DFA54_transitionS = { "" };

        private static readonly short[] DFA54_eot = DFA.UnpackEncodedString(DFA54_eotS);
        private static readonly short[] DFA54_eof = DFA.UnpackEncodedString(DFA54_eofS);
        private static readonly char[] DFA54_min = DFA.UnpackEncodedStringToUnsignedChars(DFA54_minS);
        private static readonly char[] DFA54_max = DFA.UnpackEncodedStringToUnsignedChars(DFA54_maxS);
        private static readonly short[] DFA54_accept = DFA.UnpackEncodedString(DFA54_acceptS);
        private static readonly short[] DFA54_special = DFA.UnpackEncodedString(DFA54_specialS);
        private static readonly short[][] DFA54_transition;

        /// <summary>
        /// Type initializer that builds DFA54_transition; it runs after the field initializers.
        /// </summary>
        static DFA54()
        {
            int numStates = DFA54_transitionS.Length;
            DFA54_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA54_transition[i] = DFA.UnpackEncodedString(DFA54_transitionS[i]);
            }
        }

        public DFA54(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 54, passed to PredictByTrial.
            this.decisionNumber = 54;
            this.eot = DFA54_eot;
            this.eof = DFA54_eof;
            this.min = DFA54_min;
            this.max = DFA54_max;
            this.accept = DFA54_accept;
            this.special = DFA54_special;
            this.transition = DFA54_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Delegates decision 54 to PredictByTrial with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 56 of the lexer. Its tables are static, so all instances share them.
    /// </summary>
    private class DFA56 : DFA
    {
        private const string DFA56_eotS = "\u0001\uffff";
        private const string DFA56_eofS = "\u0001\uffff";
        private const string DFA56_minS = "\u0001\u0001";
        private const string DFA56_maxS = "\u0001\u0000";
        private const string DFA56_acceptS = "\u0001\uffff";
        private const string DFA56_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row.
        /// </summary>
        private static readonly string[] DFA56_transitionS = { "" };

        private static readonly short[] DFA56_eot = DFA.UnpackEncodedString(DFA56_eotS);
        private static readonly short[] DFA56_eof = DFA.UnpackEncodedString(DFA56_eofS);
        private static readonly char[] DFA56_min = DFA.UnpackEncodedStringToUnsignedChars(DFA56_minS);
        private static readonly char[] DFA56_max = DFA.UnpackEncodedStringToUnsignedChars(DFA56_maxS);
        private static readonly short[] DFA56_accept = DFA.UnpackEncodedString(DFA56_acceptS);
        private static readonly short[] DFA56_special = DFA.UnpackEncodedString(DFA56_specialS);
        private static readonly short[][] DFA56_transition;

        static DFA56()
        {
            // numStates is 1 for decision 56.
            int numStates = DFA56_transitionS.Length;
            DFA56_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA56_transition[i] = DFA.UnpackEncodedString(DFA56_transitionS[i]);
            }
        }

        public DFA56(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 56;
            this.eot = DFA56_eot;
            this.eof = DFA56_eof;
            this.min = DFA56_min;
            this.max = DFA56_max;
            this.accept = DFA56_accept;
            // special refers to DFA56_special, which this class's Predict does not read.
            this.special = DFA56_special;
            this.transition = DFA56_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns PredictByTrial's answer for decision 56.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 59: static tables and a trial-based Predict.
    /// </summary>
    private class DFA59 : DFA
    {
        private const string DFA59_eotS = "\u0001\uffff";
        private const string DFA59_eofS = "\u0001\uffff";
        private const string DFA59_minS = "\u0001\u0001";
        private const string DFA59_maxS = "\u0001\u0000";
        private const string DFA59_acceptS = "\u0001\uffff";
        private const string DFA59_specialS = "\u0001\uffff";
        /// <summary>
        /// One row for decision 59.
        /// </summary>
        private static readonly string[] DFA59_transitionS = { "" };

        private static readonly short[] DFA59_eot = DFA.UnpackEncodedString(DFA59_eotS);
        private static readonly short[] DFA59_eof = DFA.UnpackEncodedString(DFA59_eofS);
        private static readonly char[] DFA59_min = DFA.UnpackEncodedStringToUnsignedChars(DFA59_minS);
        private static readonly char[] DFA59_max = DFA.UnpackEncodedStringToUnsignedChars(DFA59_maxS);
        private static readonly short[] DFA59_accept = DFA.UnpackEncodedString(DFA59_acceptS);
        private static readonly short[] DFA59_special = DFA.UnpackEncodedString(DFA59_specialS);
        private static readonly short[][] DFA59_transition;

        static DFA59()
        {
            int numStates = DFA59_transitionS.Length;
            DFA59_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks row 0.
                DFA59_transition[i] = DFA.UnpackEncodedString(DFA59_transitionS[i]);
            }
        }

        public DFA59(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 59, the number Predict reports to PredictByTrial.
            this.decisionNumber = 59;
            this.eot = DFA59_eot;
            this.eof = DFA59_eof;
            this.min = DFA59_min;
            this.max = DFA59_max;
            this.accept = DFA59_accept;
            this.special = DFA59_special;
            this.transition = DFA59_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// No-op report hook for decision 59.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 61, following the same pattern.
    /// </summary>
    private class DFA61 : DFA
    {
        private const string DFA61_eotS = "\u0001\uffff";
        private const string DFA61_eofS = "\u0001\uffff";
        private const string DFA61_minS = "\u0001\u0001";
        private const string DFA61_maxS = "\u0001\u0000";
        private const string DFA61_acceptS = "\u0001\uffff";
        private const string DFA61_specialS = "\u0001\uffff";
        /// <summary>
        /// Packed row array of length 1.
        /// </summary>
        private static readonly string[] DFA61_transitionS = { "" };

        private static readonly short[] DFA61_eot = DFA.UnpackEncodedString(DFA61_eotS);
        private static readonly short[] DFA61_eof = DFA.UnpackEncodedString(DFA61_eofS);
        private static readonly char[] DFA61_min = DFA.UnpackEncodedStringToUnsignedChars(DFA61_minS);
        private static readonly char[] DFA61_max = DFA.UnpackEncodedStringToUnsignedChars(DFA61_maxS);
        private static readonly short[] DFA61_accept = DFA.UnpackEncodedString(DFA61_acceptS);
        private static readonly short[] DFA61_special = DFA.UnpackEncodedString(DFA61_specialS);
        private static readonly short[][] DFA61_transition;

        /// <summary>
        /// Builds decision 61's transition rows once per type.
        /// </summary>
        static DFA61()
        {
            int numStates = DFA61_transitionS.Length;
            DFA61_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA61_transition[i] = DFA.UnpackEncodedString(DFA61_transitionS[i]);
            }
        }

        public DFA61(BaseRecognizer recognizer)
        {
            // Keeps the lexer for Predict's cast.
            this.recognizer = recognizer;
            this.decisionNumber = 61;
            this.eot = DFA61_eot;
            this.eof = DFA61_eof;
            this.min = DFA61_min;
            this.max = DFA61_max;
            this.accept = DFA61_accept;
            this.special = DFA61_special;
            this.transition = DFA61_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 61 by trial, with 2 as the third argument.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 63 of the lexer. Only STgrammarLexer can create it, since the class is private and
    /// nested.
    /// </summary>
    private class DFA63 : DFA
    {
        private const string DFA63_eotS = "\u0001\uffff";
        private const string DFA63_eofS = "\u0001\uffff";
        private const string DFA63_minS = "\u0001\u0001";
        private const string DFA63_maxS = "\u0001\u0000";
        private const string DFA63_acceptS = "\u0001\uffff";
        private const string DFA63_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row.
        /// </summary>
        private static readonly string[] DFA63_transitionS = { "" };

        private static readonly short[] DFA63_eot = DFA.UnpackEncodedString(DFA63_eotS);
        private static readonly short[] DFA63_eof = DFA.UnpackEncodedString(DFA63_eofS);
        private static readonly char[] DFA63_min = DFA.UnpackEncodedStringToUnsignedChars(DFA63_minS);
        private static readonly char[] DFA63_max = DFA.UnpackEncodedStringToUnsignedChars(DFA63_maxS);
        private static readonly short[] DFA63_accept = DFA.UnpackEncodedString(DFA63_acceptS);
        private static readonly short[] DFA63_special = DFA.UnpackEncodedString(DFA63_specialS);
        private static readonly short[][] DFA63_transition;

        static DFA63()
        {
            // The outer size is 1 for decision 63.
            int numStates = DFA63_transitionS.Length;
            DFA63_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA63_transition[i] = DFA.UnpackEncodedString(DFA63_transitionS[i]);
            }
        }

        public DFA63(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 63, passed on by Predict.
            this.decisionNumber = 63;
            this.eot = DFA63_eot;
            this.eof = DFA63_eof;
            this.min = DFA63_min;
            this.max = DFA63_max;
            this.accept = DFA63_accept;
            this.special = DFA63_special;
            this.transition = DFA63_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Empty, so nothing is reported for decision 63.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 65, predicted by trial.
    /// </summary>
    private class DFA65 : DFA
    {
        private const string DFA65_eotS = "\u0001\uffff";
        private const string DFA65_eofS = "\u0001\uffff";
        private const string DFA65_minS = "\u0001\u0001";
        private const string DFA65_maxS = "\u0001\u0000";
        private const string DFA65_acceptS = "\u0001\uffff";
        private const string DFA65_specialS = "\u0001\uffff";
        /// <summary>
        /// A single transition string.
        /// </summary>
        private static readonly string[] DFA65_transitionS = { "" };

        private static readonly short[] DFA65_eot = DFA.UnpackEncodedString(DFA65_eotS);
        private static readonly short[] DFA65_eof = DFA.UnpackEncodedString(DFA65_eofS);
        private static readonly char[] DFA65_min = DFA.UnpackEncodedStringToUnsignedChars(DFA65_minS);
        private static readonly char[] DFA65_max = DFA.UnpackEncodedStringToUnsignedChars(DFA65_maxS);
        private static readonly short[] DFA65_accept = DFA.UnpackEncodedString(DFA65_acceptS);
        private static readonly short[] DFA65_special = DFA.UnpackEncodedString(DFA65_specialS);
        private static readonly short[][] DFA65_transition;

        static DFA65()
        {
            int numStates = DFA65_transitionS.Length;
            DFA65_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 65's only row.
                DFA65_transition[i] = DFA.UnpackEncodedString(DFA65_transitionS[i]);
            }
        }

        public DFA65(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 65;
            this.eot = DFA65_eot;
            this.eof = DFA65_eof;
            this.min = DFA65_min;
            this.max = DFA65_max;
            this.accept = DFA65_accept;
            this.special = DFA65_special;
            // transition refers to DFA65_transition, so all instances see the same rows.
            this.transition = DFA65_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Forwards decision 65 with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 67 of the lexer, with shared tables and trial prediction.
    /// </summary>
    private class DFA67 : DFA
    {
        private const string DFA67_eotS = "\u0001\uffff";
        private const string DFA67_eofS = "\u0001\uffff";
        private const string DFA67_minS = "\u0001\u0001";
        private const string DFA67_maxS = "\u0001\u0000";
        private const string DFA67_acceptS = "\u0001\uffff";
        private const string DFA67_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row for decision 67.
        /// </summary>
        private static readonly string[] DFA67_transitionS = { "" };

        private static readonly short[] DFA67_eot = DFA.UnpackEncodedString(DFA67_eotS);
        private static readonly short[] DFA67_eof = DFA.UnpackEncodedString(DFA67_eofS);
        private static readonly char[] DFA67_min = DFA.UnpackEncodedStringToUnsignedChars(DFA67_minS);
        private static readonly char[] DFA67_max = DFA.UnpackEncodedStringToUnsignedChars(DFA67_maxS);
        private static readonly short[] DFA67_accept = DFA.UnpackEncodedString(DFA67_acceptS);
        private static readonly short[] DFA67_special = DFA.UnpackEncodedString(DFA67_specialS);
        private static readonly short[][] DFA67_transition;

        /// <summary>
        /// Runs at most once per type, before DFA67 is first used.
        /// </summary>
        static DFA67()
        {
            int numStates = DFA67_transitionS.Length;
            DFA67_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA67_transition[i] = DFA.UnpackEncodedString(DFA67_transitionS[i]);
            }
        }

        public DFA67(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 67, the value Predict forwards.
            this.decisionNumber = 67;
            this.eot = DFA67_eot;
            this.eof = DFA67_eof;
            this.min = DFA67_min;
            this.max = DFA67_max;
            this.accept = DFA67_accept;
            this.special = DFA67_special;
            this.transition = DFA67_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Asks PredictByTrial to choose decision 67's alternative.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 70, built like the other decisions in this set.
    /// </summary>
    private class DFA70 : DFA
    {
        private const string DFA70_eotS = "\u0001\uffff";
        private const string DFA70_eofS = "\u0001\uffff";
        private const string DFA70_minS = "\u0001\u0001";
        private const string DFA70_maxS = "\u0001\u0000";
        private const string DFA70_acceptS = "\u0001\uffff";
        private const string DFA70_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row, so numStates will be 1.
        /// </summary>
        private static readonly string[] DFA70_transitionS = { "" };

        private static readonly short[] DFA70_eot = DFA.UnpackEncodedString(DFA70_eotS);
        private static readonly short[] DFA70_eof = DFA.UnpackEncodedString(DFA70_eofS);
        private static readonly char[] DFA70_min = DFA.UnpackEncodedStringToUnsignedChars(DFA70_minS);
        private static readonly char[] DFA70_max = DFA.UnpackEncodedStringToUnsignedChars(DFA70_maxS);
        private static readonly short[] DFA70_accept = DFA.UnpackEncodedString(DFA70_acceptS);
        private static readonly short[] DFA70_special = DFA.UnpackEncodedString(DFA70_specialS);
        private static readonly short[][] DFA70_transition;

        static DFA70()
        {
            int numStates = DFA70_transitionS.Length;
            DFA70_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 70's one row.
                DFA70_transition[i] = DFA.UnpackEncodedString(DFA70_transitionS[i]);
            }
        }

        public DFA70(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 70, forwarded by Predict.
            this.decisionNumber = 70;
            this.eot = DFA70_eot;
            this.eof = DFA70_eof;
            this.min = DFA70_min;
            this.max = DFA70_max;
            this.accept = DFA70_accept;
            this.special = DFA70_special;
            this.transition = DFA70_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// An empty error hook for decision 70.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 72, with shared static tables and a Predict that defers to the lexer.
    /// </summary>
    private class DFA72 : DFA
    {
        private const string DFA72_eotS = "\u0001\uffff";
        private const string DFA72_eofS = "\u0001\uffff";
        private const string DFA72_minS = "\u0001\u0001";
        private const string DFA72_maxS = "\u0001\u0000";
        private const string DFA72_acceptS = "\u0001\uffff";
        private const string DFA72_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed transition string.
        /// </summary>
        private static readonly string[] DFA72_transitionS = { "" };

        private static readonly short[] DFA72_eot = DFA.UnpackEncodedString(DFA72_eotS);
        private static readonly short[] DFA72_eof = DFA.UnpackEncodedString(DFA72_eofS);
        private static readonly char[] DFA72_min = DFA.UnpackEncodedStringToUnsignedChars(DFA72_minS);
        private static readonly char[] DFA72_max = DFA.UnpackEncodedStringToUnsignedChars(DFA72_maxS);
        private static readonly short[] DFA72_accept = DFA.UnpackEncodedString(DFA72_acceptS);
        private static readonly short[] DFA72_special = DFA.UnpackEncodedString(DFA72_specialS);
        private static readonly short[][] DFA72_transition;

        static DFA72()
        {
            // numStates is 1, read from the packed array's Length.
            int numStates = DFA72_transitionS.Length;
            DFA72_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA72_transition[i] = DFA.UnpackEncodedString(DFA72_transitionS[i]);
            }
        }

        public DFA72(BaseRecognizer recognizer)
        {
            // Recognizer kept for Predict, which needs an STgrammarLexer.
            this.recognizer = recognizer;
            this.decisionNumber = 72;
            this.eot = DFA72_eot;
            this.eof = DFA72_eof;
            this.min = DFA72_min;
            this.max = DFA72_max;
            this.accept = DFA72_accept;
            this.special = DFA72_special;
            this.transition = DFA72_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 72 by trial, passing 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 74 of the lexer.
    /// </summary>
    private class DFA74 : DFA
    {
        private const string DFA74_eotS = "\u0001\uffff";
        private const string DFA74_eofS = "\u0001\uffff";
        private const string DFA74_minS = "\u0001\u0001";
        private const string DFA74_maxS = "\u0001\u0000";
        private const string DFA74_acceptS = "\u0001\uffff";
        private const string DFA74_specialS = "\u0001\uffff";
        /// <summary>
        /// One row for decision 74.
        /// </summary>
        private static readonly string[] DFA74_transitionS = { "" };

        private static readonly short[] DFA74_eot = DFA.UnpackEncodedString(DFA74_eotS);
        private static readonly short[] DFA74_eof = DFA.UnpackEncodedString(DFA74_eofS);
        private static readonly char[] DFA74_min = DFA.UnpackEncodedStringToUnsignedChars(DFA74_minS);
        private static readonly char[] DFA74_max = DFA.UnpackEncodedStringToUnsignedChars(DFA74_maxS);
        private static readonly short[] DFA74_accept = DFA.UnpackEncodedString(DFA74_acceptS);
        private static readonly short[] DFA74_special = DFA.UnpackEncodedString(DFA74_specialS);
        private static readonly short[][] DFA74_transition;

        /// <summary>
        /// Static constructor for decision 74; it runs after the field initializers have unpacked
        /// the other tables.
        /// </summary>
        static DFA74()
        {
            int numStates = DFA74_transitionS.Length;
            DFA74_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA74_transition[i] = DFA.UnpackEncodedString(DFA74_transitionS[i]);
            }
        }

        public DFA74(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 74, passed to PredictByTrial.
            this.decisionNumber = 74;
            this.eot = DFA74_eot;
            this.eof = DFA74_eof;
            this.min = DFA74_min;
            this.max = DFA74_max;
            this.accept = DFA74_accept;
            this.special = DFA74_special;
            this.transition = DFA74_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Reports nothing for decision 74.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 76, following the same layout as decision 74.
    /// </summary>
    private class DFA76 : DFA
    {
        private const string DFA76_eotS = "\u0001\uffff";
        private const string DFA76_eofS = "\u0001\uffff";
        private const string DFA76_minS = "\u0001\u0001";
        private const string DFA76_maxS = "\u0001\u0000";
        private const string DFA76_acceptS = "\u0001\uffff";
        private const string DFA76_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row for decision 76.
        /// </summary>
        private static readonly string[] DFA76_transitionS = { "" };

        private static readonly short[] DFA76_eot = DFA.UnpackEncodedString(DFA76_eotS);
        private static readonly short[] DFA76_eof = DFA.UnpackEncodedString(DFA76_eofS);
        private static readonly char[] DFA76_min = DFA.UnpackEncodedStringToUnsignedChars(DFA76_minS);
        private static readonly char[] DFA76_max = DFA.UnpackEncodedStringToUnsignedChars(DFA76_maxS);
        private static readonly short[] DFA76_accept = DFA.UnpackEncodedString(DFA76_acceptS);
        private static readonly short[] DFA76_special = DFA.UnpackEncodedString(DFA76_specialS);
        private static readonly short[][] DFA76_transition;

        static DFA76()
        {
            int numStates = DFA76_transitionS.Length;
            DFA76_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks the only row.
                DFA76_transition[i] = DFA.UnpackEncodedString(DFA76_transitionS[i]);
            }
        }

        public DFA76(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 76;
            this.eot = DFA76_eot;
            this.eof = DFA76_eof;
            this.min = DFA76_min;
            this.max = DFA76_max;
            this.accept = DFA76_accept;
            this.special = DFA76_special;
            // transition shares DFA76_transition with every other DFA76.
            this.transition = DFA76_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Forwards decision 76 to PredictByTrial with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 91, the one in this set whose Predict passes 9 to PredictByTrial.
    /// </summary>
    private class DFA91 : DFA
    {
        private const string DFA91_eotS = "\u0001\uffff";
        private const string DFA91_eofS = "\u0001\uffff";
        private const string DFA91_minS = "\u0001\u0001";
        private const string DFA91_maxS = "\u0001\u0000";
        private const string DFA91_acceptS = "\u0001\uffff";
        private const string DFA91_specialS = "\u0001\uffff";
        /// <summary>
        /// Still one packed row, so numStates is 1; the 9 in Predict does not come from this table.
        /// </summary>
        private static readonly string[] DFA91_transitionS = { "" };

        private static readonly short[] DFA91_eot = DFA.UnpackEncodedString(DFA91_eotS);
        private static readonly short[] DFA91_eof = DFA.UnpackEncodedString(DFA91_eofS);
        private static readonly char[] DFA91_min = DFA.UnpackEncodedStringToUnsignedChars(DFA91_minS);
        private static readonly char[] DFA91_max = DFA.UnpackEncodedStringToUnsignedChars(DFA91_maxS);
        private static readonly short[] DFA91_accept = DFA.UnpackEncodedString(DFA91_acceptS);
        private static readonly short[] DFA91_special = DFA.UnpackEncodedString(DFA91_specialS);
        private static readonly short[][] DFA91_transition;

        static DFA91()
        {
            int numStates = DFA91_transitionS.Length;
            DFA91_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 91's single row.
                DFA91_transition[i] = DFA.UnpackEncodedString(DFA91_transitionS[i]);
            }
        }

        public DFA91(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 91, used together with the 9 in Predict.
            this.decisionNumber = 91;
            this.eot = DFA91_eot;
            this.eof = DFA91_eof;
            this.min = DFA91_min;
            this.max = DFA91_max;
            this.accept = DFA91_accept;
            this.special = DFA91_special;
            this.transition = DFA91_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Passes 9, the largest value any Predict in this set uses; this is the only place it is
        /// set for decision 91.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 9, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 102 of the lexer, using trial prediction.
    /// </summary>
    private class DFA102 : DFA
    {
        private const string DFA102_eotS = "\u0001\uffff";
        private const string DFA102_eofS = "\u0001\uffff";
        private const string DFA102_minS = "\u0001\u0001";
        private const string DFA102_maxS = "\u0001\u0000";
        private const string DFA102_acceptS = "\u0001\uffff";
        private const string DFA102_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row.
        /// </summary>
        private static readonly string[] DFA102_transitionS = { "" };

        private static readonly short[] DFA102_eot = DFA.UnpackEncodedString(DFA102_eotS);
        private static readonly short[] DFA102_eof = DFA.UnpackEncodedString(DFA102_eofS);
        private static readonly char[] DFA102_min = DFA.UnpackEncodedStringToUnsignedChars(DFA102_minS);
        private static readonly char[] DFA102_max = DFA.UnpackEncodedStringToUnsignedChars(DFA102_maxS);
        private static readonly short[] DFA102_accept = DFA.UnpackEncodedString(DFA102_acceptS);
        private static readonly short[] DFA102_special = DFA.UnpackEncodedString(DFA102_specialS);
        private static readonly short[][] DFA102_transition;

        static DFA102()
        {
            // numStates is 1 for decision 102.
            int numStates = DFA102_transitionS.Length;
            DFA102_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA102_transition[i] = DFA.UnpackEncodedString(DFA102_transitionS[i]);
            }
        }

        public DFA102(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 102, forwarded by Predict.
            this.decisionNumber = 102;
            this.eot = DFA102_eot;
            this.eof = DFA102_eof;
            this.min = DFA102_min;
            this.max = DFA102_max;
            this.accept = DFA102_accept;
            this.special = DFA102_special;
            this.transition = DFA102_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns PredictByTrial's result for decision 102 with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 104, with the same structure as decision 102.
    /// </summary>
    private class DFA104 : DFA
    {
        private const string DFA104_eotS = "\u0001\uffff";
        private const string DFA104_eofS = "\u0001\uffff";
        private const string DFA104_minS = "\u0001\u0001";
        private const string DFA104_maxS = "\u0001\u0000";
        private const string DFA104_acceptS = "\u0001\uffff";
        private const string DFA104_specialS = "\u0001\uffff";
        /// <summary>
        /// A single-entry row source.
        /// </summary>
        private static readonly string[] DFA104_transitionS = { "" };

        private static readonly short[] DFA104_eot = DFA.UnpackEncodedString(DFA104_eotS);
        private static readonly short[] DFA104_eof = DFA.UnpackEncodedString(DFA104_eofS);
        private static readonly char[] DFA104_min = DFA.UnpackEncodedStringToUnsignedChars(DFA104_minS);
        private static readonly char[] DFA104_max = DFA.UnpackEncodedStringToUnsignedChars(DFA104_maxS);
        private static readonly short[] DFA104_accept = DFA.UnpackEncodedString(DFA104_acceptS);
        private static readonly short[] DFA104_special = DFA.UnpackEncodedString(DFA104_specialS);
        private static readonly short[][] DFA104_transition;

        /// <summary>
        /// Builds DFA104_transition; if unpacking threw, every later use of DFA104 would fail with
        /// TypeInitializationException.
        /// </summary>
        static DFA104()
        {
            int numStates = DFA104_transitionS.Length;
            DFA104_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA104_transition[i] = DFA.UnpackEncodedString(DFA104_transitionS[i]);
            }
        }

        public DFA104(BaseRecognizer recognizer)
        {
            // Recognizer for decision 104, later cast to STgrammarLexer.
            this.recognizer = recognizer;
            this.decisionNumber = 104;
            this.eot = DFA104_eot;
            this.eof = DFA104_eof;
            this.min = DFA104_min;
            this.max = DFA104_max;
            this.accept = DFA104_accept;
            this.special = DFA104_special;
            this.transition = DFA104_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// No-op hook for decision 104.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 106 of the lexer.
    /// </summary>
    private class DFA106 : DFA
    {
        private const string DFA106_eotS = "\u0001\uffff";
        private const string DFA106_eofS = "\u0001\uffff";
        private const string DFA106_minS = "\u0001\u0001";
        private const string DFA106_maxS = "\u0001\u0000";
        private const string DFA106_acceptS = "\u0001\uffff";
        private const string DFA106_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row for decision 106.
        /// </summary>
        private static readonly string[] DFA106_transitionS = { "" };

        private static readonly short[] DFA106_eot = DFA.UnpackEncodedString(DFA106_eotS);
        private static readonly short[] DFA106_eof = DFA.UnpackEncodedString(DFA106_eofS);
        private static readonly char[] DFA106_min = DFA.UnpackEncodedStringToUnsignedChars(DFA106_minS);
        private static readonly char[] DFA106_max = DFA.UnpackEncodedStringToUnsignedChars(DFA106_maxS);
        private static readonly short[] DFA106_accept = DFA.UnpackEncodedString(DFA106_acceptS);
        private static readonly short[] DFA106_special = DFA.UnpackEncodedString(DFA106_specialS);
        private static readonly short[][] DFA106_transition;

        static DFA106()
        {
            int numStates = DFA106_transitionS.Length;
            DFA106_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks row 0 of decision 106.
                DFA106_transition[i] = DFA.UnpackEncodedString(DFA106_transitionS[i]);
            }
        }

        public DFA106(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 106, which Predict forwards.
            this.decisionNumber = 106;
            this.eot = DFA106_eot;
            this.eof = DFA106_eof;
            this.min = DFA106_min;
            this.max = DFA106_max;
            this.accept = DFA106_accept;
            this.special = DFA106_special;
            this.transition = DFA106_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 106 by trial, passing 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 108, with shared tables and trial prediction.
    /// </summary>
    private class DFA108 : DFA
    {
        private const string DFA108_eotS = "\u0001\uffff";
        private const string DFA108_eofS = "\u0001\uffff";
        private const string DFA108_minS = "\u0001\u0001";
        private const string DFA108_maxS = "\u0001\u0000";
        private const string DFA108_acceptS = "\u0001\uffff";
        private const string DFA108_specialS = "\u0001\uffff";
        /// <summary>
        /// A single transition string.
        /// </summary>
        private static readonly string[] DFA108_transitionS = { "" };

        private static readonly short[] DFA108_eot = DFA.UnpackEncodedString(DFA108_eotS);
        private static readonly short[] DFA108_eof = DFA.UnpackEncodedString(DFA108_eofS);
        private static readonly char[] DFA108_min = DFA.UnpackEncodedStringToUnsignedChars(DFA108_minS);
        private static readonly char[] DFA108_max = DFA.UnpackEncodedStringToUnsignedChars(DFA108_maxS);
        private static readonly short[] DFA108_accept = DFA.UnpackEncodedString(DFA108_acceptS);
        private static readonly short[] DFA108_special = DFA.UnpackEncodedString(DFA108_specialS);
        private static readonly short[][] DFA108_transition;

        static DFA108()
        {
            // The outer table size is 1.
            int numStates = DFA108_transitionS.Length;
            DFA108_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA108_transition[i] = DFA.UnpackEncodedString(DFA108_transitionS[i]);
            }
        }

        public DFA108(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 108, passed to PredictByTrial.
            this.decisionNumber = 108;
            this.eot = DFA108_eot;
            this.eof = DFA108_eof;
            this.min = DFA108_min;
            this.max = DFA108_max;
            this.accept = DFA108_accept;
            this.special = DFA108_special;
            this.transition = DFA108_transition;
        }

        /// <summary>
        /// Description for decision 108's error reports; it supplies no text.
        /// </summary>
        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 110 of the lexer.
    /// </summary>
    private class DFA110 : DFA
    {
        private const string DFA110_eotS = "\u0001\uffff";
        private const string DFA110_eofS = "\u0001\uffff";
        private const string DFA110_minS = "\u0001\u0001";
        private const string DFA110_maxS = "\u0001\u0000";
        private const string DFA110_acceptS = "\u0001\uffff";
        private const string DFA110_specialS = "\u0001\uffff";
        /// <summary>
        /// One row for decision 110.
        /// </summary>
        private static readonly string[] DFA110_transitionS = { "" };

        private static readonly short[] DFA110_eot = DFA.UnpackEncodedString(DFA110_eotS);
        private static readonly short[] DFA110_eof = DFA.UnpackEncodedString(DFA110_eofS);
        private static readonly char[] DFA110_min = DFA.UnpackEncodedStringToUnsignedChars(DFA110_minS);
        private static readonly char[] DFA110_max = DFA.UnpackEncodedStringToUnsignedChars(DFA110_maxS);
        private static readonly short[] DFA110_accept = DFA.UnpackEncodedString(DFA110_acceptS);
        private static readonly short[] DFA110_special = DFA.UnpackEncodedString(DFA110_specialS);
        private static readonly short[][] DFA110_transition;

        static DFA110()
        {
            int numStates = DFA110_transitionS.Length;
            DFA110_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 110's only row.
                DFA110_transition[i] = DFA.UnpackEncodedString(DFA110_transitionS[i]);
            }
        }

        public DFA110(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 110, forwarded by Predict.
            this.decisionNumber = 110;
            this.eot = DFA110_eot;
            this.eof = DFA110_eof;
            this.min = DFA110_min;
            this.max = DFA110_max;
            this.accept = DFA110_accept;
            this.special = DFA110_special;
            this.transition = DFA110_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Asks PredictByTrial to choose decision 110's alternative, with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 112, wired like decision 110.
    /// </summary>
    private class DFA112 : DFA
    {
        private const string DFA112_eotS = "\u0001\uffff";
        private const string DFA112_eofS = "\u0001\uffff";
        private const string DFA112_minS = "\u0001\u0001";
        private const string DFA112_maxS = "\u0001\u0000";
        private const string DFA112_acceptS = "\u0001\uffff";
        private const string DFA112_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row.
        /// </summary>
        private static readonly string[] DFA112_transitionS = { "" };

        private static readonly short[] DFA112_eot = DFA.UnpackEncodedString(DFA112_eotS);
        private static readonly short[] DFA112_eof = DFA.UnpackEncodedString(DFA112_eofS);
        private static readonly char[] DFA112_min = DFA.UnpackEncodedStringToUnsignedChars(DFA112_minS);
        private static readonly char[] DFA112_max = DFA.UnpackEncodedStringToUnsignedChars(DFA112_maxS);
        private static readonly short[] DFA112_accept = DFA.UnpackEncodedString(DFA112_acceptS);
        private static readonly short[] DFA112_special = DFA.UnpackEncodedString(DFA112_specialS);
        private static readonly short[][] DFA112_transition;

        /// <summary>
        /// Runs once per type and fills DFA112_transition.
        /// </summary>
        static DFA112()
        {
            int numStates = DFA112_transitionS.Length;
            DFA112_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA112_transition[i] = DFA.UnpackEncodedString(DFA112_transitionS[i]);
            }
        }

        public DFA112(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 112, the value Predict uses.
            this.decisionNumber = 112;
            this.eot = DFA112_eot;
            this.eof = DFA112_eof;
            this.min = DFA112_min;
            this.max = DFA112_max;
            this.accept = DFA112_accept;
            this.special = DFA112_special;
            this.transition = DFA112_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Empty, so nothing is reported for decision 112.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 115 of the lexer.
    /// </summary>
    private class DFA115 : DFA
    {
        private const string DFA115_eotS = "\u0001\uffff";
        private const string DFA115_eofS = "\u0001\uffff";
        private const string DFA115_minS = "\u0001\u0001";
        private const string DFA115_maxS = "\u0001\u0000";
        private const string DFA115_acceptS = "\u0001\uffff";
        private const string DFA115_specialS = "\u0001\uffff";
        /// <summary>
        /// A single-entry transition source for decision 115.
        /// </summary>
        private static readonly string[] DFA115_transitionS = { "" };

        private static readonly short[] DFA115_eot = DFA.UnpackEncodedString(DFA115_eotS);
        private static readonly short[] DFA115_eof = DFA.UnpackEncodedString(DFA115_eofS);
        private static readonly char[] DFA115_min = DFA.UnpackEncodedStringToUnsignedChars(DFA115_minS);
        private static readonly char[] DFA115_max = DFA.UnpackEncodedStringToUnsignedChars(DFA115_maxS);
        private static readonly short[] DFA115_accept = DFA.UnpackEncodedString(DFA115_acceptS);
        private static readonly short[] DFA115_special = DFA.UnpackEncodedString(DFA115_specialS);
        private static readonly short[][] DFA115_transition;

        static DFA115()
        {
            // numStates is 1.
            int numStates = DFA115_transitionS.Length;
            DFA115_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA115_transition[i] = DFA.UnpackEncodedString(DFA115_transitionS[i]);
            }
        }

        public DFA115(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 115, passed to PredictByTrial.
            this.decisionNumber = 115;
            this.eot = DFA115_eot;
            this.eof = DFA115_eof;
            this.min = DFA115_min;
            this.max = DFA115_max;
            this.accept = DFA115_accept;
            this.special = DFA115_special;
            this.transition = DFA115_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 115 by trial, with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 117, with static tables shared by all instances.
    /// </summary>
    private class DFA117 : DFA
    {
        private const string DFA117_eotS = "\u0001\uffff";
        private const string DFA117_eofS = "\u0001\uffff";
        private const string DFA117_minS = "\u0001\u0001";
        private const string DFA117_maxS = "\u0001\u0000";
        private const string DFA117_acceptS = "\u0001\uffff";
        private const string DFA117_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row.
        /// </summary>
        private static readonly string[] DFA117_transitionS = { "" };

        private static readonly short[] DFA117_eot = DFA.UnpackEncodedString(DFA117_eotS);
        private static readonly short[] DFA117_eof = DFA.UnpackEncodedString(DFA117_eofS);
        private static readonly char[] DFA117_min = DFA.UnpackEncodedStringToUnsignedChars(DFA117_minS);
        private static readonly char[] DFA117_max = DFA.UnpackEncodedStringToUnsignedChars(DFA117_maxS);
        private static readonly short[] DFA117_accept = DFA.UnpackEncodedString(DFA117_acceptS);
        private static readonly short[] DFA117_special = DFA.UnpackEncodedString(DFA117_specialS);
        private static readonly short[][] DFA117_transition;

        static DFA117()
        {
            int numStates = DFA117_transitionS.Length;
            DFA117_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 117's single row.
                DFA117_transition[i] = DFA.UnpackEncodedString(DFA117_transitionS[i]);
            }
        }

        public DFA117(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 117, forwarded by Predict.
            this.decisionNumber = 117;
            this.eot = DFA117_eot;
            this.eof = DFA117_eof;
            this.min = DFA117_min;
            this.max = DFA117_max;
            this.accept = DFA117_accept;
            this.special = DFA117_special;
            this.transition = DFA117_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// No-op hook for decision 117.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 119 of the lexer.
    /// </summary>
    private class DFA119 : DFA
    {
        private const string DFA119_eotS = "\u0001\uffff";
        private const string DFA119_eofS = "\u0001\uffff";
        private const string DFA119_minS = "\u0001\u0001";
        private const string DFA119_maxS = "\u0001\u0000";
        private const string DFA119_acceptS = "\u0001\uffff";
        private const string DFA119_specialS = "\u0001\uffff";
        /// <summary>
        /// One row for decision 119.
        /// </summary>
        private static readonly string[] DFA119_transitionS = { "" };

        private static readonly short[] DFA119_eot = DFA.UnpackEncodedString(DFA119_eotS);
        private static readonly short[] DFA119_eof = DFA.UnpackEncodedString(DFA119_eofS);
        private static readonly char[] DFA119_min = DFA.UnpackEncodedStringToUnsignedChars(DFA119_minS);
        private static readonly char[] DFA119_max = DFA.UnpackEncodedStringToUnsignedChars(DFA119_maxS);
        private static readonly short[] DFA119_accept = DFA.UnpackEncodedString(DFA119_acceptS);
        private static readonly short[] DFA119_special = DFA.UnpackEncodedString(DFA119_specialS);
        private static readonly short[][] DFA119_transition;

        static DFA119()
        {
            // numStates is read from the packed array, which gives 1.
            int numStates = DFA119_transitionS.Length;
            DFA119_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA119_transition[i] = DFA.UnpackEncodedString(DFA119_transitionS[i]);
            }
        }

        public DFA119(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 119, the number Predict passes.
            this.decisionNumber = 119;
            this.eot = DFA119_eot;
            this.eof = DFA119_eof;
            this.min = DFA119_min;
            this.max = DFA119_max;
            this.accept = DFA119_accept;
            this.special = DFA119_special;
            this.transition = DFA119_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns PredictByTrial's answer for decision 119, with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 121, with the same layout as decision 119.
    /// </summary>
    private class DFA121 : DFA
    {
        private const string DFA121_eotS = "\u0001\uffff";
        private const string DFA121_eofS = "\u0001\uffff";
        private const string DFA121_minS = "\u0001\u0001";
        private const string DFA121_maxS = "\u0001\u0000";
        private const string DFA121_acceptS = "\u0001\uffff";
        private const string DFA121_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row.
        /// </summary>
        private static readonly string[] DFA121_transitionS = { "" };

        private static readonly short[] DFA121_eot = DFA.UnpackEncodedString(DFA121_eotS);
        private static readonly short[] DFA121_eof = DFA.UnpackEncodedString(DFA121_eofS);
        private static readonly char[] DFA121_min = DFA.UnpackEncodedStringToUnsignedChars(DFA121_minS);
        private static readonly char[] DFA121_max = DFA.UnpackEncodedStringToUnsignedChars(DFA121_maxS);
        private static readonly short[] DFA121_accept = DFA.UnpackEncodedString(DFA121_acceptS);
        private static readonly short[] DFA121_special = DFA.UnpackEncodedString(DFA121_specialS);
        private static readonly short[][] DFA121_transition;

        static DFA121()
        {
            int numStates = DFA121_transitionS.Length;
            DFA121_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks the one row.
                DFA121_transition[i] = DFA.UnpackEncodedString(DFA121_transitionS[i]);
            }
        }

        public DFA121(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 121, forwarded by Predict.
            this.decisionNumber = 121;
            this.eot = DFA121_eot;
            this.eof = DFA121_eof;
            this.min = DFA121_min;
            this.max = DFA121_max;
            this.accept = DFA121_accept;
            this.special = DFA121_special;
            this.transition = DFA121_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 121 by trial, bypassing the tables.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 123 of the lexer.
    /// </summary>
    private class DFA123 : DFA
    {
        private const string DFA123_eotS = "\u0001\uffff";
        private const string DFA123_eofS = "\u0001\uffff";
        private const string DFA123_minS = "\u0001\u0001";
        private const string DFA123_maxS = "\u0001\u0000";
        private const string DFA123_acceptS = "\u0001\uffff";
        private const string DFA123_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row for decision 123.
        /// </summary>
        private static readonly string[] DFA123_transitionS = { "" };

        private static readonly short[] DFA123_eot = DFA.UnpackEncodedString(DFA123_eotS);
        private static readonly short[] DFA123_eof = DFA.UnpackEncodedString(DFA123_eofS);
        private static readonly char[] DFA123_min = DFA.UnpackEncodedStringToUnsignedChars(DFA123_minS);
        private static readonly char[] DFA123_max = DFA.UnpackEncodedStringToUnsignedChars(DFA123_maxS);
        private static readonly short[] DFA123_accept = DFA.UnpackEncodedString(DFA123_acceptS);
        private static readonly short[] DFA123_special = DFA.UnpackEncodedString(DFA123_specialS);
        private static readonly short[][] DFA123_transition;

        /// <summary>
        /// Type initializer that builds decision 123's transition rows.
        /// </summary>
        static DFA123()
        {
            int numStates = DFA123_transitionS.Length;
            DFA123_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA123_transition[i] = DFA.UnpackEncodedString(DFA123_transitionS[i]);
            }
        }

        public DFA123(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 123, passed to PredictByTrial.
            this.decisionNumber = 123;
            this.eot = DFA123_eot;
            this.eof = DFA123_eof;
            this.min = DFA123_min;
            this.max = DFA123_max;
            this.accept = DFA123_accept;
            this.special = DFA123_special;
            this.transition = DFA123_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Nothing is reported for decision 123.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 125, with shared tables and trial prediction.
    /// </summary>
    private class DFA125 : DFA
    {
        private const string DFA125_eotS = "\u0001\uffff";
        private const string DFA125_eofS = "\u0001\uffff";
        private const string DFA125_minS = "\u0001\u0001";
        private const string DFA125_maxS = "\u0001\u0000";
        private const string DFA125_acceptS = "\u0001\uffff";
        private const string DFA125_specialS = "\u0001\uffff";
        /// <summary>
        /// A single transition string.
        /// </summary>
        private static readonly string[] DFA125_transitionS = { "" };

        private static readonly short[] DFA125_eot = DFA.UnpackEncodedString(DFA125_eotS);
        private static readonly short[] DFA125_eof = DFA.UnpackEncodedString(DFA125_eofS);
        private static readonly char[] DFA125_min = DFA.UnpackEncodedStringToUnsignedChars(DFA125_minS);
        private static readonly char[] DFA125_max = DFA.UnpackEncodedStringToUnsignedChars(DFA125_maxS);
        private static readonly short[] DFA125_accept = DFA.UnpackEncodedString(DFA125_acceptS);
        private static readonly short[] DFA125_special = DFA.UnpackEncodedString(DFA125_specialS);
        private static readonly short[][] DFA125_transition;

        static DFA125()
        {
            // numStates is 1.
            int numStates = DFA125_transitionS.Length;
            DFA125_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA125_transition[i] = DFA.UnpackEncodedString(DFA125_transitionS[i]);
            }
        }

        public DFA125(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 125, forwarded by Predict.
            this.decisionNumber = 125;
            this.eot = DFA125_eot;
            this.eof = DFA125_eof;
            this.min = DFA125_min;
            this.max = DFA125_max;
            this.accept = DFA125_accept;
            this.special = DFA125_special;
            this.transition = DFA125_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Asks PredictByTrial for decision 125's alternative, with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 128 of the lexer.
    /// </summary>
    private class DFA128 : DFA
    {
        private const string DFA128_eotS = "\u0001\uffff";
        private const string DFA128_eofS = "\u0001\uffff";
        private const string DFA128_minS = "\u0001\u0001";
        private const string DFA128_maxS = "\u0001\u0000";
        private const string DFA128_acceptS = "\u0001\uffff";
        private const string DFA128_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row for decision 128.
        /// </summary>
        private static readonly string[] DFA128_transitionS = { "" };

        private static readonly short[] DFA128_eot = DFA.UnpackEncodedString(DFA128_eotS);
        private static readonly short[] DFA128_eof = DFA.UnpackEncodedString(DFA128_eofS);
        private static readonly char[] DFA128_min = DFA.UnpackEncodedStringToUnsignedChars(DFA128_minS);
        private static readonly char[] DFA128_max = DFA.UnpackEncodedStringToUnsignedChars(DFA128_maxS);
        private static readonly short[] DFA128_accept = DFA.UnpackEncodedString(DFA128_acceptS);
        private static readonly short[] DFA128_special = DFA.UnpackEncodedString(DFA128_specialS);
        private static readonly short[][] DFA128_transition;

        static DFA128()
        {
            int numStates = DFA128_transitionS.Length;
            DFA128_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 128's only row.
                DFA128_transition[i] = DFA.UnpackEncodedString(DFA128_transitionS[i]);
            }
        }

        public DFA128(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 128, the value Predict uses.
            this.decisionNumber = 128;
            this.eot = DFA128_eot;
            this.eof = DFA128_eof;
            this.min = DFA128_min;
            this.max = DFA128_max;
            this.accept = DFA128_accept;
            this.special = DFA128_special;
            this.transition = DFA128_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Empty error hook for decision 128.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 130, wired like decision 128.
    /// </summary>
    private class DFA130 : DFA
    {
        private const string DFA130_eotS = "\u0001\uffff";
        private const string DFA130_eofS = "\u0001\uffff";
        private const string DFA130_minS = "\u0001\u0001";
        private const string DFA130_maxS = "\u0001\u0000";
        private const string DFA130_acceptS = "\u0001\uffff";
        private const string DFA130_specialS = "\u0001\uffff";
        /// <summary>
        /// A single-entry row source.
        /// </summary>
        private static readonly string[] DFA130_transitionS = { "" };

        private static readonly short[] DFA130_eot = DFA.UnpackEncodedString(DFA130_eotS);
        private static readonly short[] DFA130_eof = DFA.UnpackEncodedString(DFA130_eofS);
        private static readonly char[] DFA130_min = DFA.UnpackEncodedStringToUnsignedChars(DFA130_minS);
        private static readonly char[] DFA130_max = DFA.UnpackEncodedStringToUnsignedChars(DFA130_maxS);
        private static readonly short[] DFA130_accept = DFA.UnpackEncodedString(DFA130_acceptS);
        private static readonly short[] DFA130_special = DFA.UnpackEncodedString(DFA130_specialS);
        private static readonly short[][] DFA130_transition;

        static DFA130()
        {
            // The outer table size is 1.
            int numStates = DFA130_transitionS.Length;
            DFA130_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA130_transition[i] = DFA.UnpackEncodedString(DFA130_transitionS[i]);
            }
        }

        public DFA130(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 130, passed to PredictByTrial.
            this.decisionNumber = 130;
            this.eot = DFA130_eot;
            this.eof = DFA130_eof;
            this.min = DFA130_min;
            this.max = DFA130_max;
            this.accept = DFA130_accept;
            this.special = DFA130_special;
            this.transition = DFA130_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 130 by trial, passing 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 132 of the lexer.
    /// </summary>
    private class DFA132 : DFA
    {
        private const string DFA132_eotS = "\u0001\uffff";
        private const string DFA132_eofS = "\u0001\uffff";
        private const string DFA132_minS = "\u0001\u0001";
        private const string DFA132_maxS = "\u0001\u0000";
        private const string DFA132_acceptS = "\u0001\uffff";
        private const string DFA132_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row.
        /// </summary>
        private static readonly string[] DFA132_transitionS = { "" };

        private static readonly short[] DFA132_eot = DFA.UnpackEncodedString(DFA132_eotS);
        private static readonly short[] DFA132_eof = DFA.UnpackEncodedString(DFA132_eofS);
        private static readonly char[] DFA132_min = DFA.UnpackEncodedStringToUnsignedChars(DFA132_minS);
        private static readonly char[] DFA132_max = DFA.UnpackEncodedStringToUnsignedChars(DFA132_maxS);
        private static readonly short[] DFA132_accept = DFA.UnpackEncodedString(DFA132_acceptS);
        private static readonly short[] DFA132_special = DFA.UnpackEncodedString(DFA132_specialS);
        private static readonly short[][] DFA132_transition;

        static DFA132()
        {
            int numStates = DFA132_transitionS.Length;
            DFA132_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks row 0 for decision 132.
                DFA132_transition[i] = DFA.UnpackEncodedString(DFA132_transitionS[i]);
            }
        }

        public DFA132(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 132, forwarded by Predict.
            this.decisionNumber = 132;
            this.eot = DFA132_eot;
            this.eof = DFA132_eof;
            this.min = DFA132_min;
            this.max = DFA132_max;
            this.accept = DFA132_accept;
            this.special = DFA132_special;
            this.transition = DFA132_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns PredictByTrial's result for decision 132.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 134, with static tables and trial prediction.
    /// </summary>
    private class DFA134 : DFA
    {
        private const string DFA134_eotS = "\u0001\uffff";
        private const string DFA134_eofS = "\u0001\uffff";
        private const string DFA134_minS = "\u0001\u0001";
        private const string DFA134_maxS = "\u0001\u0000";
        private const string DFA134_acceptS = "\u0001\uffff";
        private const string DFA134_specialS = "\u0001\uffff";
        /// <summary>
        /// One row for decision 134.
        /// </summary>
        private static readonly string[] DFA134_transitionS = { "" };

        private static readonly short[] DFA134_eot = DFA.UnpackEncodedString(DFA134_eotS);
        private static readonly short[] DFA134_eof = DFA.UnpackEncodedString(DFA134_eofS);
        private static readonly char[] DFA134_min = DFA.UnpackEncodedStringToUnsignedChars(DFA134_minS);
        private static readonly char[] DFA134_max = DFA.UnpackEncodedStringToUnsignedChars(DFA134_maxS);
        private static readonly short[] DFA134_accept = DFA.UnpackEncodedString(DFA134_acceptS);
        private static readonly short[] DFA134_special = DFA.UnpackEncodedString(DFA134_specialS);
        private static readonly short[][] DFA134_transition;

        /// <summary>
        /// Runs once per type and builds DFA134_transition.
        /// </summary>
        static DFA134()
        {
            int numStates = DFA134_transitionS.Length;
            DFA134_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA134_transition[i] = DFA.UnpackEncodedString(DFA134_transitionS[i]);
            }
        }

        public DFA134(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 134, the number Predict passes.
            this.decisionNumber = 134;
            this.eot = DFA134_eot;
            this.eof = DFA134_eof;
            this.min = DFA134_min;
            this.max = DFA134_max;
            this.accept = DFA134_accept;
            this.special = DFA134_special;
            this.transition = DFA134_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// No-op hook for decision 134.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 136 of the lexer.
    /// </summary>
    private class DFA136 : DFA
    {
        private const string DFA136_eotS = "\u0001\uffff";
        private const string DFA136_eofS = "\u0001\uffff";
        private const string DFA136_minS = "\u0001\u0001";
        private const string DFA136_maxS = "\u0001\u0000";
        private const string DFA136_acceptS = "\u0001\uffff";
        private const string DFA136_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row.
        /// </summary>
        private static readonly string[] DFA136_transitionS = { "" };

        private static readonly short[] DFA136_eot = DFA.UnpackEncodedString(DFA136_eotS);
        private static readonly short[] DFA136_eof = DFA.UnpackEncodedString(DFA136_eofS);
        private static readonly char[] DFA136_min = DFA.UnpackEncodedStringToUnsignedChars(DFA136_minS);
        private static readonly char[] DFA136_max = DFA.UnpackEncodedStringToUnsignedChars(DFA136_maxS);
        private static readonly short[] DFA136_accept = DFA.UnpackEncodedString(DFA136_acceptS);
        private static readonly short[] DFA136_special = DFA.UnpackEncodedString(DFA136_specialS);
        private static readonly short[][] DFA136_transition;

        static DFA136()
        {
            // numStates is 1 for decision 136.
            int numStates = DFA136_transitionS.Length;
            DFA136_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA136_transition[i] = DFA.UnpackEncodedString(DFA136_transitionS[i]);
            }
        }

        public DFA136(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 136, passed to PredictByTrial.
            this.decisionNumber = 136;
            this.eot = DFA136_eot;
            this.eof = DFA136_eof;
            this.min = DFA136_min;
            this.max = DFA136_max;
            this.accept = DFA136_accept;
            this.special = DFA136_special;
            this.transition = DFA136_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 136 by trial, with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 139, with the same layout as decision 136.
    /// </summary>
    private class DFA139 : DFA
    {
        private const string DFA139_eotS = "\u0001\uffff";
        private const string DFA139_eofS = "\u0001\uffff";
        private const string DFA139_minS = "\u0001\u0001";
        private const string DFA139_maxS = "\u0001\u0000";
        private const string DFA139_acceptS = "\u0001\uffff";
        private const string DFA139_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed transition string.
        /// </summary>
        private static readonly string[] DFA139_transitionS = { "" };

        private static readonly short[] DFA139_eot = DFA.UnpackEncodedString(DFA139_eotS);
        private static readonly short[] DFA139_eof = DFA.UnpackEncodedString(DFA139_eofS);
        private static readonly char[] DFA139_min = DFA.UnpackEncodedStringToUnsignedChars(DFA139_minS);
        private static readonly char[] DFA139_max = DFA.UnpackEncodedStringToUnsignedChars(DFA139_maxS);
        private static readonly short[] DFA139_accept = DFA.UnpackEncodedString(DFA139_acceptS);
        private static readonly short[] DFA139_special = DFA.UnpackEncodedString(DFA139_specialS);
        private static readonly short[][] DFA139_transition;

        static DFA139()
        {
            int numStates = DFA139_transitionS.Length;
            DFA139_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 139's single row.
                DFA139_transition[i] = DFA.UnpackEncodedString(DFA139_transitionS[i]);
            }
        }

        public DFA139(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 139, forwarded by Predict.
            this.decisionNumber = 139;
            this.eot = DFA139_eot;
            this.eof = DFA139_eof;
            this.min = DFA139_min;
            this.max = DFA139_max;
            this.accept = DFA139_accept;
            this.special = DFA139_special;
            this.transition = DFA139_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Asks PredictByTrial to choose decision 139's alternative.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 141 of the lexer.
    /// </summary>
    private class DFA141 : DFA
    {
        private const string DFA141_eotS = "\u0001\uffff";
        private const string DFA141_eofS = "\u0001\uffff";
        private const string DFA141_minS = "\u0001\u0001";
        private const string DFA141_maxS = "\u0001\u0000";
        private const string DFA141_acceptS = "\u0001\uffff";
        private const string DFA141_specialS = "\u0001\uffff";
        /// <summary>
        /// One row for decision 141.
        /// </summary>
        private static readonly string[] DFA141_transitionS = { "" };

        private static readonly short[] DFA141_eot = DFA.UnpackEncodedString(DFA141_eotS);
        private static readonly short[] DFA141_eof = DFA.UnpackEncodedString(DFA141_eofS);
        private static readonly char[] DFA141_min = DFA.UnpackEncodedStringToUnsignedChars(DFA141_minS);
        private static readonly char[] DFA141_max = DFA.UnpackEncodedStringToUnsignedChars(DFA141_maxS);
        private static readonly short[] DFA141_accept = DFA.UnpackEncodedString(DFA141_acceptS);
        private static readonly short[] DFA141_special = DFA.UnpackEncodedString(DFA141_specialS);
        private static readonly short[][] DFA141_transition;

        static DFA141()
        {
            // Read from the packed array's Length, which is 1.
            int numStates = DFA141_transitionS.Length;
            DFA141_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA141_transition[i] = DFA.UnpackEncodedString(DFA141_transitionS[i]);
            }
        }

        public DFA141(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 141, the value Predict uses.
            this.decisionNumber = 141;
            this.eot = DFA141_eot;
            this.eof = DFA141_eof;
            this.min = DFA141_min;
            this.max = DFA141_max;
            this.accept = DFA141_accept;
            this.special = DFA141_special;
            this.transition = DFA141_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Nothing is reported for decision 141.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 143, with shared tables and trial prediction.
    /// </summary>
    private class DFA143 : DFA
    {
        private const string DFA143_eotS = "\u0001\uffff";
        private const string DFA143_eofS = "\u0001\uffff";
        private const string DFA143_minS = "\u0001\u0001";
        private const string DFA143_maxS = "\u0001\u0000";
        private const string DFA143_acceptS = "\u0001\uffff";
        private const string DFA143_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row.
        /// </summary>
        private static readonly string[] DFA143_transitionS = { "" };

        private static readonly short[] DFA143_eot = DFA.UnpackEncodedString(DFA143_eotS);
        private static readonly short[] DFA143_eof = DFA.UnpackEncodedString(DFA143_eofS);
        private static readonly char[] DFA143_min = DFA.UnpackEncodedStringToUnsignedChars(DFA143_minS);
        private static readonly char[] DFA143_max = DFA.UnpackEncodedStringToUnsignedChars(DFA143_maxS);
        private static readonly short[] DFA143_accept = DFA.UnpackEncodedString(DFA143_acceptS);
        private static readonly short[] DFA143_special = DFA.UnpackEncodedString(DFA143_specialS);
        private static readonly short[][] DFA143_transition;

        static DFA143()
        {
            int numStates = DFA143_transitionS.Length;
            DFA143_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks the one row of decision 143.
                DFA143_transition[i] = DFA.UnpackEncodedString(DFA143_transitionS[i]);
            }
        }

        public DFA143(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 143, passed to PredictByTrial.
            this.decisionNumber = 143;
            this.eot = DFA143_eot;
            this.eof = DFA143_eof;
            this.min = DFA143_min;
            this.max = DFA143_max;
            this.accept = DFA143_accept;
            this.special = DFA143_special;
            this.transition = DFA143_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 143 by trial, with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 145 of the lexer.
    /// </summary>
    private class DFA145 : DFA
    {
        private const string DFA145_eotS = "\u0001\uffff";
        private const string DFA145_eofS = "\u0001\uffff";
        private const string DFA145_minS = "\u0001\u0001";
        private const string DFA145_maxS = "\u0001\u0000";
        private const string DFA145_acceptS = "\u0001\uffff";
        private const string DFA145_specialS = "\u0001\uffff";
        /// <summary>
        /// One-row transition source.
        /// </summary>
        private static readonly string[] DFA145_transitionS = { "" };

        private static readonly short[] DFA145_eot = DFA.UnpackEncodedString(DFA145_eotS);
        private static readonly short[] DFA145_eof = DFA.UnpackEncodedString(DFA145_eofS);
        private static readonly char[] DFA145_min = DFA.UnpackEncodedStringToUnsignedChars(DFA145_minS);
        private static readonly char[] DFA145_max = DFA.UnpackEncodedStringToUnsignedChars(DFA145_maxS);
        private static readonly short[] DFA145_accept = DFA.UnpackEncodedString(DFA145_acceptS);
        private static readonly short[] DFA145_special = DFA.UnpackEncodedString(DFA145_specialS);
        private static readonly short[][] DFA145_transition;

        /// <summary>
        /// Type initializer for decision 145; it runs after the field initializers.
        /// </summary>
        static DFA145()
        {
            int numStates = DFA145_transitionS.Length;
            DFA145_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA145_transition[i] = DFA.UnpackEncodedString(DFA145_transitionS[i]);
            }
        }

        public DFA145(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 145, forwarded by Predict.
            this.decisionNumber = 145;
            this.eot = DFA145_eot;
            this.eof = DFA145_eof;
            this.min = DFA145_min;
            this.max = DFA145_max;
            this.accept = DFA145_accept;
            this.special = DFA145_special;
            this.transition = DFA145_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Empty hook for decision 145.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 148, wired like decision 145.
    /// </summary>
    private class DFA148 : DFA
    {
        private const string DFA148_eotS = "\u0001\uffff";
        private const string DFA148_eofS = "\u0001\uffff";
        private const string DFA148_minS = "\u0001\u0001";
        private const string DFA148_maxS = "\u0001\u0000";
        private const string DFA148_acceptS = "\u0001\uffff";
        private const string DFA148_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row for decision 148.
        /// </summary>
        private static readonly string[] DFA148_transitionS = { "" };

        private static readonly short[] DFA148_eot = DFA.UnpackEncodedString(DFA148_eotS);
        private static readonly short[] DFA148_eof = DFA.UnpackEncodedString(DFA148_eofS);
        private static readonly char[] DFA148_min = DFA.UnpackEncodedStringToUnsignedChars(DFA148_minS);
        private static readonly char[] DFA148_max = DFA.UnpackEncodedStringToUnsignedChars(DFA148_maxS);
        private static readonly short[] DFA148_accept = DFA.UnpackEncodedString(DFA148_acceptS);
        private static readonly short[] DFA148_special = DFA.UnpackEncodedString(DFA148_specialS);
        private static readonly short[][] DFA148_transition;

        static DFA148()
        {
            // numStates is 1.
            int numStates = DFA148_transitionS.Length;
            DFA148_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA148_transition[i] = DFA.UnpackEncodedString(DFA148_transitionS[i]);
            }
        }

        public DFA148(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 148, the number Predict passes.
            this.decisionNumber = 148;
            this.eot = DFA148_eot;
            this.eof = DFA148_eof;
            this.min = DFA148_min;
            this.max = DFA148_max;
            this.accept = DFA148_accept;
            this.special = DFA148_special;
            this.transition = DFA148_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns PredictByTrial's answer for decision 148, with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 150 of the lexer.
    /// </summary>
    private class DFA150 : DFA
    {
        private const string DFA150_eotS = "\u0001\uffff";
        private const string DFA150_eofS = "\u0001\uffff";
        private const string DFA150_minS = "\u0001\u0001";
        private const string DFA150_maxS = "\u0001\u0000";
        private const string DFA150_acceptS = "\u0001\uffff";
        private const string DFA150_specialS = "\u0001\uffff";
        /// <summary>
        /// One packed row.
        /// </summary>
        private static readonly string[] DFA150_transitionS = { "" };

        private static readonly short[] DFA150_eot = DFA.UnpackEncodedString(DFA150_eotS);
        private static readonly short[] DFA150_eof = DFA.UnpackEncodedString(DFA150_eofS);
        private static readonly char[] DFA150_min = DFA.UnpackEncodedStringToUnsignedChars(DFA150_minS);
        private static readonly char[] DFA150_max = DFA.UnpackEncodedStringToUnsignedChars(DFA150_maxS);
        private static readonly short[] DFA150_accept = DFA.UnpackEncodedString(DFA150_acceptS);
        private static readonly short[] DFA150_special = DFA.UnpackEncodedString(DFA150_specialS);
        private static readonly short[][] DFA150_transition;

        static DFA150()
        {
            int numStates = DFA150_transitionS.Length;
            DFA150_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 150's only row.
                DFA150_transition[i] = DFA.UnpackEncodedString(DFA150_transitionS[i]);
            }
        }

        public DFA150(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 150, passed to PredictByTrial.
            this.decisionNumber = 150;
            this.eot = DFA150_eot;
            this.eof = DFA150_eof;
            this.min = DFA150_min;
            this.max = DFA150_max;
            this.accept = DFA150_accept;
            this.special = DFA150_special;
            this.transition = DFA150_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Predicts decision 150 by trial, bypassing the tables.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// Decision 152, the last in this set, built the same way as the rest: shared static tables,
    /// constructor wiring, and a Predict that hands off to PredictByTrial.
    /// </summary>
    private class DFA152 : DFA
    {
        private const string DFA152_eotS = "\u0001\uffff";
        private const string DFA152_eofS = "\u0001\uffff";
        private const string DFA152_minS = "\u0001\u0001";
        private const string DFA152_maxS = "\u0001\u0000";
        private const string DFA152_acceptS = "\u0001\uffff";
        private const string DFA152_specialS = "\u0001\uffff";
        /// <summary>
        /// A single packed row, so the static constructor builds one row.
        /// </summary>
        private static readonly string[] DFA152_transitionS = { "" };

        private static readonly short[] DFA152_eot = DFA.UnpackEncodedString(DFA152_eotS);
        private static readonly short[] DFA152_eof = DFA.UnpackEncodedString(DFA152_eofS);
        private static readonly char[] DFA152_min = DFA.UnpackEncodedStringToUnsignedChars(DFA152_minS);
        private static readonly char[] DFA152_max = DFA.UnpackEncodedStringToUnsignedChars(DFA152_maxS);
        private static readonly short[] DFA152_accept = DFA.UnpackEncodedString(DFA152_acceptS);
        private static readonly short[] DFA152_special = DFA.UnpackEncodedString(DFA152_specialS);
        private static readonly short[][] DFA152_transition;

        static DFA152()
        {
            int numStates = DFA152_transitionS.Length;
            DFA152_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                // Unpacks decision 152's single row.
                DFA152_transition[i] = DFA.UnpackEncodedString(DFA152_transitionS[i]);
            }
        }

        public DFA152(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            // Decision 152, forwarded by Predict; it must match the decision this class serves.
            this.decisionNumber = 152;
            this.eot = DFA152_eot;
            this.eof = DFA152_eof;
            this.min = DFA152_min;
            this.max = DFA152_max;
            this.accept = DFA152_accept;
            this.special = DFA152_special;
            this.transition = DFA152_transition;
        }

        public override string Description
        {
            get { return ""; }
        }

        /// <summary>
        /// Casts the recognizer to STgrammarLexer and returns PredictByTrial's choice for decision
        /// 152, with 2.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Empty, so no-viable-alternative reports for decision 152 have no effect here.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

}
}
