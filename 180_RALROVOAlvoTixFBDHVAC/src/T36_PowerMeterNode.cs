/*
 * Turns steps in input x into a power estimate on the power output. Each scan, Evaluate loads x
 * into mx. Whenever mx.Difference exceeds 0.5, it passes the size of that step, the simulation
 * time and the K, decay and omit parameters to a ring buffer of per-step power readings. The
 * buffer derives each reading from the time since the previous step. It can drop the highest and
 * lowest readings, then averages the rest with weights that fall off with age. If the time since
 * the last step exceeds the span the full buffer covers, the output is forced to 0 and the next
 * step restarts the buffer.
 */
namespace RALROVO.AlvoTix.FBDHVAC
{
    using System;
    using RALROVO.EvaluationEngine.FBD;
    using RALROVO.EvaluationEngine.FBD.Terminals;
    using RALROVO.EvaluationEngine.FBD.Variables;
    using Environment = RALROVO.EvaluationEngine.FBD.Environment;

    public class T36_PowerMeterNode : RALROVO.EvaluationEngine.FBD.FunctionNode
	{
		/// <summary>
		/// Built once in CreateTerminals and returned by the Inputs, Outputs and Parameters
		/// overrides; Evaluate looks terminals up here by name, so the names used there must match
		/// the ones created below.
		/// </summary>
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;
        private DoubleVariableMemory mx;
        /// <summary>
        /// Ring buffer of readings; created per instance in CreateTerminals, so every node, clones
        /// included, starts with an empty history.
        /// </summary>
        private PowerRotationMemory pm;
		
		/// <summary>
		/// This function initializes the node terminals.  It is called in the constructor.
		/// The variables are stored in terminals, and also stored in local variables for convenience.
		/// </summary>
		private void CreateTerminals()
		{
			//Create the input terminals
			m_inputs = new TerminalCollection();
            // x is required and accepts either a double or an Int64 variable; Evaluate always
            // reads it as a double.
            DoubleVariable var_x = new DoubleVariable("x", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null,
                IVariable.CreateVariable(var_x, "x_default"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Always,
                typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));

            //Create the output terminals
            m_outputs = new TerminalCollection();
            var_x = new DoubleVariable("power", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "power", var_x,
                IVariable.CreateVariable(var_x, "power_man_val"),
                TerminalStatus.Required, TerminalPresence.Visible, typeof(DoubleVariable))));

            //Create the parameter terminals
            m_parameters = new TerminalCollection();

