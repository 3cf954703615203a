/*
 * Routes the numeric input x to one of sixteen outputs, y1 to y16, chosen by the integer input
 * sel. Every other output receives the value of the default parameter. The terminals are created
 * in a fixed order, and Evaluate addresses the outputs by their position in that order. The node
 * keeps no state between evaluations.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B9_DemultiplexerNode : FunctionNode
    {
        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;

        private void CreateTerminals()
        {
            TerminalStatus realized_on_schema;
            realized_on_schema = TerminalStatus.YES;
            m_inputs = new TerminalCollection();
            TerminalCollection inputs = m_inputs;
            // The selector's default value is 1, which picks y1.
            Int64Variable ___sel = new Int64Variable("sel", "", 1, this);
            inputs.AddTerminal(
                new InputTerminal(
                TerminalParameters.CreateParameters(
                this,
                "sel",
                null, // constant variable
                IVariable.CreateVariable(___sel, "sel_default"),
                TerminalStatus.YES,
                TerminalPresence.NO,
                ___sel.GetType()
                )
                )
                );
            // x accepts either a DoubleVariable or an Int64Variable.
            DoubleVariable ___x = new DoubleVariable("x", "", 0, this);
            inputs.AddTerminal(
                new InputTerminal(
                TerminalParameters.CreateParameters(
                this,
                "x",
                null, // constant variable
                IVariable.CreateVariable(___x, "x_default"),
                TerminalStatus.YES,
                TerminalPresence.NO,
                ___x.GetType(), ___sel.GetType() // selection list
                )
                )
                );
            m_outputs = new TerminalCollection();
            realized_on_schema = TerminalStatus.YES;
            // Index 0 is left unused so that the array index equals the output number. Outputs y1
            // and y2 get status YES. From i == 3 onward every output gets status NO.
            DoubleVariable[] tmp = new DoubleVariable[17];
            for (int i = 1; i <= 16; i++)
            {
                if (i == 3)
                    realized_on_schema = TerminalStatus.NO;
                tmp[i] = new DoubleVariable("y" + i.ToString(), "", 0, this);
                m_outputs.AddTerminal(
                    new OutputTerminal(
                    TerminalParameters.CreateParameters(
                    this,
                    "y" + i.ToString(),
                    tmp[i], // ownership
                    IVariable.CreateVariable(tmp[i], "y" + i.ToString() + "_man_val"),
                    realized_on_schema,
                    TerminalPresence.YES,
                    tmp[i].GetType() // selection list
                    )
                    )
                    );
            }
            m_parameters = new TerminalCollection();
            // The default parameter starts at 0, accepts double or Int64 values, and is the value
            // each unselected output receives.
            DoubleVariable ___default = new DoubleVariable("default", "", 0, this);
            m_parameters.AddTerminal
                (
                new ParameterTerminal
                (
                TerminalParameters.CreateParameters
                (
                this,
                "default",
                ___default, // ownership
                IVariable.CreateVariable(___default, "default_default"),
                TerminalStatus.NO,
                TerminalPresence.YES,
                ___default.GetType(), ___sel.GetType() // selection list
                )
                )
                );
        }

        public B9_DemultiplexerNode(Guid guid) : base(guid) { CreateTerminals(); }
        public B9_DemultiplexerNode() : this(Guid.Empty) { }

        public override void Initialize(Environment environment, InitializationReason reason)
        {
        }

        public override TerminalCollection Inputs { get { return m_inputs; } }
        public override TerminalCollection Outputs { get { return m_outputs; } }
        public override TerminalCollection Parameters { get { return m_parameters; } }
            
        public override void Evaluate(Environment environment)
        {
            long sel;
            double _default_val;

            sel = Inputs["sel"].Variable.GetInt64Value();
            // A selector outside 1 to 16 falls back to 1 rather than being clamped: sel = 20 and
            // sel = 0 both route x to y1.
            if (sel < 1 || sel > 16)
                sel = 1;

            _default_val = Parameters["default"].Variable.GetDoubleValue(); 
            // Every output is written on each pass, so an output selected on the previous pass
            // returns to the default. This relies on y1 to y16 sitting first in TerminalsList in
            // that order. Example: sel = 5, x = 7.5 and default = 0 give y5 = 7.5 and 0 on the
            // other fifteen outputs.
            for (int i = 1; i <= 16; i++)
            {
                Terminal term = Outputs.TerminalsList[i - 1] as Terminal;
                if (i == sel)
                {
                    term.Variable.SetDoubleValue(Inputs["x"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                }
                else
                {
                    term.Variable.SetDoubleValue(_default_val, ValueAttributes.NowAndGood);
                }
            }
        }

        public override FunctionNode VirtualClone(Guid guid)
        {
            // The constructor builds fresh terminals, and the node has no other fields, so
            // CopyTerminals is the only step left.
            B9_DemultiplexerNode clone = new B9_DemultiplexerNode(guid);
            CopyTerminals(clone);
            return clone;
        }

    }
}
