/*
 * Sounds the PC speaker through the Win32 Beep call, driven by the boolean input bx and the
 * parameters freq and deltat. Evaluate picks a mode from the sign of deltat on every cycle. With
 * deltat above zero, a rising edge of bx starts one beep of deltat seconds. With deltat zero or
 * below, bx held true keeps a series of 300 ms beeps going. The beeps run on thread-pool workers
 * so Evaluate does not block, and the volatile fields m_beep_running and m_keep_running are what
 * Evaluate and those workers share.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;


namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B108_NEWBeepNode : FunctionNode
    {
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;
        
        #region constructor
        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            BoolVariable bx = new BoolVariable("bx", "", false, this);
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                    this,
                    "bx",
                    null,
                    IVariable.CreateVariable(bx, "bx_default"),
                    TerminalStatus.Connected,
                    TerminalPresence.Hidden,
                    typeof(BoolVariable))));            

            m_outputs = new TerminalCollection();

            m_parameters = new TerminalCollection();
            DoubleVariable freq = new DoubleVariable("freq", "Hz", 200, this);
            m_parameters.AddTerminal(new ParameterTerminal(
               TerminalParameters.CreateParameters(
                   this,
                   "freq",
                   freq,
                   IVariable.CreateVariable(freq, "freq_default"),
                   TerminalStatus.Unconnected,
                   TerminalPresence.Essential,
                   typeof(DoubleVariable),
                   typeof(Int64Variable))));
            
            DoubleVariable deltat = new DoubleVariable("deltat", "s", 1, this);
	        m_parameters.AddTerminal(new ParameterTerminal(
	           TerminalParameters.CreateParameters(
	               this,
	               "deltat",
	               deltat,
	               IVariable.CreateVariable(deltat, "deltat_default"),
	               TerminalStatus.Unconnected,
	               TerminalPresence.Essential,
	               typeof(DoubleVariable),
                   typeof(Int64Variable))));

            mbx = new BoolVariableMemory();
            mdelta_t_is_positive = new BoolVariableMemory();
        }

        /// <summary>
        /// Length in milliseconds of each continuous-mode beep; it also sets how often the worker
        /// rechecks its loop condition.
        /// </summary>
        const uint m_fixed_period = 300;

        /// <summary>
        /// Countdown of beeps the continuous worker may still finish. Each Evaluate with bx true
        /// resets it to 3, so once resets stop the worker finishes at most three more beeps of 300
        /// ms, counting one already under way.
        /// </summary>
        private volatile int m_keep_running = 3;
        private const int m_max_non_refreshered_runs = 3;

        public B108_NEWBeepNode(Guid guid)
            : base(guid)
        {
            this.CreateTerminals();
        }

        public B108_NEWBeepNode()
            : this(Guid.Empty)
        {
        }
        #endregion constructor

        #region init_and_eval
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            // Seeds the edge memories with the present bx and sign of deltat, so the first
            // Evaluate compares against the start-up values.
            mbx.Initialize(Inputs["bx"].Variable.GetBoolValue());
            m_beep_running = false;
            
            if (Parameters["deltat"].Variable.GetDoubleValue() > 0)
            {
                mdelta_t_is_positive.Initialize(true);
            }
            else
            {
                mdelta_t_is_positive.Initialize(false);
            }
        }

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

        #region Beep
        /// <summary>
        /// Win32 Beep blocks the calling thread for dwDuration milliseconds, which is why it is
        /// called only from thread-pool workers.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool Beep(
               uint dwFreq,
               uint dwDuration);
        #endregion Beep

        #region variable declarations
        private BoolVariableMemory mbx;
        /// <summary>
        /// Set while a worker is queued or beeping, and read and written by both Evaluate and the
        /// workers; it stops Evaluate from queuing a second worker.
        /// </summary>
        private volatile bool m_beep_running;
        
        private BoolVariableMemory mdelta_t_is_positive;
        

        #endregion variable declarations
                
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {            
            double deltat = Parameters["deltat"].Variable.GetDoubleValue();
            if (deltat > 0)
            {
                mdelta_t_is_positive.Val = true;
            }
            else
            {
                mdelta_t_is_positive.Val = false;
            }

            mbx.Val = Inputs["bx"].Variable.GetBoolValue();

            if (!mdelta_t_is_positive.Val)
            {
                // deltat <= 0, continuous beeping
                if (mbx.Val)
                {
                    // The countdown is refreshed on each cycle with bx true, so the worker keeps
                    // beeping as long as refreshes arrive before the count reaches zero.
                    m_keep_running = m_max_non_refreshered_runs;
                    if (!m_beep_running)
                    {
                        m_beep_running = true;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.MyBeep_FixedPeriod), null);
                    }
                }
                else    // bx = false
                {
                    // The worker sees the cleared flag at its next loop check, so a beep already
                    // sounding still finishes its 300 ms.
                    m_beep_running = false;
                }
            }
            else // deltat > 0, fixed length beeping
            {
                // On a switch from continuous to fixed-length mode the flag is cleared, which ends
                // a continuous worker still looping and lets the next bx rising edge start a timed
                // beep.
                if (mdelta_t_is_positive.IsRisingEdge)
                {
                    m_beep_running = false;
                }

                // A bx rising edge that arrives while a timed beep is still sounding is ignored
                // rather than queued.
                if (!m_beep_running && mbx.IsRisingEdge)
                {
                    m_beep_running = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.MyBeep), null);
                }
            }
        }
        
        private void MyBeep(object state)
        {
            // Parameters are read on the worker thread when it starts, for example freq 440.4
            // gives 440 Hz and deltat 0.25 gives 250 ms.
            int it_freq = (int)Math.Round(Parameters["freq"].Variable.GetDoubleValue());
            int it_deltat_ms = (int)Math.Round(1000 * Parameters["deltat"].Variable.GetDoubleValue());

            // A deltat that rounds to 0 ms, such as 0.0004 s, plays nothing but still clears the
            // flag so later edges can start a beep.
            if (it_deltat_ms <= 0)
            {
                m_beep_running = false;
                return;
            }
            if (it_freq <= 0)
            {
                it_freq = 200;
            }

            Beep((uint)it_freq, (uint)it_deltat_ms);
            // Cleared only after the blocking Beep returns, so edges during the beep cannot start
            // overlapping sounds.
            m_beep_running = false;
        }

        private void MyBeep_FixedPeriod(object state)
        {
            while (m_beep_running && m_keep_running > 0)
            {
                // freq is re-read before each beep, so a pitch change is heard from the next 300
                // ms beep on.
                int it_freq = (int)Math.Round(Parameters["freq"].Variable.GetDoubleValue());
                if (it_freq <= 0)
                {
                    it_freq = 200;
                }
                
                Beep((uint)it_freq, m_fixed_period);

                m_keep_running = m_keep_running - 1;
            }            
        }
        
        #endregion init_and_eval

        #region virtual_clone
        public override FunctionNode VirtualClone(Guid guid)
        {
            B108_NEWBeepNode answer = new B108_NEWBeepNode(guid);
            CopyTerminals(answer);

            return answer;
        }
        #endregion virtual_clone
    }
}