            // decay defaults to 1, which weights all stored readings equally; Evaluate caps it at
            // 1 and replaces zero or negative values with 1.
            var_x = new DoubleVariable("decay", "", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "decay",
                var_x,
                IVariable.CreateVariable(var_x, "decay_default"),
                TerminalStatus.Optional, TerminalPresence.Visible,
                typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));

            // K scales each step of x into energy; Evaluate uses its absolute value.
            var_x = new DoubleVariable("K", "kWh", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "K",
                var_x,
                IVariable.CreateVariable(var_x, "K_default"),
                TerminalStatus.Optional, TerminalPresence.Visible,
                typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));

            // N is the number of readings averaged, default 16; Setn clamps it into 1..64 on every
            // scan.
            Int64Variable var_i = new Int64Variable("N", "", 16, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "N",
                var_i,
                IVariable.CreateVariable(var_i, "N_default"),
                TerminalStatus.Optional, TerminalPresence.Visible,
                typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));

            // omit is how many of the highest and as many of the lowest readings are left out of
            // the average; its absolute value is used.
            var_i = new Int64Variable("omit", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "omit",
                var_i,
                IVariable.CreateVariable(var_i, "omit_default"),
                TerminalStatus.Optional, TerminalPresence.Visible,
                typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));

            mx = new DoubleVariableMemory();
            pm = new PowerRotationMemory();
        }

        /// <summary>
        /// constructor #1
        /// </summary>
        /// <param name="guid">the guid to attach to this first node</param>
		public T36_PowerMeterNode(Guid guid): base(guid)
		{
			// Terminals, mx and pm must exist before any property or Evaluate call, so both
			// constructors route through here.
			CreateTerminals();
		}
		
        /// <summary>
        /// constructor #2
        /// </summary>
        public T36_PowerMeterNode() : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="reason"></param>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // Seeds mx with x's current value before scanning begins.
            mx.Initialize(this.Inputs["x"].Variable.GetDoubleValue());
        }

        /// <summary>
        /// Gets the input terminals for this node.
        /// </summary>
        public override TerminalCollection Inputs
        {
            get
            {
                return m_inputs;
            }
        }

        /// <summary>
        /// Gets the output terminals for this node.
        /// </summary>
        public override TerminalCollection Outputs
        {
            get
            {
                return m_outputs;
            }
        }

        /// <summary>
        /// Gets the parameter terminals for this node.
        /// </summary>
        public override TerminalCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }

        /// <summary>
        /// This scan evaluates the inputs to set the outputs.
        /// </summary>
        /// <param name="environment">a FBD environment</param>
		public override void Evaluate(Environment environment)
		{
            mx.Val = this.Inputs["x"].Variable.GetDoubleValue();

            // Because N is applied every scan, changing it takes effect at once but empties the
            // history.
            pm.Setn(Parameters["N"].Variable.GetInt64Value());

            // Evaluated before Put, so the scan that ends a long gap still outputs 0 even though
            // it records a new step.
            bool gap_is_long = pm.IsLongDelayBetweenPulses(environment.CurrentSimulationTime);

            if (mx.Difference > .5)
            {
                double K_in_kWh = Math.Abs(Parameters["K"].Variable.GetDoubleValue());
                double decay_a = Math.Min(1, Parameters["decay"].Variable.GetDoubleValue());
                long omit = Math.Abs(Parameters["omit"].Variable.GetInt64Value());

                if (decay_a <= 0)
                {
                    decay_a = 1;
                }

                // Stale readings would distort the new rate, so history is cleared; the following
                // Put then only records this time as the new base and yields no reading.
                if (gap_is_long)
                {
                    pm.ClearAll();
                }

                pm.Put(environment.CurrentSimulationTime, Math.Abs(mx.Difference), K_in_kWh, decay_a, omit);
            }

            // Between steps the last average is held, since OutputPower only changes inside Put or
            // ClearAll.
            if (gap_is_long)
            {
                this.Outputs["power"].Variable.SetDoubleValue(0,
                    ValueAttributes.NowAndGood);
            }
            else
            {
                this.Outputs["power"].Variable.SetDoubleValue(pm.OutputPower,
                    ValueAttributes.NowAndGood);
            }
        }

        private class PowerRotationMemory
        {
            /// <summary>
            /// One reading: its computed power, the time it was stored, and a flag marking it as
            /// trimmed during the current Put.
            /// </summary>
            private struct Power
            {
                public double power;
                public double time;
                public bool omit;
            }

            public double OutputPower
            {
                get { return m_OutputPower; }
            }

            private Power[] p;
            /// <summary>
            /// n is the active ring size; index wraps at n and number never exceeds it.
            /// </summary>
            private long n; // extent of p (1..n)
            private long index;  // current totalizing
            private long number; // number of totalizings in p (1..number)
            private long max_n;

            /// <summary>
            /// Time of the newest step; m_wehavelasttime is false right after ClearAll, until the
            /// first step sets a time base.
            /// </summary>
            private double m_lasttime;
            private bool m_wehavelasttime;
            private double m_OutputPower = 0;

            public PowerRotationMemory()
            {
                // Storage is fixed at 64 slots, and Setn only changes how many are used.
                p = new Power[max_n = 64];
                n = 1;
                ClearAll();
            }

            public void ClearAll()
            {
                index = -1;
                number = 0;
                m_OutputPower = 0;
                m_lasttime = 0;
                m_wehavelasttime = false;
            }

            public void Setn(long n)
            {
                // For example, N = 16 gives 16, zero or negative gives 1, and 100 gives 64.
                long Newn = Math.Max(1, Math.Min(n, this.max_n));
                if (this.n != Newn)
                {
                    this.n = Newn;
                    ClearAll();
                }
            }

            public void Put(double time, double abs_deltax, double K_in_kWh, double decay_a, long omit)
            {
                long i0, istart;
                double d0, d1;
                double Expsum = 0.0;

                m_OutputPower = 0;

                //put 
                if (!m_wehavelasttime)
                {
                    m_lasttime = time;
                    m_wehavelasttime = true;
                }
                else
                {
                    // Once number reaches n, advancing index overwrites the oldest reading.
                    index++;
                    if (index == n)
                    {
                        index = 0;
                    }

                    p[index].time = time;
                    number++;
                    if (number > n)
                    {
                        number = n;
                    }

                    // Example: K = 1, a step of 2 and 120 time units since the previous step give
                    // 3600 * 1 * 2 / 120 = 60.
                    p[index].power = 3600.0 * K_in_kWh * abs_deltax / (time - m_lasttime);   // that is, 1 pulse per minute = 60 kW

                    // sum
                    if (number == 1)
                    {
                        m_OutputPower = p[index].power;
                        m_lasttime = time;
                    }
                    else
                    {
                        // Finds the oldest stored slot: while the ring is not full, index equals
                        // number - 1, so istart is 0; once full, adding number (equal to n) wraps
                        // it.
                        istart = index - (number - 1);
                        if (istart < 0)
                        {
                            istart += number;
                        }
                        // Chosen so the oldest reading weighs exactly decay_a and the newest
                        // weighs 1, because exp(-d0 * (time - oldest)) = decay_a; decay 1 gives d0
                        // = 0 and a plain mean.
                        d0 = -Math.Log(decay_a) / (time - p[istart].time);

                        for (long m = number - 1; m >= 0; m--) // num 3 => erase 2,1,0  2 => 1,0  1 => 0  0 => --
                        {
                            i0 = index - m;
                            if (i0 < 0)
                            {
                                i0 += n;
                            }
                            // Flags are recomputed over the current window on every Put, so
                            // earlier trimming does not carry over.
                            p[i0].omit = false;
                        }
                        // Each round marks the lowest and the highest unmarked reading; for
                        // example, omit 2 with 8 readings marks four of them.
                        for (long q = 1; q <= omit; q++)
                        {
                            long i_min, i_max;
                            i_max = i_min = index;
                            // Seeds both min and max with the oldest unmarked reading; if every
                            // reading is already marked, both stay at index.
                            for (long m = number - 1; m >= 0; m--) // num 3 => m:2,1,0  2 => 1,0  1 => 0  0 => --
                            {
                                i0 = index - m;
                                if (i0 < 0)
                                {
                                    i0 += n;
                                }
                                if (!p[i0].omit)
                                {
                                    i_max = i_min = i0;
                                    break;
                                }
                            }
                            for (long m = number - 1; m >= 0; m--) // num 3 => m:2,1,0  2 => 1,0  1 => 0  0 => --
                            {
                                i0 = index - m;
                                if (i0 < 0)
                                {
                                    i0 += n;
                                }
                                if (!p[i0].omit)
                                {
                                    if (p[i0].power < p[i_min].power)
                                    {
                                        i_min = i0;
                                    }
                                    if (p[i0].power > p[i_max].power)
                                    {
                                        i_max = i0;
                                    }
                                }
                            }
                            // If all remaining powers are equal, i_min and i_max are the same
                            // slot, so only one reading is marked that round.
                            p[i_min].omit = p[i_max].omit = true;
                        }
                        for (long m = number - 1; m >= 0; m--) // num 3 => m:2,1,0  2 => 1,0  1 => 0  0 => --
                        {
                            i0 = index - m;
                            if (i0 < 0)
                            {
                                i0 += n;
                            }
                            // Trimming applies only with at least 2 * omit + 2 readings, so at
                            // least two survive; with omit 1, three readings are all averaged and
                            // four lose their min and max.
                            if (!p[i0].omit || number <= 2L * omit + 1)
                            {
                                m_OutputPower += Math.Exp(-d0 * (time - p[i0].time)) * p[i0].power;
                                Expsum += Math.Exp(-d0 * (time - p[i0].time));
                            }
                        }
                        // Divides by the total weight to get a weighted mean; Expsum is positive
                        // because at least one reading always contributes a positive exponential.
                        m_OutputPower /= Expsum;
                        m_lasttime = time;
                    }
                }
            }

            /// <summary>
            /// Reports a long gap only once the ring is full, when the time since the newest step
            /// exceeds the span from the oldest stored step to the newest; for example, oldest 10,
            /// newest 40, now 71 gives 31 &gt; 30.
            /// </summary>
            public bool IsLongDelayBetweenPulses(double currentTime)
            {
                if (this.m_wehavelasttime && this.n == this.number)
                {
                    // With a full ring, the slot after index is the oldest reading, the next one
                    // to be overwritten.
                    long i0 = (index + 1) % (this.n);
                    if (m_lasttime - p[i0].time < currentTime - m_lasttime)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <param name="guid">A new guid</param>
        /// <returns>a clone of this node with a specific guid</returns>
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The constructor gives the clone its own fresh mx and empty history;
            // base.CopyTerminals is then applied to it, so no reading history carries over.
            T36_PowerMeterNode n = new T36_PowerMeterNode(guid);
            base.CopyTerminals(n);
            return n;
        }

	}
	
}
