/*
 * Implements a function block that compares a numeric input x1 with a parameter x2 and sets
 * boolean outputs for approximate equality and for x1 being at least x2, each paired with its
 * negation. The constructor builds the input, output and parameter terminal collections once, the
 * three properties expose them, and Evaluate looks each terminal up by name on every call.
 * Equality uses a hysteresis band between eps - tol and eps. The previous beq value is read back
 * and kept while the distance stays inside that band.
 */
namespace RALROVO.AlvoTix.FBDBoxes
{
	using System;

	using RALROVO.EvaluationEngine.FBD;
	using RALROVO.EvaluationEngine.FBD.Terminals;
	using RALROVO.EvaluationEngine.FBD.Variables;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared;

	using Environment = RALROVO.EvaluationEngine.FBD.Environment;

	/// <summary>
	/// BOOL=input?
	/// </summary>
	public class B58_EqualityNode : FunctionNode
	{
        /// <summary>
        /// Filled once by CreateTerminals and returned by Inputs, Outputs and Parameters. Evaluate
        /// finds terminals by name, so the names registered here must match those lookups.
        /// </summary>
        TerminalCollection m_inputs = null;
        TerminalCollection m_outputs = null;
        TerminalCollection m_parameters = null;

	    /// <summary>
	    /// Creates the terminals.
	    /// </summary>
	    void CreateTerminals()
	    {
            // Inputs
            this.m_inputs = new TerminalCollection();
            // x1 is the only input. It accepts double or 64-bit integer variables, is always read
            // as a double in Evaluate, and its default variable starts at 0.
            this.m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x1", null, IVariable.CreateVariable(new DoubleVariable("x1", "", 0, this), "x1_default"),
                TerminalStatus.Required, TerminalPresence.Disabled, typeof(DoubleVariable), typeof(Int64Variable))));
	        // Outputs
            this.m_outputs = new TerminalCollection();
            // Each output variable serves both as the terminal's variable and as the source of its
            // manual-value variable.
            BoolVariable beqVariable = new BoolVariable("beq", "", false, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "beq", beqVariable, IVariable.CreateVariable(beqVariable, "beq_man_val"), 
                TerminalStatus.Required, TerminalPresence.Enabled, typeof(BoolVariable))));
            // beqn and b1gtn start true, the negations of beq and b1gt, which start false, so the
            // pairs agree before the first evaluation.
            BoolVariable beqnVariable = new BoolVariable("beqn", "", true, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "beqn", beqnVariable, IVariable.CreateVariable(beqnVariable, "beqn_man_val"),
                TerminalStatus.Found, TerminalPresence.Enabled, typeof(BoolVariable))));
            BoolVariable b1gtVariable = new BoolVariable("b1gt", "", false, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "b1gt", b1gtVariable, IVariable.CreateVariable(b1gtVariable, "b1gt_man_val"),
                TerminalStatus.Found, TerminalPresence.Enabled, typeof(BoolVariable))));
            BoolVariable b1gtnVariable = new BoolVariable("b1gtn", "", true, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "b1gtn", b1gtnVariable, IVariable.CreateVariable(b1gtnVariable, "b1gtn_man_val"),
                TerminalStatus.Found, TerminalPresence.Enabled, typeof(BoolVariable))));
            // Parameters
            this.m_parameters = new TerminalCollection();
            // x2 is the reference value, supplied as a parameter rather than as an input.
            DoubleVariable x2Variable = new DoubleVariable("x2", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "x2", x2Variable, IVariable.CreateVariable(x2Variable, "x2_default"),
                TerminalStatus.Required, TerminalPresence.Enabled, typeof(DoubleVariable), typeof(Int64Variable))));
            // tol is the width of the hysteresis band below eps. With the defaults tol 0.1 and eps
            // 1, equality switches on below a distance of 0.9 and off above 1.
            DoubleVariable tolVariable = new DoubleVariable("tol", "", 0.1, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tol", tolVariable, IVariable.CreateVariable(tolVariable, "tol_default"),
                TerminalStatus.Found, TerminalPresence.Enabled, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable epsVariable = new DoubleVariable("eps", "", 1, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "eps", epsVariable, IVariable.CreateVariable(epsVariable, "eps_default"),
                TerminalStatus.Found, TerminalPresence.Enabled, typeof(DoubleVariable), typeof(Int64Variable))));
            // Init
            ((OutputTerminal)this.m_outputs["beq"]).Essential = true;
	    }	
 
        /// <summary>
        /// Constructor.
        /// </summary>
        public B58_EqualityNode(Guid guid) : base(guid)
        {
            // The terminals are built here, so Inputs, Outputs and Parameters are non-null from
            // construction onward.
            this.CreateTerminals();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public B58_EqualityNode()
            : this(Guid.Empty)
        {
        }

        #region Instance methods

        /// <summary>
        /// Initializes the specified reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
        }

        /// <summary>
        /// Gets the m_inputs.
        /// </summary>
        /// <value>The m_inputs.</value>
        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        /// <summary>
        /// Gets the m_outputs.
        /// </summary>
        /// <value>The m_outputs.</value>
        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        /// <summary>
        /// Evaluates the specified environment.
        /// </summary>
        /// <param name="environment">The environment.</param>
        public override void Evaluate(Environment environment)
        {
            // Reading the current beq output first gives the hysteresis: when neither distance
            // rule below applies, this old value is written back unchanged.
            bool beq = this.Outputs["beq"].Variable.GetBoolValue();
            Double x2 = this.Parameters["x2"].Variable.GetDoubleValue();
            // A negative tolerance is clamped to zero.
            Double tol = Math.Max(0.0, this.Parameters["tol"].Variable.GetDoubleValue());
            Double eps = this.Parameters["eps"].Variable.GetDoubleValue();
            // An unusable band, a negative eps or a tol not below eps (for example tol 2 with eps
            // 1), is replaced by eps 0.1 and tol 0. This collapses the band to a single threshold.
            if ((eps < 0) || (tol >= eps))
            {
                eps = 0.1;
                tol = 0.0;
            }
            double x1 = this.Inputs["x1"].Variable.GetDoubleValue();
            // A distance beyond eps switches equality off. With x2 = 5 and the default parameters,
            // x1 = 6.2 gives 1.2 > 1, so beq becomes false.
            if (Math.Abs(x1 - x2) > eps)
            {
                beq = false;
            }
            // A distance below eps - tol switches equality on. x1 = 5.5 gives 0.5 < 0.9, so beq
            // becomes true, while x1 = 5.95 gives 0.95, matches neither rule and keeps the
            // previous state.
            if (Math.Abs(x1 - x2) < eps - tol)
            {
                beq = true;
            }
            if (x1 == x2 - eps)
            {
                beq = false;
            }
            if (x1 == x2 + eps - tol)
            {
                beq = true;
            }
            if (beq)
            {
                this.Outputs["beq"].Variable.SetBoolValue(beq, ValueAttributes.NowAndGood);
                this.Outputs["beqn"].Variable.SetBoolValue(!beq, ValueAttributes.NowAndGood);
            }
            else
            {
                this.Outputs["beq"].Variable.SetBoolValue(beq, ValueAttributes.NowAndGood);
                this.Outputs["beqn"].Variable.SetBoolValue(!beq, ValueAttributes.NowAndGood);
            }
            // b1gt is true for x1 >= x2, so equal values also set it, and it has no band. x1 = 5
            // with x2 = 5 gives b1gt true and b1gtn false.
            if (x1 >= x2)
            {
                this.Outputs["b1gt"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                this.Outputs["b1gtn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            else
            {
                this.Outputs["b1gt"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                this.Outputs["b1gtn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);                
            }
        }

        #endregion

        #region Equals clone methods

        public override FunctionNode VirtualClone(Guid guid)
        {
            // The new node builds its own terminals in its constructor. CopyTerminals is then
            // called with the clone as target to carry this node's terminals over.
            B58_EqualityNode clone = new B58_EqualityNode(guid);
            this.CopyTerminals(clone);
            return clone;
        }

        #endregion

	}
}
