/*
 * Multiplexer for 64-bit integers: the input sel picks one of the inputs x1 to x16, and Evaluate
 * copies that input's value to the output y. A selection counts only if it lies in 1 to 16 and the
 * chosen terminal is connected. The last such selection is kept in the output validsel, and an
 * invalid sel makes y follow that remembered input instead. Initialize checks the value already
 * held in validsel against the same rule and falls back to 1, so the fallback index lies in 1 to
 * 16.
 */
using System;
using System.Runtime.InteropServices;

using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;


namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B10_IntegerMultiplexerNode : FunctionNode
    {
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        #region constructor
        private void CreateTerminals()
        {
            // These locals carry over between loop iterations. As a result x1 and x2 start
            // Connected and x3 onward Unconnected, while x1 is Hidden and x2 onward Essential.
            TerminalStatus status = TerminalStatus.Connected;
            TerminalPresence presence = TerminalPresence.Hidden;

            m_inputs = new TerminalCollection();
            Int64Variable sel = new Int64Variable("sel", "", 1, this);
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                    this,
                    "sel",
                    null,
                    IVariable.CreateVariable(sel, "sel_default"),
                    TerminalStatus.Connected,
                    TerminalPresence.Hidden,
                    typeof(Int64Variable))));

            status = TerminalStatus.Connected;
            // Index 0 is left unused so that x[i] matches the terminal name xi.
            Int64Variable[] x = new Int64Variable[16 + 1];
            for (int i = 1; i <= 16; i++)
            {
                if (i == 3)
                {
                    status = TerminalStatus.Unconnected;
                }
                if (i == 2)
                {
                    presence = TerminalPresence.Essential;
                }
                x[i] = new Int64Variable("x" + i.ToString(), "", 0, this);
                // sel is added before the loop, so in Inputs.TerminalsList sel sits at position 0
                // and xi at position i. Initialize and Evaluate index that list directly with the
                // selector value on this basis.
                m_inputs.AddTerminal(new InputTerminal(
                    TerminalParameters.CreateParameters(
                        this,
                        "x" + i.ToString(),
                        null,
                        IVariable.CreateVariable(x[i], "x" + i.ToString() + "_default"),
                        status,
                        presence,
                        typeof(Int64Variable))));
            }

            m_outputs = new TerminalCollection();
            Int64Variable y = new Int64Variable("y", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
               TerminalParameters.CreateParameters(
                   this,
                   "y",
                   y,
                   IVariable.CreateVariable(y, "y_man_val"),
                   TerminalStatus.Connected,
                   TerminalPresence.Essential,
                   typeof(Int64Variable))));
            // Starts at 1, the same as the default of sel.
            Int64Variable validsel = new Int64Variable("validsel", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(
               TerminalParameters.CreateParameters(
                   this,
                   "validsel",
                   validsel,
                   IVariable.CreateVariable(validsel, "validsel_man_val"),
                   TerminalStatus.Connected,
                   TerminalPresence.Essential,
                   typeof(Int64Variable))));

            m_parameters = new TerminalCollection();
			
            // Set the validsel terminal to Essential
            ((m_outputs["validsel"] as RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal)).Essential = true;
        }

        public B10_IntegerMultiplexerNode(Guid guid)
            : base(guid)
        {
            this.CreateTerminals();
        }

        public B10_IntegerMultiplexerNode()
            : this(Guid.Empty)
        {
        }
        #endregion constructor

        #region init_and_eval
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            // Reads what validsel already holds rather than sel, so a valid earlier selection
            // survives initialization. For example 7 is kept when x7 is connected, while 0, 17 or
            // an unconnected x7 resets it to 1.
            long isel = Outputs["validsel"].Variable.GetInt64Value();
            if (isel >= 1 && isel <=16 && (Inputs.TerminalsList[(int)isel] as Terminal).Status == TerminalStatus.Connected)
            {
                Outputs["validsel"].Variable.SetInt64Value(isel, ValueAttributes.NowAndGood);
            }
            else
            {
                Outputs["validsel"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood);
            }
        }

        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            long index = Inputs["sel"].Variable.GetInt64Value();
            // The range test comes first in the condition, so the list is only indexed with a
            // selector from 1 to 16.
            if (index >= 1 && index <= 16 && (Inputs.TerminalsList[(int)index] as Terminal).Status == TerminalStatus.Connected)
            {
                // Remembered so that a later invalid sel still has a known input to fall back on.
                Outputs["validsel"].Variable.SetInt64Value(index, ValueAttributes.NowAndGood);
                Outputs["y"].Variable.SetInt64Value(((Inputs.TerminalsList[(int)index]) as Terminal).Variable.GetInt64Value(), ValueAttributes.NowAndGood);
            }
            else
            {
                // Example: with validsel 2 and sel 5 while x5 is unconnected, y takes x2's value
                // and validsel stays 2.
                long tmpsel = Outputs["validsel"].Variable.GetInt64Value();
                Outputs["y"].Variable.SetInt64Value(((Inputs.TerminalsList[(int)tmpsel]) as Terminal).Variable.GetInt64Value(), ValueAttributes.NowAndGood);
            }
        }
        #endregion init_and_eval

        #region virtual_clone
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The new node builds its own terminals in its constructor before CopyTerminals is
            // applied to it.
            B10_IntegerMultiplexerNode answer = new B10_IntegerMultiplexerNode(guid);
            CopyTerminals(answer);

            return answer;
        }
        #endregion virtual_clone

    }
}
