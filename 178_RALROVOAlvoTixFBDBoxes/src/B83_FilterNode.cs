using System;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes {
    /// <summary>
    /// Smooths input x with an exponential average whose time constant is parameter DT, in seconds.
    /// Input samples are first averaged over fixed 0.05 s periods, so the filter step does not
    /// depend on the engine's step size.
    /// </summary>
    public class B83_FilterNode : RALROVO.EvaluationEngine.FBD.FunctionNode {
        #region Node State

        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        #endregion /* Node State */

        #region Helper Methods

        private double mXDT;

        private double mXT;				// Casova konstanta filtru
        private double mXT_prev;		// Minula puvodni hodnota prumerovaci doby
        private double mXy;				// Vystup
        private double mXy_prev;		// Minuly vystup
        private double mXQ;				// Pomocna X promenna
        /// <summary>
        /// Number of filter steps since the last reset. It is set to 1 whenever DT changes and is
        /// used as the exponent for the normalisation sum.
        /// </summary>
        private long   mXI;				// Celkovy pocet simulacnich kroku od posledniho spousteni
        private double dt_buffer;		// Doba naplneni bufferu
        private double x_buffer;		// Soucet vzorku bufferu
        private double n_buffer;		// Pocet vzorku bufferu

        #endregion /* Helper Methods */

        #region Node Construction

        private void CreateTerminals() {
            // Allocate input terminal collection
            m_inputs = new TerminalCollection();

            // x variable.
            DoubleVariable in_x = new DoubleVariable("x", "", 0, this);

            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                this,
                "x", // Name.
                null,
                IVariable.CreateVariable(in_x, "x_default"), // Default value.
                TerminalStatus.Visible, // Presence.
                TerminalPresence.Optional, // Usage.
                typeof(DoubleVariable), typeof(Int64Variable)))); // Default Data type + Supported data types.

            // Allocate output terminal collection
            m_outputs = new TerminalCollection();

            // y variable.
            DoubleVariable out_y = new DoubleVariable("y", "", 0, this);

            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,
                "y",
                out_y,
                IVariable.CreateVariable(out_y, "y_man_val"),
                TerminalStatus.Visible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(DoubleVariable)))); // Data type.

            // Allocate parameter terminal collection
            m_parameters = new TerminalCollection();

            // a variable.
            DoubleVariable param_a = new DoubleVariable("a", "", 0, this);

            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this,
                "a",
                param_a,
                IVariable.CreateVariable(param_a, "a_default"), // Default value.
                TerminalStatus.Invisible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(DoubleVariable), typeof(Int64Variable)))); // Default data type, supported data types.

            // DT variable.
            DoubleVariable param_DT = new DoubleVariable("DT", "s", 90, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this,
                "DT",
                param_DT,
                IVariable.CreateVariable(param_DT, "DT_default"), // Default value.
                TerminalStatus.Invisible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(DoubleVariable), typeof(Int64Variable)))); // Default data type, supported data types.
        }

        public B83_FilterNode(Guid guid)
          : base(guid) {
            CreateTerminals();
        }

        public B83_FilterNode()
          : this(Guid.Empty) {
        }

        #endregion /* Node Construction */

        #region FunctionNode Interface

        /// <summary>
        /// Starts the output at the current input, so the first output before the buffer fills is
        /// not zero.
        /// </summary>
        public override void Initialize(
          EvaluationEngine.FBD.Environment environment,
          EvaluationEngine.FBD.InitializationReason reason
          ) {
            // Initialize state variables.
            mXDT = 0.05;						/* RCW period  */
            mXy = mXy_prev = Inputs["x"].Variable.GetDoubleValue();	/* Start value */
            mXQ = 0;		   				    /* Average Norm */

            mXI = 1;	/* The number of calls from the beginning */

            dt_buffer = x_buffer = 0; // Buffer data reset
            n_buffer = 0; // Buffer data reset
        }

        public override TerminalCollection Inputs { get { return m_inputs; } }
        public override TerminalCollection Outputs { get { return m_outputs; } }
        public override TerminalCollection Parameters { get { return m_parameters; } }

        public override void Evaluate(EvaluationEngine.FBD.Environment environment) {

            // Read inputs.
            mXT = Math.Max(0, Parameters["DT"].Variable.GetDoubleValue());

            // A time constant of zero or less means no filtering. Input passes straight through,
            // and the buffer and normalisation state are left as they are.
            if (mXT <= 1e-8) {
              mXy = mXy_prev = Inputs["x"].Variable.GetDoubleValue();
              // Output is equal to input, quit
              Outputs["y"].Variable.SetDoubleValue(mXy, ValueAttributes.NowAndGood);
              return;
            }

            double alpha;

            // Per-step decay factor. Example: with DT = 90 and a 0.05 s period, alpha = 1 / (1 +
            // 0.2 / 90), which is about 0.99778. A larger DT gives an alpha closer to 1 and more
            // smoothing.
            alpha = 1 / (1 + 4 * mXDT / mXT);
            
            // A new time constant restarts the average from the next period. Otherwise the old sum
            // of weights would not match the new alpha.
            if (mXT_prev != mXT) {
              mXQ = 0;
              mXI = 1;
            }
            mXT_prev = mXT;
          
            // Collects engine steps until one filter period has passed. Example: with 10 ms engine
            // steps, 5 samples are averaged into one filter input.
            dt_buffer += environment.SimulationDeltaT;
            n_buffer++;
            x_buffer += Inputs["x"].Variable.GetDoubleValue();
            // Until the period is complete, y keeps its last written value.
            if (dt_buffer < mXDT || n_buffer == 0) {
                return;
            }

            double x = x_buffer / n_buffer; // Average input
            n_buffer = 0; // Start new buffering interval
            dt_buffer = 0; x_buffer = 0; // Start new buffering interval

            // First step after a reset or a DT change: the weight sum is 1 and the history is
            // dropped, so the output equals the first period's average.
            if (mXI == 1) {
              mXQ = 1;
              mXy_prev = 0;
            } else {
              // Q is the running sum 1 + alpha + alpha^2 + ..., which matches the weights held in
              // mXy. Dividing by Q gives a true weighted mean even while the history is short.
              // After step 2, Q = 1 + alpha and y = alpha*x1 + x2.
              mXQ = mXQ + Math.Pow(alpha, mXI - 1);
              mXy_prev = mXy;
            }
                
            // The step counter stops growing at 1e9. By then alpha^(mXI-1) adds effectively
            // nothing to Q.
            if (mXI <= 1000000000) mXI++;

            // Unnormalised sum of period averages, each older one decayed by alpha once more per
            // step.
            mXy = alpha * mXy_prev + x;

            // Only the normalised value is written out. mXy itself stays unnormalised for the next
            // step.
            Outputs["y"].Variable.SetDoubleValue(mXy / mXQ, ValueAttributes.NowAndGood);
        }

        public override EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid) {
            // Create a new instance of B83_FilterNode with a given guid.
            B83_FilterNode guidnode = new B83_FilterNode(guid);

            // Create clones of itself's terminals & get set values
            CopyTerminals(guidnode);

            return guidnode;
        }

        #endregion /* FunctionNode Interface */
    }
}
