/*
 * Implements a function-block division node: each evaluation divides input x by parameter A,
 * writes the quotient to output y, and sets the error and sign flags. The constructor builds the
 * terminals once into three collections, and the Inputs, Outputs and Parameters overrides return
 * them. Evaluate reads and writes through those base-class accessors. When the quotient is NaN or
 * infinite, it is replaced by either the errval input or 10^150, and err is raised. Cloning builds
 * a fresh node with its own terminals and then calls the base CopyTerminals onto it.
 */
namespace RALROVO.AlvoTix.FBDBoxes
{
    using System;
    using RALROVO.EvaluationEngine.FBD;
    using RALROVO.EvaluationEngine.FBD.Terminals;
    using RALROVO.EvaluationEngine.FBD.Variables;

    public class B58_DivNode : FunctionNode
    {
        /// <summary>
        /// Filled only by CreateTerminals, so the collection properties return null until the
        /// constructor has run it.
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;
        private void CreateTerminals()
        {
            this.m_inputs = new TerminalCollection();
            DoubleVariable xVariable = new DoubleVariable("x", "", 0, this);
            // x accepts either a double or an Int64 variable, and Evaluate always reads it as a
            // double.
            this.m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(xVariable, "x_default"), TerminalStatus.Optional, TerminalPresence.Manual, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            DoubleVariable errvalVariable = new DoubleVariable("errval", "", 0, this);
            // errval starts with status Unused. Evaluate reads its value only when its status is
            // Optional, so until then the 10^150 fallback is used.
            this.m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "errval", null, IVariable.CreateVariable(errvalVariable, "errval_default"), TerminalStatus.Unused, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            this.m_outputs = new TerminalCollection();
            DoubleVariable yVariable = new DoubleVariable("y", "", 0, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", yVariable, IVariable.CreateVariable(yVariable, "y_man_val"), TerminalStatus.Optional, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable) })));
            // bs starts true and bsn starts false, which agrees with y's initial value of 0. Each
            // Evaluate overwrites both.
            BoolVariable bsVariable = new BoolVariable("bs", "", true, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bs", bsVariable, IVariable.CreateVariable(bsVariable, "bs_man_val"), TerminalStatus.Unused, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            BoolVariable bsnVariable = new BoolVariable("bsn", "", false, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bsn", bsnVariable, IVariable.CreateVariable(bsnVariable, "bsn_man_val"), TerminalStatus.Unused, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            BoolVariable errVariable = new BoolVariable("err", "", false, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "err", errVariable, IVariable.CreateVariable(errVariable, "err_man_val"), TerminalStatus.Optional, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            this.m_parameters = new TerminalCollection();
            // A starts at 1, so with its initial value y equals x.
            DoubleVariable aVariable = new DoubleVariable("A", "", 1, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "A", aVariable, IVariable.CreateVariable(aVariable, "A_default"), TerminalStatus.Optional, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
        }

        /// <summary>
        /// The parameterless constructor uses Guid.Empty as the node identifier.
        /// </summary>
        public B58_DivNode() : this(Guid.Empty)
        {
        }

        public B58_DivNode(Guid guid) : base(guid)
        {
            this.CreateTerminals();
        }

        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            double dividend = base.Inputs["x"].Variable.GetDoubleValue();
            double divisor = base.Parameters["A"].Variable.GetDoubleValue();
            // Double division does not throw: 5/0 gives +Infinity, 0/0 gives NaN, and 1e300/1e-300
            // overflows to +Infinity. The check below catches all of these.
            double result = dividend / divisor;
            if (double.IsNaN(result) || double.IsInfinity(result))
            {
                if (base.Inputs["errval"].Status == TerminalStatus.Optional)
                {
                    result = base.Inputs["errval"].Variable.GetDoubleValue();
                }
                else
                {
                    // The fallback value is positive, so in this branch bs ends true and bsn
                    // false.
                    result = Math.Pow(10.0, 150.0);
                }
                base.Outputs["err"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
            else
            {
                base.Outputs["err"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            // The sign test runs after any substitution, so it describes the value actually
            // written to y. Zero counts as non-negative, so x=0 and A=3 give bs true and bsn
            // false.
            if (result >= 0.0)
            {
                base.Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                base.Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            else
            {
                base.Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                base.Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
            base.Outputs["y"].Variable.SetDoubleValue(result, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Nothing is reset here, because every output is recomputed from the current terminal
        /// values on each Evaluate.
        /// </summary>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
        }

        public override FunctionNode VirtualClone(Guid guid)
        {
            // The constructor gives the clone its own terminal collections before CopyTerminals
            // runs, so the clone does not share them with this node.
            B58_DivNode node = new B58_DivNode(guid);
            base.CopyTerminals(node);
            return node;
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
    }
}
