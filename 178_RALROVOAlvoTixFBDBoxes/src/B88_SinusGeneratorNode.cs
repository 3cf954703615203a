/*
 * Produces a sine wave between MIN and MAX with a period of T seconds of simulation time, plus
 * Tres, the time left in the current period. Initialize anchors phase zero at the current
 * simulation time in m_start and seeds the enable memory, and Evaluate derives elapsed time from
 * m_start on each call. When enable is wired, a false value either freezes y (pausing true) or
 * parks it at the midpoint (pausing false). A rising edge then moves m_start so the wave either
 * resumes its phase or restarts at zero. The Tres field carries the last remaining time across
 * calls so that a paused wave can resume where it stopped.
 */
namespace RALROVO.AlvoTix.FBDBoxes
{
    using RALROVO.EvaluationEngine.FBD;
    using RALROVO.EvaluationEngine.FBD.Terminals;
    using RALROVO.EvaluationEngine.FBD.Variables;
    using System;

    public class B88_SinusGeneratorNode : FunctionNode
    {
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;
        /// <summary>
        /// Simulation time treated as phase zero; elapsed time within a period is measured from
        /// here.
        /// </summary>
        private double m_start;
        /// <summary>
        /// Holds the previous enable value so Evaluate can tell when enable turns true.
        /// </summary>
        private BoolVariableMemory m__enable;
        /// <summary>
        /// Remaining time in the period as of the last running evaluation; it is read back while
        /// paused and when resuming.
        /// </summary>
        private double Tres;

