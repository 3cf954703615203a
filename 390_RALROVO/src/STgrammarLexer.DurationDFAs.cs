/*
 * Decision objects for the lexer's duration rules. Each one covers an optional unit, a number
 * choice, or the main duration alternative, and each is described by its grammar fragment in
 * Description. Every class turns its encoded table strings into static arrays once, in its static
 * constructor. Each instance constructor copies those shared arrays into the DFA base fields,
 * along with a fixed decision number. Predict does not walk these tables but passes the decision
 * to the owning STgrammarLexer's PredictByTrial with the number of alternatives. Error is left
 * empty in every class, so a NoViableAltException given to it produces no report.
 */
#pragma warning disable 168, 219
#pragma warning disable 162


using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarLexer : Lexer
{
    #region DFA
    private partial class DFA79 : DFA
    {
        /// <summary>
        /// A static constructor runs once per class before first use, so all instances share one
        /// set of unpacked arrays, and the loop below runs only once.
        /// </summary>
        static DFA79()
        {
            // Each element is one state's encoded transition row. The array length, 13 here, fixes
            // the number of states.
            DFA79_transitionS = new string[] { "", "\n\u0002", "", "", "", "", "", "", "", "", "", "", "" };

            DFA79_eot = DFA.UnpackEncodedString(DFA79_eotS);
            DFA79_eof = DFA.UnpackEncodedString(DFA79_eofS);
            DFA79_min = DFA.UnpackEncodedStringToUnsignedChars(DFA79_minS);
            DFA79_max = DFA.UnpackEncodedStringToUnsignedChars(DFA79_maxS);
            DFA79_accept = DFA.UnpackEncodedString(DFA79_acceptS);
            DFA79_special = DFA.UnpackEncodedString(DFA79_specialS);
            // numStates comes from the row count, so with 13 strings the jagged array gets 13
            // rows. Each row is unpacked separately and may be empty.
            int numStates = DFA79_transitionS.Length;
            DFA79_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA79_transition[i] = DFA.UnpackEncodedString(DFA79_transitionS[i]);
            }
        }

        /// <summary>
        /// Only references are assigned, so every instance points at the same static arrays. None
        /// of them may be changed through an instance.
        /// </summary>
        public DFA79(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 79;
            this.eot = DFA79_eot;
            this.eof = DFA79_eof;
            this.min = DFA79_min;
            this.max = DFA79_max;
            this.accept = DFA79_accept;
            this.special = DFA79_special;
            this.transition = DFA79_transition;
        }

        /// <summary>
        /// This is the grammar fragment text for the decision. The trailing '?' marks an optional
        /// group, which is why Predict passes two alternatives: present or absent.
        /// </summary>
        public override string Description
        {
            get { return "1504:4: ( ( '_' )? MICROSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )?"; }
        }

        /// <summary>
        /// The cast requires the recognizer to be an STgrammarLexer. Any other BaseRecognizer would
        /// make this throw InvalidCastException.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Left empty, so no message is produced here when prediction fails. Any handling has to
        /// come from the caller.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// DFA81 is the optional nanoseconds step that follows the microseconds step of DFA79. It has
    /// the same 13-state layout.
    /// </summary>
    private class DFA81 : DFA
    {
        /// <summary>
        /// These constants are the encoded inputs that the static constructor unpacks. The empty
        /// ones unpack to the tables for eot, min, max and accept.
        /// </summary>
        private const string DFA81_eotS = "";
        private const string DFA81_eofS = "\r\uffff";
        private const string DFA81_minS = "";
        private const string DFA81_maxS = "";
        private const string DFA81_acceptS = "";
        private const string DFA81_specialS = "\r\uffff}>";
        /// <summary>
        /// The transition strings are assigned in the static constructor and not inline, because
        /// each row is unpacked in a loop.
        /// </summary>
        private static readonly string[] DFA81_transitionS;

        /// <summary>
        /// These are the readonly targets of the unpacking. They can be assigned only in the static
        /// constructor, which makes them fixed for the life of the class.
        /// </summary>
        private static readonly short[] DFA81_eot;
        private static readonly short[] DFA81_eof;
        private static readonly char[] DFA81_min;
        private static readonly char[] DFA81_max;
        private static readonly short[] DFA81_accept;
        private static readonly short[] DFA81_special;
        private static readonly short[][] DFA81_transition;


        /// <summary>
        /// The unpacking order matters only in that every array must be filled before any instance
        /// constructor reads it, which the static constructor guarantees.
        /// </summary>
        static DFA81()
        {
            // There are 13 rows, and only row 1 holds data. This is the same layout as DFA79 and
            // DFA86.
            DFA81_transitionS = new string[] { "", "\n\u0002", "", "", "", "", "", "", "", "", "", "", "" };

            DFA81_eot = DFA.UnpackEncodedString(DFA81_eotS);
            DFA81_eof = DFA.UnpackEncodedString(DFA81_eofS);
            DFA81_min = DFA.UnpackEncodedStringToUnsignedChars(DFA81_minS);
            DFA81_max = DFA.UnpackEncodedStringToUnsignedChars(DFA81_maxS);
            DFA81_accept = DFA.UnpackEncodedString(DFA81_acceptS);
            DFA81_special = DFA.UnpackEncodedString(DFA81_specialS);
            int numStates = DFA81_transitionS.Length;
            DFA81_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA81_transition[i] = DFA.UnpackEncodedString(DFA81_transitionS[i]);
            }
        }

        /// <summary>
        /// The decision number 81 is stored on the base DFA object with the tables and is passed to
        /// PredictByTrial.
        /// </summary>
        public DFA81(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 81;
            this.eot = DFA81_eot;
            this.eof = DFA81_eof;
            this.min = DFA81_min;
            this.max = DFA81_max;
            this.accept = DFA81_accept;
            this.special = DFA81_special;
            this.transition = DFA81_transition;
        }

        /// <summary>
        /// This is the optional nanoseconds group after microseconds in the fragment text.
        /// </summary>
        public override string Description
        {
            get { return "1505:4: ( ( '_' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )?"; }
        }

        /// <summary>
        /// Two alternatives, because the optional group is either taken or skipped.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        /// <summary>
        /// Failures are ignored here, as in every decision class in this set.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// DFA83 chooses between a fixed-point number and an integer number. This is a two-way choice,
    /// not an optional group, but it still has two alternatives.
    /// </summary>
    private class DFA83 : DFA
    {
        private const string DFA83_eotS = "";
        private const string DFA83_eofS = "\a\uffff";
        private const string DFA83_minS = "";
        private const string DFA83_maxS = "";
        private const string DFA83_acceptS = "";
        private const string DFA83_specialS = "\a\uffff}>";
        private static readonly string[] DFA83_transitionS;

        private static readonly short[] DFA83_eot;
        private static readonly short[] DFA83_eof;
        private static readonly char[] DFA83_min;
        private static readonly char[] DFA83_max;
        private static readonly short[] DFA83_accept;
        private static readonly short[] DFA83_special;
        private static readonly short[][] DFA83_transition;


        static DFA83()
        {
            // There are seven rows, so numStates is 7, and only the first row holds data.
            DFA83_transitionS = new string[] { "\n\u0001", "", "", "", "", "", "" };

            DFA83_eot = DFA.UnpackEncodedString(DFA83_eotS);
            DFA83_eof = DFA.UnpackEncodedString(DFA83_eofS);
            DFA83_min = DFA.UnpackEncodedStringToUnsignedChars(DFA83_minS);
            DFA83_max = DFA.UnpackEncodedStringToUnsignedChars(DFA83_maxS);
            DFA83_accept = DFA.UnpackEncodedString(DFA83_acceptS);
            DFA83_special = DFA.UnpackEncodedString(DFA83_specialS);
            int numStates = DFA83_transitionS.Length;
            DFA83_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA83_transition[i] = DFA.UnpackEncodedString(DFA83_transitionS[i]);
            }
        }

        /// <summary>
        /// The same copying pattern applies, with decision number 83.
        /// </summary>
        public DFA83(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 83;
            this.eot = DFA83_eot;
            this.eof = DFA83_eof;
            this.min = DFA83_min;
            this.max = DFA83_max;
            this.accept = DFA83_accept;
            this.special = DFA83_special;
            this.transition = DFA83_transition;
        }

        public override string Description
        {
            // The fragment offers FIXEDPOINTNUMBER or INTEGERNUMBER, and both fill d by ref.
            get { return "1506:10: ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] )"; }
        }

        /// <summary>
        /// The alternative count 2 matches the two number forms named in Description.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// DFA86 is another optional nanoseconds decision, kept as a separate class because its
    /// decision number and position differ from DFA81.
    /// </summary>
    private class DFA86 : DFA
    {
        private const string DFA86_eotS = "";
        private const string DFA86_eofS = "\r\uffff";
        private const string DFA86_minS = "";
        private const string DFA86_maxS = "";
        private const string DFA86_acceptS = "";
        private const string DFA86_specialS = "\r\uffff}>";
        private static readonly string[] DFA86_transitionS;

        private static readonly short[] DFA86_eot;
        private static readonly short[] DFA86_eof;
        private static readonly char[] DFA86_min;
        private static readonly char[] DFA86_max;
        private static readonly short[] DFA86_accept;
        private static readonly short[] DFA86_special;
        private static readonly short[][] DFA86_transition;


        static DFA86()
        {
            // The 13-row table has the same shape as DFA79 and DFA81.
            DFA86_transitionS = new string[] { "", "\n\u0002", "", "", "", "", "", "", "", "", "", "", "" };

            DFA86_eot = DFA.UnpackEncodedString(DFA86_eotS);
            DFA86_eof = DFA.UnpackEncodedString(DFA86_eofS);
            DFA86_min = DFA.UnpackEncodedStringToUnsignedChars(DFA86_minS);
            DFA86_max = DFA.UnpackEncodedStringToUnsignedChars(DFA86_maxS);
            DFA86_accept = DFA.UnpackEncodedString(DFA86_acceptS);
            DFA86_special = DFA.UnpackEncodedString(DFA86_specialS);
            int numStates = DFA86_transitionS.Length;
            DFA86_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA86_transition[i] = DFA.UnpackEncodedString(DFA86_transitionS[i]);
            }
        }

        public DFA86(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 86;
            this.eot = DFA86_eot;
            this.eof = DFA86_eof;
            this.min = DFA86_min;
            this.max = DFA86_max;
            this.accept = DFA86_accept;
            this.special = DFA86_special;
            this.transition = DFA86_transition;
        }

        public override string Description
        {
            // The fragment is identical to DFA81's, but it sits at a different position, so it has
            // its own decision number.
            get { return "1509:4: ( ( '_' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )?"; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// DFA88 is the fixed-point or integer choice at a later position than DFA83. It has an
    /// identical seven-row layout.
    /// </summary>
    private class DFA88 : DFA
    {
        private const string DFA88_eotS = "";
        private const string DFA88_eofS = "\a\uffff";
        private const string DFA88_minS = "";
        private const string DFA88_maxS = "";
        private const string DFA88_acceptS = "";
        private const string DFA88_specialS = "\a\uffff}>";
        private static readonly string[] DFA88_transitionS;

        private static readonly short[] DFA88_eot;
        private static readonly short[] DFA88_eof;
        private static readonly char[] DFA88_min;
        private static readonly char[] DFA88_max;
        private static readonly short[] DFA88_accept;
        private static readonly short[] DFA88_special;
        private static readonly short[][] DFA88_transition;


        static DFA88()
        {
            // There are seven rows, with data only in row 0.
            DFA88_transitionS = new string[] { "\n\u0001", "", "", "", "", "", "" };

            DFA88_eot = DFA.UnpackEncodedString(DFA88_eotS);
            DFA88_eof = DFA.UnpackEncodedString(DFA88_eofS);
            DFA88_min = DFA.UnpackEncodedStringToUnsignedChars(DFA88_minS);
            DFA88_max = DFA.UnpackEncodedStringToUnsignedChars(DFA88_maxS);
            DFA88_accept = DFA.UnpackEncodedString(DFA88_acceptS);
            DFA88_special = DFA.UnpackEncodedString(DFA88_specialS);
            int numStates = DFA88_transitionS.Length;
            DFA88_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA88_transition[i] = DFA.UnpackEncodedString(DFA88_transitionS[i]);
            }
        }

        public DFA88(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 88;
            this.eot = DFA88_eot;
            this.eof = DFA88_eof;
            this.min = DFA88_min;
            this.max = DFA88_max;
            this.accept = DFA88_accept;
            this.special = DFA88_special;
            this.transition = DFA88_transition;
        }

        public override string Description
        {
            // This is the same two-way number choice as DFA83.
            get { return "1510:10: ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] )"; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// DFA90 is a third number-form decision, at yet another position in the duration rules.
    /// </summary>
    private class DFA90 : DFA
    {
        private const string DFA90_eotS = "";
        private const string DFA90_eofS = "\a\uffff";
        private const string DFA90_minS = "";
        private const string DFA90_maxS = "";
        private const string DFA90_acceptS = "";
        private const string DFA90_specialS = "\a\uffff}>";
        private static readonly string[] DFA90_transitionS;

        private static readonly short[] DFA90_eot;
        private static readonly short[] DFA90_eof;
        private static readonly char[] DFA90_min;
        private static readonly char[] DFA90_max;
        private static readonly short[] DFA90_accept;
        private static readonly short[] DFA90_special;
        private static readonly short[][] DFA90_transition;


        static DFA90()
        {
            DFA90_transitionS = new string[] { "\n\u0001", "", "", "", "", "", "" };

            DFA90_eot = DFA.UnpackEncodedString(DFA90_eotS);
            DFA90_eof = DFA.UnpackEncodedString(DFA90_eofS);
            DFA90_min = DFA.UnpackEncodedStringToUnsignedChars(DFA90_minS);
            DFA90_max = DFA.UnpackEncodedStringToUnsignedChars(DFA90_maxS);
            DFA90_accept = DFA.UnpackEncodedString(DFA90_acceptS);
            DFA90_special = DFA.UnpackEncodedString(DFA90_specialS);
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
            // Both alternatives fill only d.
            get { return "1514:4: ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] )"; }
        }

        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 2, input);

        public override void Error(NoViableAltException nvae)
        {
        }
    }

    /// <summary>
    /// DFA160 chooses which unit a duration starts with. It is the only decision here with more
    /// than two alternatives.
    /// </summary>
    private class DFA160 : DFA
    {
        private const string DFA160_eotS = "";
        private const string DFA160_eofS = "\x15\uffff";
        private const string DFA160_minS = "";
        private const string DFA160_maxS = "";
        private const string DFA160_acceptS = "";
        private const string DFA160_specialS = "\x15\uffff}>";
        private static readonly string[] DFA160_transitionS;

        private static readonly short[] DFA160_eot;
        private static readonly short[] DFA160_eof;
        private static readonly char[] DFA160_min;
        private static readonly char[] DFA160_max;
        private static readonly short[] DFA160_accept;
        private static readonly short[] DFA160_special;
        private static readonly short[][] DFA160_transition;


        static DFA160()
        {
            // There are 21 rows. Rows 0, 9 and 15 hold data, and the rest unpack to empty arrays.
            DFA160_transitionS = new string[] { "\n\u0001", "", "", "", "", "", "", "", "", "\u0001\u0010", "", "", "", "", "", "\u0001\u0010", "", "", "", "", "" };

            DFA160_eot = DFA.UnpackEncodedString(DFA160_eotS);
            DFA160_eof = DFA.UnpackEncodedString(DFA160_eofS);
            DFA160_min = DFA.UnpackEncodedStringToUnsignedChars(DFA160_minS);
            DFA160_max = DFA.UnpackEncodedStringToUnsignedChars(DFA160_maxS);
            DFA160_accept = DFA.UnpackEncodedString(DFA160_acceptS);
            DFA160_special = DFA.UnpackEncodedString(DFA160_specialS);
            // With 21 transition strings, numStates is 21 and the jagged array gets 21 rows.
            int numStates = DFA160_transitionS.Length;
            DFA160_transition = new short[numStates][];
            for (int i = 0; i < numStates; i++)
            {
                DFA160_transition[i] = DFA.UnpackEncodedString(DFA160_transitionS[i]);
            }
        }

        /// <summary>
        /// The same copying pattern applies, with decision number 160.
        /// </summary>
        public DFA160(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 160;
            this.eot = DFA160_eot;
            this.eof = DFA160_eof;
            this.min = DFA160_min;
            this.max = DFA160_max;
            this.accept = DFA160_accept;
            this.special = DFA160_special;
            this.transition = DFA160_transition;
        }

        public override string Description
        {
            // The alternatives start with DAYS, HOURS, MINUTES, SECONDS, MILLISECONDS,
            // MICROSECONDS, NANOSECONDS, a fixed-point or integer number, or nothing at all. Each
            // later unit is optional and may be preceded by '_'.
            get { return "1588:3: ( DAYS[ref d, ref h, ref m, ref s, ref ms] ( ( '_' )? HOURS[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? MINUTES[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? SECONDS[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? MILLISECONDS[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? MICROSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] ) )? | HOURS[ref d, ref h, ref m, ref s, ref ms] ( ( '_' )? MINUTES[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? SECONDS[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? MILLISECONDS[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? MICROSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] ) )? | MINUTES[ref d, ref h, ref m, ref s, ref ms] ( ( '_' )? SECONDS[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? MILLISECONDS[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? MICROSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] ) )? | SECONDS[ref d, ref h, ref m, ref s, ref ms] ( ( '_' )? MILLISECONDS[ref d, ref h, ref m, ref s, ref ms] )? ( ( '_' )? MICROSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] ) )? | MILLISECONDS[ref d, ref h, ref m, ref s, ref ms] ( ( '_' )? MICROSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] ) )? | MICROSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] ( ( '_' )? NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] )? ( ( '_' )? ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] ) )? | NANOSECONDS[ref d, ref h, ref m, ref s, ref ms, ref us, ref ns] | ( FIXEDPOINTNUMBER[ref d] | INTEGERNUMBER[ref d] ) |)"; }
        }

        /// <summary>
        /// There are 9 alternatives: seven unit-led forms, the bare number form, and the final
        /// empty alternative. Together they make the count passed to PredictByTrial.
        /// </summary>
        public override int Predict(IIntStream input) => ((STgrammarLexer)recognizer).PredictByTrial(this, decisionNumber, 9, input);

        /// <summary>
        /// Empty, as in the other classes, so a failed prediction here produces no report from this
        /// class.
        /// </summary>
        public override void Error(NoViableAltException nvae)
        {
        }
    }

    private partial class DFA100 : DFA
    {
        /// <summary>
        /// This holds the same kind of encoded constants as DFA81 and DFA86, with the same 13-state
        /// eof and special strings.
        /// </summary>
        private const string DFA100_eotS = "";
        private const string DFA100_eofS = "\r\uffff";
        private const string DFA100_minS = "";
        private const string DFA100_maxS = "";
        private const string DFA100_acceptS = "";
        private const string DFA100_specialS = "\r\uffff}>";
        private static readonly string[] DFA100_transitionS;

        /// <summary>
        /// Static arrays that hold the unpacked tables. They are readonly, so only a static
        /// constructor of DFA100 can assign them.
        /// </summary>
        private static readonly short[] DFA100_eot;
        private static readonly short[] DFA100_eof;
        private static readonly char[] DFA100_min;
        private static readonly char[] DFA100_max;
        private static readonly short[] DFA100_accept;
        private static readonly short[] DFA100_special;
        private static readonly short[][] DFA100_transition;
    }
    #endregion

}
}
