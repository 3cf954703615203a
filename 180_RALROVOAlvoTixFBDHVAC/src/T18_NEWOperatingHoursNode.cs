/*
 * Counts operating time in seconds on the time output by adding SimulationDeltaT for each
 * evaluation while bx is true. A rising edge on bset resets the count to the tinit parameter and
 * stamps tset with the current UTC seconds since 1970. When the enable input is connected and
 * false, counting is frozen. The count is kept in a double and rounded for output. Current and
 * previous input samples are kept in fields for edge detection, and Initialize reloads the count
 * and stamp from the stored output values. Save requests are raised after a reset and on every
 * evaluation while bx is true.
 */
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using System;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    public class T18_NEWOperatingHoursNode : RALROVO.EvaluationEngine.FBD.FunctionNode
    {
        /******** terminals creation ***********/

        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        private void CreateTerminals()
        {
            /*Inputs*/
            m_inputs = new TerminalCollection();
            // enable has an effect only when connected, meaning its status is UseProvisional;
            // otherwise counting is always allowed.
            m_inputs.AddTerminal(
                new InputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "enable", null, 
                        IVariable.CreateVariable(new BoolVariable("enable", "", false, this), "enable_default"),
                        TerminalStatus.Specified, TerminalPresence.Optional,
                        typeof(BoolVariable)
                    )
                )
            );
            m_inputs.AddTerminal(
                new InputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "bx", null, 
                        IVariable.CreateVariable(new BoolVariable("bx", "", false, this), "bx_default"),
                        TerminalStatus.UseProvisional, TerminalPresence.Mandatory,
                        typeof(BoolVariable)
                    )
                )
            );
            // Left unconnected, bset keeps mbset false, so the count is never reset.
            m_inputs.AddTerminal(
                new InputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "bset", null,
                        IVariable.CreateVariable(new BoolVariable("bset", "", false, this), "bset_default"),
                        TerminalStatus.Specified, TerminalPresence.Optional,
                        typeof(BoolVariable)
                    )
                )
            );
            /*Outputs*/
            m_outputs = new TerminalCollection();
            Int64Variable time = new Int64Variable("time", "s", 0, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "time", time, IVariable.CreateVariable(time, "time_man_val"),
                        TerminalStatus.UseProvisional, TerminalPresence.Optional,
                        typeof(Int64Variable)
                    )
                )
            );
            Int64Variable tset = new Int64Variable("tset", "s", 0, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "tset", tset, IVariable.CreateVariable(tset, "tset_man_val"),
                        TerminalStatus.Specified, TerminalPresence.Optional,
                        typeof(Int64Variable)
                    )
                )
            );
            /*Parameters*/
            m_parameters = new TerminalCollection();
            // Two variable types are accepted, but the value is always read with GetInt64Value.
            Int64Variable tinit = new Int64Variable("tinit", "s", 0, this);
            m_parameters.AddTerminal(
                new ParameterTerminal(
                    TerminalParameters.CreateParameters(
                        this, "tinit", tinit,
                        IVariable.CreateVariable(tinit, "tinit_default"),
                        TerminalStatus.Specified, TerminalPresence.Optional,
                        typeof(DoubleVariable), typeof(Int64Variable)
                    )
                )
            );
            
            // These defaults cover the time between construction and Initialize.
            mbset = mbset_prev = false;
            mbx = mbx_prev = false;
            mtset = (long)0;

            ((OutputTerminal)Outputs["time"]).Essential = true;
            ((OutputTerminal)Outputs["tset"]).Essential = true;
        }

        /********** constructors ***********/

        public T18_NEWOperatingHoursNode(Guid guid) : base(guid)
        {
            CreateTerminals();
        }

        public T18_NEWOperatingHoursNode() : this(Guid.Empty) { }

        /********* Local Vars ***********/

        bool mbset;
        bool mbset_prev;
        bool mbx;
        bool mbx_prev;
        /// <summary>
        /// The count is kept as a double because start-up adds half steps; with a DeltaT of 1 the
        /// count moves in 0.5 s increments.
        /// </summary>
        double m_time;
        long mtset;

        /**************** initialization ******************/

        public override void Initialize(Environment environment, InitializationReason reason)
        {
            if (Inputs["bset"].Status == TerminalStatus.UseProvisional)
            {
                mbset = Inputs["bset"].Variable.GetBoolValue();                
                mbset_prev = mbset;
            }
            else
            {
                mbset = false;
                mbset_prev = false;
            }
            // A bset already high at initialization clears the previous sample, so if it is still
            // high at the next enabled evaluation, that evaluation sees a rising edge and resets
            // the count.
            if (mbset) mbset_prev = false;
            mbx = Inputs["bx"].Variable.GetBoolValue();
            // Matching the previous sample to the current bx means a machine already running at
            // start gets full steps, not a start-up half step.
            mbx_prev = mbx;
     	    // Restoring from the outputs makes the accumulated hours and the reset stamp survive a
     	    // restart, provided the output values were saved.
     	    m_time = (double)(Outputs["time"].Variable.GetInt64Value()); // use stored time
            mtset = Outputs["tset"].Variable.GetInt64Value();            // use stored time
        }

        /***************** Properties ******************/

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

        /***************** evaluation ******************/

        public override void Evaluate(Environment environment)
        {
            // tset is re-published on every call, including disabled ones, so it keeps showing the
            // last reset stamp.
            Outputs["tset" ].Variable.SetInt64Value(mtset, ValueAttributes.NowAndGood);
            if( (Inputs["enable"].Status == TerminalStatus.UseProvisional ) && 
                ( ! (Inputs["enable"].Variable.GetBoolValue()) ) ) 
            {
                // bx and bset are not read while disabled, so after re-enabling, edges are
                // compared with the samples taken before the pause; the time output is left at its
                // last value.
                mbx_prev = mbx;
		        mbset_prev = mbset;
                return;
            }
            mbx = Inputs["bx"].Variable.GetBoolValue();
	        if(Inputs["bset"].Status == TerminalStatus.UseProvisional)
            {
                mbset = Inputs["bset"].Variable.GetBoolValue();
            }

	        // A reset takes precedence: on that evaluation no run time is added, even if bx is
	        // true.
	        if ( (!mbset_prev) && (mbset ) )
	        {
	            m_time = (double)(Parameters["tinit"].Variable.GetInt64Value());
	            Outputs["time"].Variable.SetInt64Value((Int64)Math.Round(m_time), ValueAttributes.NowAndGood);
                DateTime utc_now = environment.CurrentUtcTime;
                DateTime sTime   = new DateTime(1970, 1, 1);
                TimeSpan t       = utc_now - sTime;
                double secondsSinceEpoch = t.TotalSeconds;
	            // Example: a clock reading of 86400.6 s after the epoch is stored as 86401.
	            mtset = (long)(Math.Round(secondsSinceEpoch));
                Outputs["tset" ].Variable.SetInt64Value(mtset, ValueAttributes.NowAndGood);
	            // Saving soon after a reset keeps the new count and stamp from being lost.
	            environment.SetSaveRequest(FunctionNode.DefaultFunctionNodeSaveDelay);
	        }
	        else
	        {
	            // Samples high-high add a full step, low-high adds half a step, and high-low adds
	            // nothing. Example: with DeltaT 10, the start adds 5 and the next running step
	            // adds 10, giving 15.
	            if ( (mbx_prev) && (mbx) ) 
                {
		            m_time += environment.SimulationDeltaT;
                }
                // account for a half time stamp when the machine starts
                if ((!mbx_prev) && (mbx))
                {
                    m_time += 0.5*environment.SimulationDeltaT;
                }
	            // Math.Round rounds halves to the even number, so a count of 2.5 is shown as 2 and
	            // 3.5 as 4.
	            Outputs["time" ].Variable.SetInt64Value((Int64)Math.Round(m_time), ValueAttributes.NowAndGood);
	        }
            // The request is repeated on each evaluation while the machine runs, keeping the
            // stored count recent.
            if (mbx)
            {
	            environment.SetSaveRequest(FunctionNode.DefaultFunctionNodeSaveDelay);
            }
            // The previous samples are updated only on enabled evaluations that do not return
            // early, which is how the edge checks above see the last values.
            mbx_prev = mbx;
            mbset_prev = mbset;
        }

        /********************** cloning ********************/

        public override FunctionNode VirtualClone(Guid guid)
        {
            // The new node gets fresh terminals and default state fields, and CopyTerminals is
            // then called with it; the running count is restored only when Initialize reads the
            // outputs.
            T18_NEWOperatingHoursNode node = new T18_NEWOperatingHoursNode(guid);
            this.CopyTerminals(node);
            return node;
        }
    }
}
