/*
 * Turns a Boolean input into a number: each evaluation writes 1 to y when bx is true and 0 when it
 * is false. The constructor builds the terminals once, Evaluate reads and writes them by name, and
 * VirtualClone builds a fresh node before passing it to CopyTerminals.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B15_DA_TransferNode : FunctionNode
    {
        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;

        /// <summary>
        /// Builds one input, bx, with default false and no owning variable, and one output, y, that
        /// owns its DoubleVariable. The parameter collection stays empty.
        /// </summary>
        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            BoolVariable bx = new BoolVariable("bx", "", (bool)false, this);
            m_inputs.AddTerminal
                (
                new InputTerminal
                (
                TerminalParameters.CreateParameters
                (
                this,
                "bx",
                null, // no ownership for this terminal
                IVariable.CreateVariable(bx, "bx_default"),
                TerminalStatus.YES,
                TerminalPresence.NO,
                bx.GetType() // selection list
                )
                )
                );
            m_outputs = new TerminalCollection();
            DoubleVariable y = new DoubleVariable("y", "", 0, this);
            m_outputs.AddTerminal
                (
                new OutputTerminal
                (
                TerminalParameters.CreateParameters
                (
                this,
                "y",
                y, // ownership
                IVariable.CreateVariable(y, "y_man_val"),
                TerminalStatus.YES,
                TerminalPresence.YES,
                y.GetType() // selection list
                )
                )
                );
            m_parameters = new TerminalCollection();
        }

        /// <summary>
        /// Both constructors build the terminals, so the name lookups in Evaluate always find bx
        /// and y. The parameterless form uses Guid.Empty.
        /// </summary>
        public B15_DA_TransferNode(Guid guid) : base(guid) { CreateTerminals(); }
        public B15_DA_TransferNode() : this(Guid.Empty) { }

        /// <summary>
        /// The node keeps no state between evaluations, so there is nothing to reset here.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
        }

        public override TerminalCollection Inputs { get { return m_inputs; } }
        public override TerminalCollection Outputs { get { return m_outputs; } }
        public override TerminalCollection Parameters { get { return m_parameters; } }

        public override void Evaluate(Environment environment)
        {
            // Example: bx true gives y = 1.0 and bx false gives 0.0. The result is always tagged
            // NowAndGood, whatever attributes the input carries.
            Outputs["y"].Variable.SetDoubleValue(Inputs["bx"].Variable.GetBoolValue()?1:0, ValueAttributes.NowAndGood);
        }

        public override FunctionNode VirtualClone(Guid guid)
        {
            // The new node starts with freshly created default terminals and is then passed to
            // CopyTerminals. The node has no other fields to carry over.
            B15_DA_TransferNode clone = new B15_DA_TransferNode(guid);
            CopyTerminals(clone);
            return clone;
        }

    }
}