        private void CreateTerminals()
        {
            this.m_inputs = new TerminalCollection();

            BoolVariable variable1 = new BoolVariable("enable", "", true, this);
            // enable defaults to true with CONST status; while it stays CONST, Evaluate skips all
            // enable logic and the wave always runs.
            this.m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "enable", null, IVariable.CreateVariable(variable1, "enable_default"), TerminalStatus.CONST, TerminalPresence.OPTIONAL, new System.Type[] { typeof(BoolVariable) })));
            this.m_outputs= new TerminalCollection();
            
            DoubleVariable variable2 = new DoubleVariable("y", "", 0, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", variable2, IVariable.CreateVariable(variable2, "y_man_val"), TerminalStatus.VARIABLE, TerminalPresence.OPTIONAL, new Type[] { typeof(DoubleVariable) })));
            DoubleVariable variable3 = new DoubleVariable("Tres", "s", 0, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "Tres", variable3, IVariable.CreateVariable(variable3, "Tres_man_val"), TerminalStatus.CONST, TerminalPresence.OPTIONAL, new Type[] { typeof(DoubleVariable) })));
            
            this.m_parameters = new TerminalCollection();
            DoubleVariable variable4 = new DoubleVariable("MIN", "", 0, this);
            // MIN, MAX and T accept double or Int64 variables; Evaluate reads all of them with
            // GetDoubleValue.
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "MIN", variable4, IVariable.CreateVariable(variable4, "MIN_default"), TerminalStatus.CONST, TerminalPresence.OPTIONAL, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            DoubleVariable variable5 = new DoubleVariable("MAX", "", 1, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "MAX", variable5, IVariable.CreateVariable(variable5, "MAX_default"), TerminalStatus.CONST, TerminalPresence.OPTIONAL, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            DoubleVariable variable6 = new DoubleVariable("T", "s", 5, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "T", variable6, IVariable.CreateVariable(variable6, "T_default"), TerminalStatus.CONST, TerminalPresence.OPTIONAL, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            BoolVariable variable7 = new BoolVariable("pausing", "", true, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "pausing", variable7, IVariable.CreateVariable(variable7, "pausing_default"), TerminalStatus.CONST, TerminalPresence.OPTIONAL, new Type[] { typeof(BoolVariable) })));
            this.m__enable = new BoolVariableMemory();
        }

        public B88_SinusGeneratorNode(Guid guid) : base(guid)
        {
            this.CreateTerminals();
        }

        public B88_SinusGeneratorNode() : this(Guid.Empty)
        {
        }

        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            this.m_start = environment.CurrentSimulationTime;
            // Seeds the edge memory with the wired enable value, or with true when enable is
            // constant, so the edge check starts from the state at initialization.
            if (Inputs["enable"].Status == TerminalStatus.VARIABLE)
            {
                this.m__enable.Initialize(Inputs["enable"].Variable.GetBoolValue());
            }
            else
            {
                this.m__enable.Initialize(true);
            }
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
            double T = Parameters["T"].Variable.GetDoubleValue();
            double MIN = Parameters["MIN"].Variable.GetDoubleValue();
            double MAX = Parameters["MAX"].Variable.GetDoubleValue();

            // Settings are checked before enable, so no enable edges are recorded while the
            // settings are invalid; y is pinned to the smaller bound, so MIN = 2 and MAX = 1 give
            // y = 1 and Tres = 0.
            if ((MAX < MIN) || (T <= 0))
            {
                // incorrect parameters
                Outputs["y"].Variable.SetDoubleValue(Math.Min(MIN, MAX), ValueAttributes.NowAndGood);
                Outputs["Tres"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
                return;
            }

            if (Inputs["enable"].Status == TerminalStatus.VARIABLE)
            {
                this.m__enable.Val = Inputs["enable"].Variable.GetBoolValue();
                if (this.m__enable.Val == false)
                {
                    // When pausing, y is not written at all, so it keeps its last value while the
                    // stored Tres is published again.
                    if (Parameters["pausing"].Variable.GetBoolValue())
                    {
                        // Pause => Keep last position
                        Outputs["Tres"].Variable.SetDoubleValue(this.Tres, ValueAttributes.NowAndGood);
                        return;
                    }
                    else
                    {
                        // Set output to central position, and reset time to 0
                        Outputs["y"].Variable.SetDoubleValue(0.5 * (MIN+MAX), ValueAttributes.NowAndGood);
                        Outputs["Tres"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
                        return;
                    }
                }
                // the block will run because m__enable.Val == true
                if (this.m__enable.IsRisingEdge)
                {
                    // With pausing, m_start is placed so that elapsed time equals T - Tres: with T
                    // = 5 and Tres = 3 at the pause, resuming at time 100 gives m_start = 98 and t
                    // = 2, which continues the same phase.
                    if (Parameters["pausing"].Variable.GetBoolValue())
                    {
                        //restore at the position before the block was paused
                        m_start = environment.CurrentSimulationTime - (T - this.Tres); 
                    }
                    else
                    {
                        // set at 0
                        m_start = environment.CurrentSimulationTime;
                    }
                }
            }
            
            
            // The remainder folds elapsed time into a single period, so once simulation time has
            // reached m_start, t lies in [0, T) and Tres = T - t lies in (0, T].
            double t = (environment.CurrentSimulationTime - this.m_start) % T;
            this.Tres = T - t;
            Outputs["Tres"].Variable.SetDoubleValue(this.Tres, ValueAttributes.NowAndGood);
            // Scaling the sine by half the span around the midpoint keeps y within MIN..MAX; with
            // MIN 0, MAX 1, T 5 and t = 1.25, sin(pi/2) = 1 gives y = 1.
            Outputs["y"].Variable.SetDoubleValue(0.5 * (MIN + MAX+(MAX-MIN) * Math.Sin((2.0 * Math.PI) * t / T)), ValueAttributes.NowAndGood);
        }

        public override FunctionNode VirtualClone(Guid guid)
        {
            // The clone gets fresh terminal collections from the Guid constructor before
            // base.CopyTerminals is applied; m_start, Tres and the enable memory are left at their
            // fresh values.
            B88_SinusGeneratorNode node = new B88_SinusGeneratorNode(guid);
            base.CopyTerminals(node);
            return node;
        }

        
    }
}
