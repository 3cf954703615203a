/*
 * Splits a 64-bit integer into a sign flag and the bits of its magnitude, and exposes them as 65
 * boolean outputs. The constructors call CreateTerminals, so the Inputs, Outputs and Parameters
 * properties return collections that are already built: one Int64 input x, outputs by1 to by64
 * plus sign, and no parameters. Evaluate reads x and writes every output on each call.
 * VirtualClone builds a fresh node with the given guid and passes it to CopyTerminals.
 */
using System;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class BD17_BitDecompositionNode : FunctionNode
    {
        private TerminalCollection m_inputs = null;
        private TerminalCollection m_outputs = null;
        private TerminalCollection m_parameters = null;

        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            // x accepts only Int64Variable sources, and its default is a zero-valued Int64
            // variable named x_default.
            Type[] ts_num_64bit = { typeof(Int64Variable) };
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, 
                IVariable.CreateVariable(new Int64Variable("x", "", 0, this), "x_default"), TerminalStatus.Used, TerminalPresence.Mandatory, ts_num_64bit)));

            m_outputs = new TerminalCollection();

            // Only by1 and by2 start Used: status switches to Unused at i == 3 and stays Unused
            // for by3 through by64.
            TerminalStatus status = TerminalStatus.Used;
            // The array is sized 65 so each index matches its output's number; slot 0 is never
            // filled.
            BoolVariable[] byn = new BoolVariable[64 + 1];
            for (int i = 1; i <= 64; i++)
            {
                if (i == 3) status = TerminalStatus.Unused;

                byn[i] = new BoolVariable("by" + i.ToString(), "", false, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by" + i.ToString(), byn[i],
                    IVariable.CreateVariable(byn[i], "by" + i.ToString() + "_man_val"), status, TerminalPresence.Mandatory, typeof(BoolVariable))));
            }

            // sign starts Unused with a false default, like the higher bit outputs.
            BoolVariable sign = new BoolVariable("sign", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "sign", sign,
                    IVariable.CreateVariable(sign, "sign_man_val"), TerminalStatus.Unused, TerminalPresence.Mandatory, typeof(BoolVariable))));

            m_parameters = new TerminalCollection();
        }

        public BD17_BitDecompositionNode(Guid guid) : base(guid) { CreateTerminals(); }
        public BD17_BitDecompositionNode() : this(Guid.Empty) { }
        
        #region FunctionNode Members
        
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {}

        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Inputs
        {
            get { return (m_inputs); }
        }
        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Outputs
        {
            get { return (m_outputs); }
        }
        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Parameters
        {
            get { return (m_parameters); }
        }

        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            if (Inputs["x"].Status == TerminalStatus.Used)
            {
                Int64 arg = Inputs["x"].Variable.GetInt64Value();

                // A negative input is replaced by its magnitude and reported as sign false, while
                // zero and positive inputs report true. For x = -5, arg becomes 5 (binary 101), so
                // sign is false, by1 and by3 are true and every other bit is false.
                if (arg < 0)
                {
                    arg = unchecked(-arg);
                    Outputs["sign"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                }
                else
                {
                    Outputs["sign"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                }

                // Output by<i> takes bit i-1 of arg, so by1 is the least significant bit; each
                // output is written whether its status is Used or Unused.
                for (int i = 1; i <= 64; i++)
                {
                    Outputs["by" + i.ToString()].Variable.SetBoolValue((arg & (1L << (i - 1))) > 0
                        , ValueAttributes.NowAndGood);
                }
            }
            else
            {
                // With x unused, the outputs look like a zero input: sign true and every bit
                // false.
                Outputs["sign"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

                for (int i = 1; i <= 64; i++)
                {
                    Outputs["by" + i.ToString()].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                }
            }
        }

        #region Overloaded property members of FunctionNode

        public override bool IsObsoleteNode() { return true; }

        #endregion

        #endregion FunctionNode Members

        #region BoxesInfo Members

        /// <summary>
        /// The clone is built through the guid constructor, so it starts with its own fresh
        /// terminal set before CopyTerminals is applied.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            BD17_BitDecompositionNode node = new BD17_BitDecompositionNode(guid);
            CopyTerminals(node);
            return node;
        }

        #endregion BoxesInfo Members
    }
}
