/*
 * Routes one 64-bit integer input to one of sixteen outputs chosen by a selector, and fills every
 * other output with a configurable default. CreateTerminals runs from the constructor and builds
 * the selector sel, the value x, outputs y1 to y16 in that order, and the default parameter.
 * Evaluate later reads the inputs and parameter back by name and the outputs by position. The node
 * keeps no state between evaluations, so Initialize does nothing, and VirtualClone builds fresh
 * terminals on a new node before passing it to base.CopyTerminals.
 */
namespace RALROVO.AlvoTix.FBDBoxes
{
    using RALROVO.EvaluationEngine.FBD;
    using RALROVO.EvaluationEngine.FBD.Terminals;
    using RALROVO.EvaluationEngine.FBD.Variables;
    using System;

    public class B11_IntegerDemultiplexerNode : FunctionNode
    {
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Builds all three terminal collections; it must run before Inputs, Outputs or Parameters
        /// are read, since each collection field is null until then.
        /// </summary>
        private void CreateTerminals()
        {
            TerminalStatus Y3TERMINALSTATUS = TerminalStatus.VARIABLE;


            this.m_inputs = new TerminalCollection();

            // sel defaults to 1, so an unconnected selector sends x to y1.
            Int64Variable variable1 = new Int64Variable("sel", "", 1, this);
            this.m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "sel", null, IVariable.CreateVariable(variable1, "sel_default"), TerminalStatus.VARIABLE, TerminalPresence.MANDATORY, new System.Type[] { typeof(Int64Variable) })));   
            
            Int64Variable variable2 = new Int64Variable("x", "", 0, this);
            this.m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(variable2, "x_default"), TerminalStatus.VARIABLE, TerminalPresence.MANDATORY, new System.Type[] { typeof(Int64Variable) })));
            
            this.m_outputs = new TerminalCollection();
            Int64Variable[] variable3 = new Int64Variable[17];
            // Outputs are added y1 through y16 in order; Evaluate depends on this order when it
            // fetches output i at list position i - 1.
            for (int i = 1; i <= 16; i++)
            {
                if (i == 3)
                {
                    Y3TERMINALSTATUS = TerminalStatus.CONST;
                }
                variable3[i] = new Int64Variable("y" + i.ToString(), "", 0, this);
                this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y" + i.ToString(), variable3[i], IVariable.CreateVariable(variable3[i], "y" + i.ToString() + "_man_val"), Y3TERMINALSTATUS, TerminalPresence.OPTIONAL, new Type[] { typeof(Int64Variable) })));
            }

            this.m_parameters = new TerminalCollection();
            Int64Variable variable4 = new Int64Variable("default", "", 0, this);
            // default is a constant parameter starting at 0, and it is written to every output
            // that is not selected.
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "default", variable4, IVariable.CreateVariable(variable4, "default_default"), TerminalStatus.CONST, TerminalPresence.OPTIONAL, new Type[] { typeof(Int64Variable) })));
        }

        public B11_IntegerDemultiplexerNode(Guid guid) : base(guid)
        {
            this.CreateTerminals();
        }

        public B11_IntegerDemultiplexerNode() : this(Guid.Empty)
        {
        }

        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
        }

        public override TerminalCollection Inputs
        {
            get
            {
                return this.m_inputs;
            }
        }

        public override TerminalCollection Outputs
        {
            get
            {
                return this.m_outputs;
            }
        }

        public override TerminalCollection Parameters
        {
            get
            {
                return this.m_parameters;
            }
        }

        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            long sel = Inputs["sel"].Variable.GetInt64Value();
            // A selector outside 1..16 falls back to 1; for example sel = 0 or sel = 20 sends x to
            // y1 and default to y2..y16.
            if ((sel < 1L) || (sel > 16L))
            {
                sel = 1L;
            }
            long defaultvalue = Parameters["default"].Variable.GetInt64Value();
            // Every output is rewritten on each evaluation, so an output selected earlier returns
            // to default as soon as sel changes; with sel = 3, x = 7 and default = 0, y3 becomes 7
            // and all others 0.
            for (int i = 1; i <= 16; i++)
            {
                Terminal outputs = this.Outputs.TerminalsList[i - 1] as Terminal;
                if (i == sel)
                {
                    outputs.Variable.SetInt64Value(Inputs["x"].Variable.GetInt64Value(), ValueAttributes.NowAndGood);
                    continue;
                }
                else
                {
                    outputs.Variable.SetInt64Value(defaultvalue, ValueAttributes.NowAndGood);
                    continue;
                }
            }

        }
        public override FunctionNode VirtualClone(Guid guid)
        {
            // Going through the Guid constructor gives the clone its own terminal collections
            // before base.CopyTerminals is applied to it.
            B11_IntegerDemultiplexerNode node = new B11_IntegerDemultiplexerNode(guid);
            base.CopyTerminals(node);
            return node;
        }   
    }
}
