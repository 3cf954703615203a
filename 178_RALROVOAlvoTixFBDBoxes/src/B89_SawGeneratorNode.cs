/*
 * Produces a repeating waveform as a function block. Each period of Tmin + Tramp + Tmax holds MIN,
 * ramps linearly to MAX, then holds MAX, and the time left in the period is published as Tres.
 * CreateTerminals builds the terminals once per construction. Initialize sets the cycle start and
 * seeds the enable memory, and Evaluate derives the phase from elapsed simulation time on each
 * call. The fields m_start and Tres keep state between evaluations, so disabling with pausing set
 * can freeze the cycle and later resume it at the same phase.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// Evaluate looks terminals up by name, so the names registered in CreateTerminals ("enable",
    /// "y", "Tres", "MIN", "MAX", "Tmin", "Tramp", "Tmax", "pausing") must stay in step with it.
    /// </summary>
    public class B89_SawGeneratorNode: FunctionNode 
    {	
		private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;
        /// <summary>
        /// Simulation time the current cycle is measured from; the phase is the time since this
        /// value modulo the period, and a rising edge of enable moves it.
        /// </summary>
        double m_start;
        /// <summary>
        /// Holds the enable value between evaluations so that a change from false to true can be
        /// reported as a rising edge.
        /// </summary>
        private BoolVariableMemory m__enable;
        /// <summary>
        /// Time remaining in the period as of the last evaluation; it starts at 0 and is kept while
        /// paused so re-enabling can resume at the same phase.
        /// </summary>
        double Tres;
       
		//***************************************************************
		//				PRIVATE METHODS
		//***************************************************************
		
		/// <summary>
        /// It initializes the terminal collections
        /// </summary>
        /// 
        private void CreateTerminals()
        {
            // Initialize the input terminal collection
            m_inputs = new TerminalCollection();
            // Enable defaults to true; Initialize and Evaluate read it only when its terminal
            // status is Mandatory, otherwise the generator runs freely.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "enable", null, IVariable.CreateVariable(new BoolVariable("enable", "", true, this), "enable_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, new Type[] { (typeof(BoolVariable)) })));
			
            // Initialize the output terminal collection
            m_outputs = new TerminalCollection();
            DoubleVariable yVariable = new DoubleVariable("y", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", yVariable, IVariable.CreateVariable(yVariable, "y_man_val"), TerminalStatus.Mandatory, TerminalPresence.Mandatory, new Type[] { (typeof(DoubleVariable)) })));
            // Tres is in seconds and is written on every evaluation path, whereas y is left
            // untouched while paused.
            DoubleVariable tresVariable = new DoubleVariable("Tres", "s", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "Tres", tresVariable, IVariable.CreateVariable(tresVariable, "Tres_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, new Type[] { (typeof(DoubleVariable)) })));
            // initialize the parameter terminal collection

            m_parameters = new TerminalCollection();
            // With the defaults (MIN 0, MAX 1, Tmin 0, Tramp 1, Tmax 0) the signal ramps from 0 to
            // 1 over a 1 s period. Each numeric parameter accepts a double or an Int64 variable
            // and is read through GetDoubleValue.
            DoubleVariable minVariable = new DoubleVariable("MIN", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "MIN", minVariable, IVariable.CreateVariable(minVariable, "MIN_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, new Type[] { (typeof(DoubleVariable)), (typeof(Int64Variable)) })));
            DoubleVariable maxVariable = new DoubleVariable("MAX", "", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "MAX", maxVariable, IVariable.CreateVariable(maxVariable, "MAX_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, new Type[] { (typeof(DoubleVariable)), (typeof(Int64Variable)) })));
            DoubleVariable tminVariable = new DoubleVariable("Tmin", "s", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tmin", tminVariable, IVariable.CreateVariable(tminVariable, "Tmin_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, new Type[] { (typeof(DoubleVariable)), (typeof(Int64Variable)) })));
            DoubleVariable trampVariable = new DoubleVariable("Tramp", "s", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tramp", trampVariable, IVariable.CreateVariable(trampVariable, "Tramp_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, new Type[] { (typeof(DoubleVariable)), (typeof(Int64Variable)) })));
            DoubleVariable tmaxVariable = new DoubleVariable("Tmax", "s", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tmax", tmaxVariable, IVariable.CreateVariable(tmaxVariable, "Tmax_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, new Type[] { (typeof(DoubleVariable)), (typeof(Int64Variable)) })));
            // pausing selects what disabling does: true freezes y and Tres and later resumes the
            // phase, false drops y to MIN and restarts the cycle on re-enable.
            BoolVariable pausingVariable = new BoolVariable("pausing", "", true, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "pausing", pausingVariable, IVariable.CreateVariable(pausingVariable, "pausing_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, new Type[] { (typeof(BoolVariable)) })));
            m__enable = new BoolVariableMemory();
        }
		
		/***************************************************************
		 * 								CONSTRUCTORS
		 ***************************************************************/
        public B89_SawGeneratorNode(Guid guid): base(guid)
        {
            CreateTerminals();
        }
        /// <summary>
        /// The parameterless constructor uses Guid.Empty as the node identifier.
        /// </summary>
        public B89_SawGeneratorNode(): this(Guid.Empty)
        {}
		
		/***************************************************************
		 * 								INITIALIZATION
		 ***************************************************************/
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // When enable is not read, m_start is never moved again, so the waveform phase stays
            // fixed relative to this moment.
            m_start = environment.CurrentSimulationTime;
            if (Inputs["enable"].Status == TerminalStatus.Mandatory)
            {
                m__enable.Initialize(Inputs["enable"].Variable.GetBoolValue());
            }
            else
            {
                // With enable not read, the memory is seeded as enabled, matching the input's
                // default.
                m__enable.Initialize(true);
            }
        }

        /***************************************************************
		 * 								PROPERTIES
		 ***************************************************************/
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

        /***************************************************************
		 * 								EVALUATION
		 ***************************************************************/
        public override void Evaluate(Environment environment)
        {
            double Tmin = Parameters["Tmin"].Variable.GetDoubleValue();
            double Tramp = Parameters["Tramp"].Variable.GetDoubleValue();
            double Tmax = Parameters["Tmax"].Variable.GetDoubleValue();
		
            // Period length; for example Tmin=1, Tramp=2, Tmax=1 gives T=4.
            double T = Tmin + Tramp + Tmax;
            double MIN = Parameters["MIN"].Variable.GetDoubleValue();
            double MAX = Parameters["MAX"].Variable.GetDoubleValue();
            // Inverted limits, negative durations or a zero period stop generation. T=0 would make
            // the modulo below produce NaN, so y is parked at the smaller limit and Tres at 0.
            if (MAX < MIN || Tmin < 0 || Tramp < 0 || Tmax < 0 || T <= 0)
            {
                Outputs["y"].Variable.SetDoubleValue(System.Math.Min(MIN, MAX), ValueAttributes.NowAndGood);
                Outputs["Tres"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
                return;
            }
            if (Inputs["enable"].Status == TerminalStatus.Mandatory)
            {
                m__enable.Val = Inputs["enable"].Variable.GetBoolValue();
                if (m__enable.Val == false)
                {
                    // Paused: y keeps its last value and Tres re-reports the remainder stored
                    // before disabling.
                    if (Parameters["pausing"].Variable.GetBoolValue())
                    {
                        Outputs["Tres"].Variable.SetDoubleValue(Tres, ValueAttributes.NowAndGood);
                        return;
                    }
                    // Not pausing: the output drops to MIN with no remaining time, and m_start is
                    // reset on the next rising edge.
                    Outputs["y"].Variable.SetDoubleValue(MIN, ValueAttributes.NowAndGood);
                    Outputs["Tres"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
                    return;
                }

                if (m__enable.IsRisingEdge)
                {
                    if (Parameters["pausing"].Variable.GetBoolValue())
                    {
                        // Moves the start back so the phase resumes. With T=4 and Tres=2.5 stored,
                        // enabling at time 20 gives m_start=18.5, so t=1.5 and Tres is 2.5 again.
                        m_start = environment.CurrentSimulationTime - (T - Tres);
                    }
                    else
                    {
                        // Restarts at phase 0, so the output begins a fresh MIN hold.
                        m_start = environment.CurrentSimulationTime;
                    }
                }
            }

            // Phase within the period, e.g. 6 s elapsed with T=4 gives t=2.
            double t = (environment.CurrentSimulationTime - m_start) % T;
            // Stored for the pausing path; at t=0 it equals the whole period T.
            Tres = T - t;
            Outputs["Tres"].Variable.SetDoubleValue(Tres, ValueAttributes.NowAndGood);
			
            // The boundary t=Tmin counts as the MIN hold.
            if (t <= Tmin)
            {
                Outputs["y"].Variable.SetDoubleValue(MIN, ValueAttributes.NowAndGood);
            }
            else if (t >= Tmin + Tramp)
            {
                // When Tramp is 0, every t above Tmin lands here, so the ramp branch never divides
                // by zero.
                Outputs["y"].Variable.SetDoubleValue(MAX, ValueAttributes.NowAndGood);
            }
            else
            {
                // Linear ramp: with MIN=0, MAX=10, Tmin=1, Tramp=2 and t=2, y = 0 + 10*(2-1)/2 =
                // 5.
                Outputs["y"].Variable.SetDoubleValue(MIN + (MAX - MIN) * (t - Tmin) / Tramp, ValueAttributes.NowAndGood);
            }
        }
		
		/***************************************************************
		 * 								VIRTUAL COPY
		 ***************************************************************/
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The clone gets fresh terminals from its constructor before CopyTerminals fills them;
            // m_start and Tres are not set here.
            B89_SawGeneratorNode retVal = new B89_SawGeneratorNode(guid);
            CopyTerminals(retVal);
            return retVal;
        }
    }
}
