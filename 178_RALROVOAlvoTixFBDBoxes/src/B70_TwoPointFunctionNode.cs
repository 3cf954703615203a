/*
 * Maps a numeric input x onto a curve defined by two points, (X1, Y1) and (X2, Y2). The output
 * rises linearly between the points and is held flat at Y1 below the lower point and at Y2 above
 * the upper point. The constructor builds one input, three outputs and four parameter terminals.
 * Evaluate reads the parameters afresh on each call, orders the two points by X, and writes the
 * result to y along with the complementary flags bs and bsn. The only state kept between calls is
 * the four point fields, which Evaluate overwrites before reading them, so Initialize has nothing
 * to prepare.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;
using Terminals = RALROVO.EvaluationEngine.FBD.Terminals;
using Variables = RALROVO.EvaluationEngine.FBD.Variables;


namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B70_TwoPointFunctionNode : FunctionNode
    {
        #region construction

        /// <summary>
        /// Creates the terminals this node has.
        /// </summary>
        private void CreateTerminals()
        {
            // The single input x accepts either a double or an Int64 variable, and Evaluate always
            // reads it with GetDoubleValue. The optional terminal is given an x_default variable
            // created with value 0.
            m_inputs = new TerminalCollection();
            m_inputs.AddTerminal(new Terminals.InputTerminal(
                                     TerminalParameters.CreateParameters(this, "x",
                                                                         null,
                                                                         IVariable.CreateVariable(
                                                                              new RALROVO.EvaluationEngine.FBD.
                                                                                  Variables.DoubleVariable("x", "",
                                                                                                           0, this),
                                                                              "x_default"),
                                                                         TerminalStatus.Optional,
                                                                         TerminalPresence.Single,
                                                                         new System.Type[]
                                                                             {
                                                                                 typeof(
                                                                                 Variables.DoubleVariable),
                                                                                 typeof(
                                                                                 Variables.Int64Variable)
                                                                             })));

            // y carries the curve result; the terminal is optional and may feed several consumers.
            m_outputs = new TerminalCollection();
            Variables.DoubleVariable yVariable = new RALROVO.EvaluationEngine.FBD.Variables.
                                                     DoubleVariable("y", "", 0, this);
            m_outputs.AddTerminal(new Terminals.OutputTerminal(
                                      TerminalParameters.CreateParameters(this, "y",
                                                                          yVariable,
                                                                          IVariable.CreateVariable(
                                                                              yVariable,
                                                                              "y_man_val"),
                                                                          TerminalStatus.Optional,
                                                                          TerminalPresence.Multiple,
                                                                          new System.Type[]
                                                                              {
                                                                                  typeof(
                                                                                  Variables.DoubleVariable)
                                                                              })));
            // bs starts as true and bsn as false, which is the same pair Evaluate writes for a
            // non-negative y. Evaluate always sets the two flags as opposites of each other.
            Variables.BoolVariable bsVariable = new RALROVO.EvaluationEngine.FBD.Variables.
                                                    BoolVariable("bs", "", true, this);
            m_outputs.AddTerminal(new Terminals.OutputTerminal(
                                      TerminalParameters.CreateParameters(this, "bs",
                                                                          bsVariable,
                                                                          IVariable.CreateVariable(
                                                                              bsVariable,
                                                                              "bs_man_val"),
                                                                          TerminalStatus.Required,
                                                                          TerminalPresence.Multiple,
                                                                          new System.Type[]
                                                                              {
                                                                                  typeof(Variables.BoolVariable)
                                                                              })));
            Variables.BoolVariable bsnVariable = new RALROVO.EvaluationEngine.FBD.Variables.
                                                     BoolVariable("bsn", "", false, this);
            m_outputs.AddTerminal(new Terminals.OutputTerminal(
                                      TerminalParameters.CreateParameters(this, "bsn",
                                                                          bsnVariable,
                                                                          IVariable.CreateVariable(
                                                                              bsnVariable,
                                                                              "bsn_man_val"),
                                                                          TerminalStatus.Required,
                                                                          TerminalPresence.Multiple,
                                                                          new System.Type[]
                                                                              {
                                                                                  typeof(Variables.BoolVariable)
                                                                              })));

            // The default points are (20, 0) and (50, 100), so an unconfigured node maps x in
            // 20..50 linearly onto 0..100. Each parameter accepts a double or an Int64 variable
            // and is read as a double.
            m_parameters = new TerminalCollection();
            Variables.DoubleVariable x1Variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable( "X1", "", 20, this );
			m_parameters.AddTerminal( new Terminals.ParameterTerminal( TerminalParameters.CreateParameters(
                this, "X1",
                x1Variable,
				IVariable.CreateVariable(x1Variable, "X1_default"),
                TerminalStatus.Required,
                TerminalPresence.Multiple,
                new System.Type[] { 
                    typeof(  Variables.DoubleVariable ),
                    typeof(  Variables.Int64Variable )}
                )));
            Variables.DoubleVariable x2Variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable( "X2", "", 50, this );
			m_parameters.AddTerminal( new Terminals.ParameterTerminal( TerminalParameters.CreateParameters(
                this, "X2",
                x2Variable,
				IVariable.CreateVariable(x2Variable, "X2_default"),
                TerminalStatus.Required,
                TerminalPresence.Multiple,
                new System.Type[] { 
                    typeof(  Variables.DoubleVariable ),
                    typeof(  Variables.Int64Variable )}
                )));
            Variables.DoubleVariable y1Variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable( "Y1", "", 0, this );
			m_parameters.AddTerminal( new Terminals.ParameterTerminal( TerminalParameters.CreateParameters(
                this, "Y1",
                y1Variable,
				IVariable.CreateVariable(y1Variable, "Y1_default"),
                TerminalStatus.Required,
                TerminalPresence.Multiple,
                new System.Type[] { 
                    typeof(  Variables.DoubleVariable ),
                    typeof(  Variables.Int64Variable )}
                )));
            Variables.DoubleVariable y2Variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable( "Y2", "", 100, this );
			m_parameters.AddTerminal( new Terminals.ParameterTerminal( TerminalParameters.CreateParameters(
                this, "Y2",
                y2Variable,
				IVariable.CreateVariable(y2Variable, "Y2_default"),
                TerminalStatus.Required,
                TerminalPresence.Multiple,
                new System.Type[] { 
                    typeof(  Variables.DoubleVariable ),
                    typeof(  Variables.Int64Variable )}
                )));
			
            // These fields are only working copies. Evaluate overwrites all four from the
            // parameter terminals before any read, so zero here is just a starting value.
            X1 = X2 = Y1 = Y2 = 0;

        }

        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Ordered copy of the curve points, with each Y kept paired with its X. When the
        /// parameters are ordinary numbers, X1 ends up no greater than X2. The fields share names
        /// with the parameter terminals but are separate from them.
        /// </summary>
        private double X1, X2, Y1, Y2;

        /// <summary>
        /// Initializes a new instance of the B70_TwoPointFunctionNode class.
        /// </summary>
        /// <param name="guid">The Guid that will identify this instance.</param>
        public B70_TwoPointFunctionNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// Initializes a new instance of the B70_TwoPointFunctionNode class.
        /// </summary>
        public B70_TwoPointFunctionNode()
            : this(Guid.Empty)
        {
        }
        #endregion

        #region FunctionNode overrides

        /// <summary>
        /// Initializes the FB so it can support evaluation. 
        /// </summary>
        /// <param name="environment">The evaluation environment in which this function node will function.</param>
        /// <param name="reason">The reason for initialization.</param>
        public override void Initialize(Environment environment, EvaluationEngine.FBD.InitializationReason reason)
        {
        }

        /// <summary>
        /// Inputs this node accepts.
        /// </summary>
        public override TerminalCollection Inputs
        {
            get
            {
                return m_inputs;

            }
        }

        /// <summary>
        /// Outputs provided by this node.
        /// </summary>
        public override TerminalCollection Outputs
        {
            get
            {
                return m_outputs;
            }
        }

        /// <summary>
        /// Parameters used by this node.
        /// </summary>
        public override TerminalCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }

        /// <summary>
        /// Evaluates this node.
        /// The environment provides a list of essential information.
        /// 
        /// The code of this method should perform the duties for this node.
        /// It can retrieve its inputs' values and assign values to its outputs.
        /// </summary>
        /// <param name="environment">The evaluation environment in which this node will be evaluated.</param>
        public override void Evaluate(Environment environment)
        {
            double x = Inputs["x"].Variable.GetDoubleValue();
            // Sorting the points by X lets the formula below assume X1 <= X2. Equal X values also
            // go to the else branch, which swaps the pairs, so the field Y1 then holds the Y2
            // parameter.
            if (Parameters["X1"].Variable.GetDoubleValue() < Parameters["X2"].Variable.GetDoubleValue()) {
                X1 = Parameters["X1"].Variable.GetDoubleValue();
                Y1 = Parameters["Y1"].Variable.GetDoubleValue();
                X2 = Parameters["X2"].Variable.GetDoubleValue();
                Y2 = Parameters["Y2"].Variable.GetDoubleValue();
            }
            else {
                X1 = Parameters["X2"].Variable.GetDoubleValue();
                Y1 = Parameters["Y2"].Variable.GetDoubleValue();
                X2 = Parameters["X1"].Variable.GetDoubleValue();
                Y2 = Parameters["Y1"].Variable.GetDoubleValue();
            }

            double y = 0;
            // When both points share one X the slope cannot be computed, so the output becomes a
            // step. This branch reads the Y1 and Y2 parameters directly, not the swapped fields: x
            // below the shared X gives the Y1 parameter, and any other x gives the Y2 parameter.
            // For example, with X1 = X2 = 30, Y1 = 0 and Y2 = 100, x = 29 gives 0 and x = 30 gives
            // 100.
            if (X1 == X2) {
                if (x < X1) {
                    y = Parameters["Y1"].Variable.GetDoubleValue();
                }
                else {
                    y = Parameters["Y2"].Variable.GetDoubleValue();
                }

                // bs is true for zero and positive results, and bsn is its negation. Both flags
                // and y are written with NowAndGood.
                if (y >= 0.0) {
                    Outputs["bs"].Variable.SetBoolValue(true, Variables.ValueAttributes.NowAndGood);
                    Outputs["bsn"].Variable.SetBoolValue(false, Variables.ValueAttributes.NowAndGood);
                }
                else {
                    Outputs["bs"].Variable.SetBoolValue(false, Variables.ValueAttributes.NowAndGood);
                    Outputs["bsn"].Variable.SetBoolValue(true, Variables.ValueAttributes.NowAndGood);
                }
                Outputs["y"].Variable.SetDoubleValue(y, Variables.ValueAttributes.NowAndGood);
                // Returning here means the slope division below is never reached with a zero
                // denominator.
                return;
            }
            // Slope between the ordered points. X2 - X1 is non-zero on this path because the equal
            // case has already returned.
            double m = (Y2 - Y1) / (X2 - X1);
            // This one expression gives clamped linear interpolation. Between the points, |x-X1| -
            // |x-X2| equals 2x - X1 - X2, which yields the straight line through both points.
            // Below X1 it equals X1 - X2, which cancels to Y1; above X2 it equals X2 - X1, which
            // gives Y2. With the defaults (20, 0) and (50, 100): x = 35 gives 0.5*(3.333*0 + 100)
            // = 50, x = 10 gives 0.5*(3.333*(-30) + 100) = 0, and x = 80 gives 0.5*(3.333*30 +
            // 100) = 100.
            y = .5 * (m * (Math.Abs(x - X1) - Math.Abs(x - X2)) + Y1 + Y2);
            // Same sign rule as the step branch, applied here to the interpolated value.
            if (y >= 0.0) {
                Outputs["bs"].Variable.SetBoolValue(true, Variables.ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(false, Variables.ValueAttributes.NowAndGood);
            }
            else {
                Outputs["bs"].Variable.SetBoolValue(false, Variables.ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(true, Variables.ValueAttributes.NowAndGood);
            }
            Outputs["y"].Variable.SetDoubleValue(y, Variables.ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Returns a copy of this node.
        /// Use this.CopyTerminals(newNode) to create an identical copy having the new Guid.
        /// </summary>
        /// <param name="guid">The Guid that will identify the new node instance.</param>
        /// <returns>A copy of this node.</returns>
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The new node builds its own terminals in its constructor before CopyTerminals is
            // called on it. The point fields need no copying because Evaluate reloads them on
            // every call.
            B70_TwoPointFunctionNode result = new B70_TwoPointFunctionNode(guid);
            this.CopyTerminals(result);
            return result;
        }
        #endregion
    }
}
