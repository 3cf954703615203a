/*
 * Turns an analogue input x into a count y that keeps rising across input wraparounds, using the
 * formula y = x - x0 + add. On every Evaluate, x is taken into a memory variable. A negative
 * Difference grows the add offset and the wrap counter, and starts a pulse on boverfl that lasts
 * about one simulation second. A rising edge on bset re-bases the count to zero at the present x.
 * CreateTerminals builds the terminals and zeroes the state, Initialize reloads the running state
 * from the output variables, and Evaluate writes every output back each cycle.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Analogue incremental counter with overflow handling.
	/// </summary>
	public class B107_NEWAnalogueIncrementalCounterNode : FunctionNode 
	{
        /// <summary>
        /// Terminal sets built once by CreateTerminals and returned by the Inputs, Outputs and
        /// Parameters properties; Evaluate and Initialize look terminals up by name in them.
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_parameters;
        private TerminalCollection m_outputs;

        /// <summary>
        /// Memories holding the current and last value of x and bset, which give Difference,
        /// LastVal and IsRisingEdge between cycles.
        /// </summary>
        private DoubleVariableMemory mx;
        private BoolVariableMemory mbset;
        /// <summary>
        /// Simulation time at which the current boverfl pulse began; it starts at 0 and Initialize
        /// does not reset it.
        /// </summary>
        double boverfl_tstart;

        /// <summary>
        /// Running state: accumulated offset, baseline x, wrap count and pulse flag, which together
        /// give y = x - x0 + add.
        /// </summary>
        double m__add;
        double m__x0;
        Int64  m__noverfl;
        bool   m__boverfl;

        private void CreateTerminals()
        {
            //
            // Input terminals
            //
            m_inputs = new TerminalCollection();
            {
                DoubleVariable v = new DoubleVariable("x",""  , 0, this);
                // The x input accepts DoubleVariable or Int64Variable sources; Evaluate always
                // reads it as a double.
                m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,"x",null,IVariable.CreateVariable(v,"x_default") ,TerminalStatus.Required, TerminalPresence.SOLE, typeof(DoubleVariable), typeof(Int64Variable))));
            }
            {
                BoolVariable v = new BoolVariable("bset",""  , false, this);
                m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,"bset",null,IVariable.CreateVariable(v,"bset_default") ,TerminalStatus.Optional, TerminalPresence.PERM, typeof(BoolVariable))));
            }
            
            //
            // Output terminals
            //
            m_outputs = new TerminalCollection();
            {
                DoubleVariable v = new DoubleVariable("y",""  , 0, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,"y" ,v,IVariable.CreateVariable(v,"y_man_val"), TerminalStatus.Required, TerminalPresence.PERM, typeof(DoubleVariable))));
            }
            {
                DoubleVariable v = new DoubleVariable("Ky",""  , 0, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,"Ky" ,v,IVariable.CreateVariable(v,"Ky_man_val"), TerminalStatus.Required, TerminalPresence.PERM, typeof(DoubleVariable))));
            }
            {
                DoubleVariable v = new DoubleVariable("add",""  , 0, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,"add",v,IVariable.CreateVariable(v,"add_man_val"), TerminalStatus.Optional, TerminalPresence.PERM, typeof(DoubleVariable))));
            }
            {
                DoubleVariable v = new DoubleVariable("x0",""  , 0, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,"x0" ,v,IVariable.CreateVariable(v,"x0_man_val"), TerminalStatus.Optional, TerminalPresence.PERM, typeof(DoubleVariable))));
            }
            {
                BoolVariable v = new BoolVariable("boverfl",""  , false, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,"boverfl" ,v,IVariable.CreateVariable(v,"boverfl_man_val"), TerminalStatus.Optional, TerminalPresence.PERM, typeof(BoolVariable))));
            }
            {
                Int64Variable v = new Int64Variable("noverfl",""  , 0, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,"noverfl" ,v,IVariable.CreateVariable(v,"noverfl_man_val"), TerminalStatus.Optional, TerminalPresence.PERM, typeof(Int64Variable))));
            }
            {
                DoubleVariable v = new DoubleVariable("xlast",""  , 0, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,"xlast" ,v,IVariable.CreateVariable(v,"xlast_man_val"), TerminalStatus.Optional, TerminalPresence.PERM, typeof(DoubleVariable))));
            }


            //
            // Parameter terminals
            //
            m_parameters = new TerminalCollection();

            {
                DoubleVariable v = new DoubleVariable("step",""  , 1, this);
                // Parameter defaults are step 1, overfl 0, K 1 and Ky0 0, so by default a wrap
                // adds the drop plus one step and Ky equals y.
                m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this,"step",v,IVariable.CreateVariable(v,"step_default") ,TerminalStatus.Optional, TerminalPresence.PERM, typeof(DoubleVariable), typeof(Int64Variable))));
            }
            
            {
                DoubleVariable v = new DoubleVariable("overfl",""  , 0, this);
                m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this,"overfl",v,IVariable.CreateVariable(v,"overfl_default") ,TerminalStatus.Optional, TerminalPresence.PERM, typeof(DoubleVariable), typeof(Int64Variable))));
            }
            
            {
                DoubleVariable v = new DoubleVariable("K",""  , 1, this);
                m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this,"K",v,IVariable.CreateVariable(v,"K_default") ,TerminalStatus.Optional, TerminalPresence.PERM, typeof(DoubleVariable), typeof(Int64Variable))));
            }
            
            {
                DoubleVariable v = new DoubleVariable("Ky0",""  , 0, this);
                ParameterTerminal par = new ParameterTerminal(TerminalParameters.CreateParameters(this,"Ky0",v,IVariable.CreateVariable(v,"Ky0_default") ,TerminalStatus.Optional, TerminalPresence.PERM, typeof(DoubleVariable), typeof(Int64Variable)));
                m_parameters.AddTerminal(par);
            }
            // The state starts at zero here, and the four outputs flagged Essential below are
            // exactly the ones Initialize reads back.
            mx        = new DoubleVariableMemory();
            mbset     = new BoolVariableMemory 	();
            boverfl_tstart = 0;

            m__x0 = m__add = 0.0;
            m__noverfl = 0;

            ((OutputTerminal)m_outputs["add"]).Essential = true;
            ((OutputTerminal)m_outputs["x0"]).Essential = true;
            ((OutputTerminal)m_outputs["xlast"]).Essential = true;
            ((OutputTerminal)m_outputs["noverfl"]).Essential = true;
        }

        public B107_NEWAnalogueIncrementalCounterNode(Guid guid) : base(guid) 
        {
            CreateTerminals();
        }
        /// <summary>
        /// Parameterless construction uses Guid.Empty as the node id.
        /// </summary>
        public B107_NEWAnalogueIncrementalCounterNode() : this(Guid.Empty)
        {
        }

        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // bset is followed only while its terminal status is Required; otherwise mbset stays
            // false and no reset edge can occur.
            if(Inputs["bset"].Status == TerminalStatus.Required)
            {
                mbset.Initialize(Inputs["bset"].Variable.GetBoolValue());
            }
            else
            {
                mbset.Initialize(false);
            }

            // The running state is restored from the output variables, so a node keeps its count
            // across initialization; boverfl is not restored and always restarts as false.
            m__add   = Outputs["add"   ].Variable.GetDoubleValue();
            m__x0    = Outputs["x0"    ].Variable.GetDoubleValue();
            mx.Initialize(Outputs["xlast"].Variable.GetDoubleValue());
            m__noverfl = Outputs["noverfl"].Variable.GetInt64Value();
            m__boverfl = false;
        }
        public override TerminalCollection Inputs
        {
            get
            {
                return m_inputs;
            }
        }
        public override TerminalCollection Outputs
        {
            get
            {
                return m_outputs;
            }
        }
        public override TerminalCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }


		//
		// This method is actually executing all the node's logic
		//
		public override void Evaluate(Environment environment)
		{
            // Length in simulation seconds of the boverfl pulse that follows a wrap.
            const double AD_TO_FD_SETTLE_TIME = 1;
            mx.Val = Inputs["x"].Variable.GetDoubleValue();
            if(Inputs["bset"].Status == TerminalStatus.Required)
            {
                mbset.Val = Inputs["bset"].Variable.GetBoolValue();
            }

            // overfl is clamped to be non-negative and step is made positive, so a negative
            // parameter cannot make a wrap decrease the count.
            double overfl    = Math.Max(0,Parameters["overfl"].Variable.GetDoubleValue());
            double step      = Math.Abs  (Parameters["step"].Variable.GetDoubleValue());

            // A negative Difference on mx counts as a wrap; its size decides nothing, so any drop
            // in x, however small, is handled this way.
            if(mx.Difference < 0)
            {
                if(overfl <= 0.0000001)
                {
                    // With no overflow span set, add absorbs the drop plus one step so that y
                    // continues one step past its last value: if the last x is 9, the new x is 0
                    // and step is 1, add grows by 10 and y goes from 9 to 10 (with x0 = 0).
                    m__add += mx.LastVal + step - mx.Val;
                }
                else
                {
                    // With an overflow span set, that fixed amount is added on each wrap: with
                    // overfl = 100, x going from 99 to 2 gives y = 2 + 100 = 102.
                    m__add += (overfl);
                }

				// Start overflow marker if it was not started
				if(!m__boverfl)
				{
					// A wrap during a pulse that is already active does not restart the timer, so
					// the pulse ends one second after the first wrap.
					boverfl_tstart = environment.CurrentSimulationTime;
					m__boverfl = true;
				}
                m__noverfl++;
            }
            
			// Stop overflow marker AD_TO_FD_SETTLE_TIME seconds after overflow
			if(environment.CurrentSimulationTime-boverfl_tstart >= AD_TO_FD_SETTLE_TIME)
			{
				// The check also runs on the cycle that set the flag, but the elapsed time there
				// is 0, so the pulse lasts at least one cycle.
				m__boverfl = false;				
			}

            // The reset comes after the wrap handling, so on a cycle with both, the wrap's
            // addition is discarded and y becomes exactly 0.
            if(mbset.IsRisingEdge)
            {
                m__add = 0;
                m__x0  = mx.Val;
                m__noverfl = 0;
                environment.SetSaveRequest(FunctionNode.DefaultFunctionNodeSaveDelay);            
            }
            else if (mx.Val != mx.LastVal)
            {
                // A change in x asks for a save as well, so the restored xlast, add and x0 track
                // the latest cycle.
                environment.SetSaveRequest(FunctionNode.DefaultFunctionNodeSaveDelay);
            }
            // With no wrap and no reset, y is simply x minus the baseline plus the offset; after a
            // reset, y is 0 at the present x.
            double y = mx.Val - m__x0 + m__add;

			// Assign outoputs
            Outputs["y"        ].Variable.SetDoubleValue (y,                        ValueAttributes.NowAndGood);
			// Ky is the linear scaling K*y + Ky0, for example K = 2, Ky0 = 5 and y = 10 give 25;
			// both parameters are read anew on each cycle.
			Outputs["Ky"       ].Variable.SetDoubleValue (Parameters["K" ].Variable.GetDoubleValue()*y + Parameters["Ky0"].Variable.GetDoubleValue(),ValueAttributes.NowAndGood);
            Outputs["add"      ].Variable.SetDoubleValue (m__add,                   ValueAttributes.NowAndGood);
            Outputs["x0"       ].Variable.SetDoubleValue (m__x0,                    ValueAttributes.NowAndGood);
			Outputs["xlast"    ].Variable.SetDoubleValue (mx.Val,                   ValueAttributes.NowAndGood);
			Outputs["boverfl"  ].Variable.SetBoolValue   (m__boverfl,               ValueAttributes.NowAndGood);
            Outputs["noverfl"  ].Variable.SetInt64Value  (m__noverfl,               ValueAttributes.NowAndGood);
		}

		//
		// Virtual clone. Just fills the contents of given object with ref of this object.
		//
		public override FunctionNode VirtualClone(Guid guid)
		{
            // The clone's constructor builds fresh terminals and zeroed state before
            // base.CopyTerminals is applied, so runtime fields such as the pulse start time are
            // not carried over.
            B107_NEWAnalogueIncrementalCounterNode clone = new B107_NEWAnalogueIncrementalCounterNode(guid);
            base.CopyTerminals       (clone);
			return clone;
		}

	}
}
