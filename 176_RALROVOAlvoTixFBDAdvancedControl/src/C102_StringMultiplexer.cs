/*
 * Picks one of sixteen string inputs by the integer input sel and copies it to output y. The
 * constructor builds the terminals with sel at list position 0 and x1 to x16 at positions 1 to 16,
 * so a selection value indexes the input list directly. The validsel output holds the last
 * accepted selection: Initialize checks it, and Evaluate updates it or falls back to it when sel
 * is out of range or names an input whose status is not Good.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    internal class C102_StringMultiplexer: FunctionNode
    {
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Builds the input, output and parameter collections. The order in which inputs are added
        /// is what lets Evaluate use sel as a list index.
        /// </summary>
        void CreateTerminals()
        {
            TerminalStatus status = TerminalStatus.Good;
            TerminalPresence presence = TerminalPresence.Essential;

            // Create the input terminals

            m_inputs = new TerminalCollection();
            Int64Variable sel_default = new Int64Variable("sel", "", 1, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "sel",
                null, IVariable.CreateVariable(sel_default, "sel_default"), TerminalStatus.Good, TerminalPresence.Essential, typeof(Int64Variable))));

            status = TerminalStatus.Good;
            // Sized 17 so that x1 to x16 sit at their own numbers, leaving slot 0 empty.
            StringVariable[] x_default = new StringVariable[16 + 1];
            for (int i = 1; i <= 16; i++)
            {
                // Status and presence are never reset inside the loop, so x1 and x2 start Good and
                // x3 onward start Unassigned, while x1 alone is Essential and x2 onward are
                // Optional.
                if (i == 3)
                    status = TerminalStatus.Unassigned;

                if (i == 2)
                    presence = TerminalPresence.Optional;

                x_default[i] = new StringVariable("x" + i.ToString(), "", 0, this);
                m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x" + i.ToString(),
                    null, IVariable.CreateVariable(x_default[i], "x" + i.ToString() + "_default"),
                    status, presence, typeof(StringVariable))));
            }

            m_outputs = new TerminalCollection();
            StringVariable yv = new StringVariable("y", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y",
                yv, IVariable.CreateVariable(yv, "y_man_val"), TerminalStatus.Good, TerminalPresence.Optional, typeof(StringVariable))));

            Int64Variable validselv = new Int64Variable("validsel", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "validsel",
                validselv, IVariable.CreateVariable(validselv, "validsel_man_val"), TerminalStatus.Good, TerminalPresence.Optional, typeof(Int64Variable))));

            m_parameters = new TerminalCollection();

            ((m_outputs["validsel"] as OutputTerminal).Essential) = true;
        }
        public C102_StringMultiplexer(Guid guid) : base(guid)
        {
            CreateTerminals();
        }

        public C102_StringMultiplexer()
            : this(Guid.Empty)
        {
        }

        public override void Initialize(Environment environment, InitializationReason reason)
        {
            long sel = Outputs["validsel"].Variable.GetInt64Value();
            // The range test comes first, so an out-of-range value never reaches the list index. A
            // stored selection whose input is not Good is reset to 1.
            if (sel >= 1L && sel <= 16L && (Inputs.TerminalsList[(int)sel] as Terminal).Status == TerminalStatus.Good)
                Outputs["validsel"].Variable.SetInt64Value(sel, ValueAttributes.NowAndGood);
            else
                Outputs["validsel"].Variable.SetInt64Value(1L, ValueAttributes.NowAndGood);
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

        public override void Evaluate(Environment environment)
        {
            long newsel = Inputs["sel"].Variable.GetInt64Value();
            // Example: sel 5 with x5 Good sets validsel to 5 and y to x5's text. Sel 0, sel 17, or
            // sel 5 with x5 Unassigned leaves validsel unchanged.
            if (newsel >= 1L && newsel <= 16L && (Inputs.TerminalsList[(int)newsel] as Terminal).Status == TerminalStatus.Good)
            {
                Outputs["validsel"].Variable.SetInt64Value(newsel, ValueAttributes.NowAndGood);
                Outputs["y"].Variable.SetStringValue((Inputs.TerminalsList[(int)newsel] as Terminal).Variable.GetStringValue(""), ValueAttributes.NowAndGood);
            }
            else
            {
                // Falls back to the last accepted selection, so y keeps following the previously
                // chosen input instead of being left unset.
                long sel = Outputs["validsel"].Variable.GetInt64Value();
                Outputs["y"].Variable.SetStringValue((Inputs.TerminalsList[(int)sel] as Terminal).Variable.GetStringValue(""), ValueAttributes.NowAndGood);
            }
        }

        public override FunctionNode VirtualClone(Guid guid)
        {
            // The clone gets its own terminals from the constructor and is then passed to the base
            // CopyTerminals before being returned.
            C102_StringMultiplexer ret = new C102_StringMultiplexer(guid);
            base.CopyTerminals(ret);
            return ret;
        }
    }
}
