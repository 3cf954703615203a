/*
 * Implements a function-block node that drives a three-point actuator through boolean open and
 * close outputs, and estimates the actuator position y in percent by integrating those commands
 * each step. Evaluate reads the measured value x and the setpoint w, and derives open and close
 * pulse lengths from Timpmin, Timpmax and the two travel times. It then picks one behaviour in
 * priority order: a crash drive to an end position while bcrash is set, a full-stroke run when br
 * is set, a periodic run every T seconds, or pulsing scaled to the deviation inside the
 * tolmin/tolmax band. The nested Timer turns a direction and a pulse length into a repeating
 * period of drive followed by stop, and calls back into the node's Open, Close and Stop, which all
 * end in SetOutputs. Initialize must run before Evaluate because it binds the timer to the node
 * and seeds the timestamps and counters; only the mode is persisted.
 */
using System;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Collections;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    /// <summary>
    /// Every field keeps its value between Evaluate calls, so each step continues the sequences
    /// that earlier steps started; the two counters and is_T_protaceni make up those sequence
    /// states.
    /// </summary>
    public class T8_to_T9_ThreePointControllerNode : FunctionNode
    {
        #region Mode

        /// <summary>
        /// Selects how br is read: in normal the br input is sampled each step, in synchronized it
        /// is not read and br keeps its last value.
        /// </summary>
        public enum ModeType
        {
            normal,
            synchronized
        }

        private ModeType m_mode;
        
        public ModeType Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Step of the br run: 1 means its deadline is not set yet, 2 means running until
        /// m_t_synchro; Initialize and the regulation branch reset it to 1.
        /// </summary>
        private int protaceni_pocitadlo;
        /// <summary>
        /// Step of the crash sequence: 1 checks the reversing wait, 2 waits until
        /// m_bcrash_waitingtime, 3 sets m_t_crash, 4 drives until m_t_crash; Initialize and the
        /// regulation branch reset it to 1.
        /// </summary>
        private int bcrash_pocitadlo;
        /// <summary>
        /// Simulation time at which the current br run or periodic run ends.
        /// </summary>
        private double m_t_synchro;
        /// <summary>
        /// Travel time used for run lengths: Tro when bsp is true, otherwise Trc.
        /// </summary>
        private double Trun;
        /// <summary>
        /// Period of the periodic run; T_Enabled refreshes it just before T_Rising_Edge reads it.
        /// </summary>
        private double T;
        /// <summary>
        /// Estimated actuator position in percent, kept within 0..100 by Update_y.
        /// </summary>
        private double m__y;
        private double Tro;
        private double Trc;
        /// <summary>
        /// Pulse lengths at the inner (Timp_) and outer (Timp2_) tolerance edges for each
        /// direction, scaled by the ratio of the travel times in Evaluate.
        /// </summary>
        private double Timp_o;
        private double Timp_c;
        private double Timp2_o;
        private double Timp2_c;
        /// <summary>
        /// Times of the last Open and Close calls; the crash sequence compares against them before
        /// it drives the other way.
        /// </summary>
        private double m_timeopen;
        private double m_timeclose;
        private double m_bcrash_waitingtime;
        /// <summary>
        /// True while a periodic run started by T_Rising_Edge is in progress.
        /// </summary>
        private bool is_T_protaceni;
        private bool b_crash;
        private bool br;
        /// <summary>
        /// Current drive commands; SetOutputs publishes them, and Update_y integrates them on the
        /// next step.
        /// </summary>
        private bool m__close;
        private bool m__open;
        /// <summary>
        /// End time of the crash drive, set in crash step 3.
        /// </summary>
        private double m_t_crash;
        private Timer m_timer;

        #endregion

        #region Variables and terminals

        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;

        /// <summary>
        /// Builds the input, output and parameter terminal sets with their defaults and resets the
        /// runtime state; the constructor calls it, so every instance starts in normal mode with a
        /// stopped timer.
        /// </summary>
        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "enable", null, IVariable.CreateVariable(new BoolVariable("enable", "", false, this), "enable_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bcrash", null, IVariable.CreateVariable(new BoolVariable("bcrash", "", false, this), "bcrash_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "br", null, IVariable.CreateVariable(new BoolVariable("br", "", false, this), "br_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
            // x and w accept double or Int64 variables, and Evaluate reads both as doubles.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"), TerminalStatus.Essential, TerminalPresence.Inactive, typeof(DoubleVariable), typeof(Int64Variable))));
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "w", null, IVariable.CreateVariable(new DoubleVariable("w", "", 0, this), "w_default"), TerminalStatus.Essential, TerminalPresence.Inactive, typeof(DoubleVariable), typeof(Int64Variable))));

            
            m_outputs = new TerminalCollection();
            BoolVariable bv_close = new BoolVariable("close", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "close", bv_close, IVariable.CreateVariable(bv_close, "close_man_val"), TerminalStatus.Essential, TerminalPresence.Mandatory, typeof(BoolVariable))));
            BoolVariable bv_open = new BoolVariable("open", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "open", bv_open, IVariable.CreateVariable(bv_open, "open_man_val"), TerminalStatus.Essential, TerminalPresence.Mandatory, typeof(BoolVariable))));
            // nclose and nopen start true so that they match the complements of close and open,
            // which start false.
            BoolVariable bv_nclose = new BoolVariable("nclose", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "nclose", bv_nclose, IVariable.CreateVariable(bv_nclose, "nclose_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
            BoolVariable bv_nopen = new BoolVariable("nopen", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "nopen", bv_nopen, IVariable.CreateVariable(bv_nopen, "nopen_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
            DoubleVariable dv_y = new DoubleVariable("y", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", dv_y, IVariable.CreateVariable(dv_y, "y_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable))));
            // Tperiod reports the pulse period computed in Evaluate; it is an output, not a
            // setting.
            DoubleVariable dv_tperiod = new DoubleVariable("Tperiod", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "Tperiod", dv_tperiod, IVariable.CreateVariable(dv_tperiod, "Tperiod_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable))));
            
            m_parameters = new TerminalCollection();
            BoolVariable bv_bsp = new BoolVariable("bsp", "", false, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "bsp", bv_bsp, IVariable.CreateVariable(bv_bsp, "bsp_default"), TerminalStatus.Optional, TerminalPresence.Inactive, typeof(BoolVariable))));
            // Defaults: tolmin 1 and tolmax 2 around w, travel times of 65 s, pause T0 of 4 s,
            // pulses from 1.5 to 2.5 s, and a periodic run every 70000 s.
            DoubleVariable dv_tolmin = new DoubleVariable("tolmin", "", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tolmin", dv_tolmin, IVariable.CreateVariable(dv_tolmin, "tolmin_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable dv_tolmax = new DoubleVariable("tolmax", "", 2, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tolmax", dv_tolmax, IVariable.CreateVariable(dv_tolmax, "tolmax_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable dv_tropen = new DoubleVariable("Tropen", "s", 65, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tropen", dv_tropen, IVariable.CreateVariable(dv_tropen, "Tropen_default"), TerminalStatus.Optional, TerminalPresence.Inactive, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable dv_trclose = new DoubleVariable("Trclose", "s", 65, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Trclose", dv_trclose, IVariable.CreateVariable(dv_trclose, "Trclose_default"), TerminalStatus.Optional, TerminalPresence.Inactive, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable dv_t0 = new DoubleVariable("T0", "s", 4, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "T0", dv_t0, IVariable.CreateVariable(dv_t0, "T0_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable dv_timpmin = new DoubleVariable("Timpmin", "s", 1.5, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Timpmin", dv_timpmin, IVariable.CreateVariable(dv_timpmin, "Timpmin_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable dv_timpmax = new DoubleVariable("Timpmax", "s", 2.5, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Timpmax", dv_timpmax, IVariable.CreateVariable(dv_timpmax, "Timpmax_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable dv_t = new DoubleVariable("T", "s", 70000, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "T", dv_t, IVariable.CreateVariable(dv_t, "T_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));

            // The timer is created without its node; Initialize must call InsertNode before
            // Control can drive any output.
            m_mode = ModeType.normal;
            m_t_synchro = m_t_crash = 0;
            m_timer = new Timer();
            b_crash = is_T_protaceni = false;
            m__close = m__open = false;

            ((m_outputs["y"]) as OutputTerminal).Essential = true;
        }
        #endregion


        #region Initialization
        /// <summary>
        /// Creates the node with the given identity and its full terminal set.
        /// </summary>
        public T8_to_T9_ThreePointControllerNode(Guid guid) : base(guid)
        {
            CreateTerminals();
        }

        public T8_to_T9_ThreePointControllerNode()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Prepares a run. The outputs go to stop and the timer gets its back reference and a stop
        /// status. The open and close timestamps start at the current time, so a crash right at the
        /// start still waits Timpmin. The position estimate resumes from the y output, and both
        /// sequence counters restart at 1.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            m_t_synchro = m_t_crash = environment.CurrentSimulationTime;
            Stop(environment);
            m_timer.InsertNode(this);
            m_timer.Status = StatusType.stop;
            m_timeopen = environment.CurrentSimulationTime;
            m_timeclose = environment.CurrentSimulationTime;
            is_T_protaceni = false;
            // Taking y from the output keeps the estimate continuous with whatever value the
            // output already holds.
            m__y = Outputs["y"].Variable.GetDoubleValue();
            is_T_protaceni = false;
            protaceni_pocitadlo = 1;
            bcrash_pocitadlo = 1;
        }

        #endregion

        #region Evaluation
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
        /// <summary>
        /// Runs one control step. Parameters are reread on every step; a change that alters the
        /// period also restarts the timer's phase in Timer.Control.
        /// </summary>
        public override void Evaluate(Environment environment)
        {
           
            double x = Inputs["x"].Variable.GetDoubleValue();
            double w = Inputs["w"].Variable.GetDoubleValue();
            Tro = Parameters["Tropen"].Variable.GetDoubleValue();
            Trc = Parameters["Trclose"].Variable.GetDoubleValue(); 
            double T0 = Parameters["T0"].Variable.GetDoubleValue();
            double timpmin = Parameters["Timpmin"].Variable.GetDoubleValue();
            // The timer needs Timpmin before Control runs, because it uses it for the start delay
            // after a period change.
            m_timer.SetTimpmin(timpmin);
            // Timpmax is raised to at least Timpmin, and T0 is raised to at least Timpmin as well,
            // so the longest pulse is never shorter than the shortest and the pause is never
            // shorter than a minimum pulse.
            double timpmax = Math.Max(timpmin, Parameters["Timpmax"].Variable.GetDoubleValue());
            double tolmin = Parameters["tolmin"].Variable.GetDoubleValue();
            double tolmax = Parameters["tolmax"].Variable.GetDoubleValue();
            T0 = Math.Max(T0, timpmin);

            // Guard on the travel times and pulse settings; if it fails, the outputs are only
            // stopped and y is not updated on that step.
            if (timpmax >= 0 && Tro > 0 && Trc > 0 && timpmax + T0 > 0)
            {

                // The faster direction gets the bare pulse lengths and the slower one is stretched
                // by the travel-time ratio, so a pulse moves the actuator by the same fraction
                // either way. Example: Tro 65, Trc 130, Timpmin 1.5 and Timpmax 2.5 give Timp_o
                // 1.5, Timp_c 3, Timp2_o 2.5 and Timp2_c 5.
                if(Tro<=Trc)
                {
                    Timp_o= timpmin;
                    Timp_c=timpmin*Trc/Tro;
                    Timp2_o=timpmax;
                    Timp2_c=timpmax*Trc/Tro;
                }
                else
                {
                    Timp_o = timpmin * Tro / Trc;
                    Timp_c = timpmin;
                    Timp2_o = timpmax * Tro / Trc;
                    Timp2_c = timpmax;
                }

                // With the example above and T0 4, Tperiod is max(2.5, 5) + 4 = 9 s, so even the
                // longest pulse leaves at least T0 of rest in each period.
                var TPeriod = Math.Max(Timp2_o, Timp2_c) + T0;
                Outputs["Tperiod"].Variable.SetDoubleValue(TPeriod, ValueAttributes.NowAndGood);
                bool bSP = Parameters["bsp"].Variable.GetBoolValue();
                if (bSP)
                { Trun = Tro; }
                else
                { Trun = Trc; }

                // Margin added to run lengths; with Trun 65 it is 16.25 s, and the crash drive
                // then lasts Trun + 2 * delay = 97.5 s.
                var delay = 0.25 * Trun;


                /*inicializace mode - jestli br je on nebo ne - to kvuli standartum*/

                if (m_mode == ModeType.normal)
                {
                    // In synchronized mode this block is skipped, so br keeps its last value,
                    // which is false if normal mode never set it.
                    if (Inputs["br"].Status == TerminalStatus.Essential)
                    { br = Inputs["br"].Variable.GetBoolValue(); }
                    else
                    { br = false; }
                }


                /*inicializace crashe*/
                if (Inputs["bcrash"].Status == TerminalStatus.Essential)
                { b_crash = Inputs["bcrash"].Variable.GetBoolValue(); }
                else
                { b_crash = false; }


                /*update y - musi se updatovat kazdy krok*/
                Update_y(environment);
                // The crash branch has top priority; while bcrash is true, the br run, the
                // periodic run and regulation are all skipped.
                if (b_crash)
                {
                    // With bsp true the crash drive opens. The steps are tested in sequence within
                    // one call, so a counter that advances falls through to the next test at once.
                    if (bSP)
                    {
                        if (bcrash_pocitadlo == 1)        //ochrany proti zachrane kvuli crashi
                        {
                            // If the last close command is more than Timpmin old, opening starts
                            // at once; otherwise the outputs stop and the sequence waits Timpmin
                            // before reversing.
                            if (environment.CurrentSimulationTime - m_timeclose > timpmin)
                            {
                                bcrash_pocitadlo = 3;
                            }
                            else
                            {
                                m_bcrash_waitingtime = environment.CurrentSimulationTime + timpmin;
                                Stop(environment);
                                bcrash_pocitadlo = 2;
                            }
                        }

                        if (bcrash_pocitadlo == 2)
                        {
                            if (environment.CurrentSimulationTime > m_bcrash_waitingtime)
                            {
                                bcrash_pocitadlo = 3;
                            }
                        }
                        if (bcrash_pocitadlo == 3)
                        {
                            // The drive lasts 1.5 * Trun, which is longer than the full travel
                            // time Trun.
                            m_t_crash = environment.CurrentSimulationTime + Trun + 2 * delay;
                            bcrash_pocitadlo = 4;

                        }
                        if (bcrash_pocitadlo == 4)
                        {

                            // After the deadline the outputs stay stopped on every step while
                            // bcrash remains true, and each step pushes the timer's start 12 steps
                            // ahead, so regulation resumes with a fresh pulse phase once bcrash
                            // clears.
                            if (environment.CurrentSimulationTime > m_t_crash)
                            {
                                Stop(environment);
                                m_timer.SetTstartInTheNearFuture(environment);
                                return;
                            }
                            Open(environment);
                            return;

                        }
                    }



                    else
                    {
                        // Mirror of the bsp branch: the reversing wait measures from the last open
                        // command and the drive closes.
                        if (bcrash_pocitadlo == 1)        //ochrany proti zachrane kvuli crashi
                        {
                            if (environment.CurrentSimulationTime - m_timeopen > timpmin)
                            {
                                bcrash_pocitadlo = 3;
                            }
                            else
                            {
                                m_bcrash_waitingtime = environment.CurrentSimulationTime + timpmin;
                                Stop(environment);
                                bcrash_pocitadlo = 2;
                            }
                        }

                        if (bcrash_pocitadlo == 2)
                        {
                            if (environment.CurrentSimulationTime > m_bcrash_waitingtime)
                            {
                                bcrash_pocitadlo = 3;
                            }
                        }
                        if (bcrash_pocitadlo == 3)
                        {
                            m_t_crash = environment.CurrentSimulationTime + Trun + 2 * delay;
                            bcrash_pocitadlo = 4;

                        }
                        if (bcrash_pocitadlo == 4)
                        {

                            if (environment.CurrentSimulationTime > m_t_crash)
                            {
                                Stop(environment);
                                m_timer.SetTstartInTheNearFuture(environment);
                                return;
                            }
                            Close(environment);
                            return;

                        }
                    }


                }

                else
                {
                    // A br run starts only when no periodic run is in progress. If br goes false,
                    // control falls through to the periodic test and to regulation, which resets
                    // protaceni_pocitadlo.
                    if (!is_T_protaceni && br)
                    {
                        if (bSP)
                        {



                            if (protaceni_pocitadlo == 1)
                            {
                                // The run length is the remaining travel to fully open plus delay,
                                // stretched by (T0 + Timpmin) / Timpmin for pulsed driving.
                                // Example: y 40, Trun 65, T0 4 and Timpmin 1.5 give (0.6 * 65 +
                                // 16.25) * 5.5 / 1.5 ≈ 202.6 s.
                                m_t_synchro = environment.CurrentSimulationTime + ((1 - 0.01 * m__y) * Trun + delay) * (T0 + timpmin) / (timpmin);
                                protaceni_pocitadlo = 2;

                            }
                            if (protaceni_pocitadlo == 2)
                            {
                                // After the deadline the outputs stop on every step until br goes
                                // false; counter value 2 keeps the run from restarting.
                                if (environment.CurrentSimulationTime > m_t_synchro)
                                {
                                    Stop(environment);
                                    return;
                                }
                                else
                                {
                                    // Opens through the timer with the maximum pulse length in
                                    // each period.
                                    m_timer.Control(TPeriod, timpmax, StatusType.open, environment);
                                    return;
                                }

                            }
                        }
                        else
                        {
                            if (protaceni_pocitadlo == 1)
                            {
                                // For closing, the remaining travel is y percent of Trun: y 40 and
                                // Trun 65 give (26 + 16.25) * 5.5 / 1.5 ≈ 154.9 s.
                                m_t_synchro = environment.CurrentSimulationTime + (0.01 * m__y * Trun + delay) * (T0 + timpmin) / timpmin;
                                protaceni_pocitadlo = 2;

                            }
                            if (protaceni_pocitadlo == 2)
                            {
                                if (environment.CurrentSimulationTime > m_t_synchro)
                                {
                                    Stop(environment);
                                    return;
                                }
                                else
                                {
                                    m_timer.Control(TPeriod, timpmax, StatusType.close, environment);
                                    return;
                                }
                            }
                        }
                    }

                    else
                    {
                        // T_Enabled is evaluated first and refreshes T, which T_Rising_Edge then
                        // uses. A run starts on the step that crosses a multiple of T and
                        // continues while is_T_protaceni is set.
                        if (T_Enabled() && (T_Rising_Edge(environment) || is_T_protaceni))
                        {
                            if (bSP)
                            {
                                // Control runs on every step of the run, including the step that
                                // ends it, before the deadline is checked.
                                m_timer.Control(TPeriod, timpmax, StatusType.open, environment);
                                if (!is_T_protaceni)
                                {
                                    // The deadline is set only on the starting step, using the
                                    // same length formula as the br run.
                                    m_t_synchro = environment.CurrentSimulationTime + ((1 - 0.01 * m__y) * Trun + delay) * (T0 + timpmin) / (timpmin);
                                    is_T_protaceni = true;
                                    return;
                                }
                                else
                                {
                                    // Once the deadline has passed the flag clears, and the next
                                    // step falls to regulation unless it crosses another multiple
                                    // of T.
                                    if (environment.CurrentSimulationTime > m_t_synchro)
                                    {
                                        is_T_protaceni = false;
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                m_timer.Control(TPeriod, timpmax, StatusType.close, environment);
                                if (!is_T_protaceni)
                                {
                                    m_t_synchro = environment.CurrentSimulationTime + (0.01 * m__y * Trun + delay) * (T0 + timpmin) / timpmin;
                                    is_T_protaceni = true;
                                    return;
                                }
                                else
                                {
                                    if (environment.CurrentSimulationTime > m_t_synchro)
                                    {
                                        is_T_protaceni = false;
                                        return;
                                    }
                                }

                            }

                        }

                        else
                        {
                            // Reaching regulation is what returns both sequence counters to step
                            // 1.
                            is_T_protaceni = false;
                            protaceni_pocitadlo = 1;   //nuluje pocitadla crashe a protaceni          
                            bcrash_pocitadlo = 1;      //crash i prot. delej jen jednou.

                            // Beyond tolmax the full outer pulse is used, between tolmin and
                            // tolmax the pulse is interpolated, and inside tolmin the timer is
                            // told to stop. Example: with w 20, tolmax 2 and x 17, the node opens
                            // with Timp2_o in each period.
                            if (x < w - tolmax)
                            {

                                m_timer.Control(TPeriod, Timp2_o, StatusType.open, environment);
                            }

                            else
                            {
                                if (x > w + tolmax)
                                {
                                    m_timer.Control(TPeriod, Timp2_c, StatusType.close, environment);
                                }
                                else
                                {
                                    if (x < w - tolmin)
                                    {
                                        // Linear from Timp_o at w - tolmin to Timp2_o at w -
                                        // tolmax. Example: w 20, tolmin 1, tolmax 2, x 18.5,
                                        // Timp_o 1.5 and Timp2_o 2.5 give 1.5 + 1 * 0.5 / 1 = 2.0
                                        // s. If tolmax equals tolmin this branch cannot be
                                        // reached, because the outer test already caught x.
                                        double timp = Timp_o + (Timp2_o - Timp_o) * (w - tolmin - x) / (tolmax - tolmin);
                                        m_timer.Control(TPeriod, timp, StatusType.open, environment);

                                    }
                                    else
                                    {
                                        if (x > w + tolmin)
                                        {
                                            // Same interpolation for closing, measured from w +
                                            // tolmin.
                                            double timp = Timp_c + (Timp2_c - Timp_c) * (x - (w + tolmin)) / (tolmax - tolmin);
                                            m_timer.Control(TPeriod, timp, StatusType.close, environment);
                                        }
                                        else
                                        {
                                            // Stop also goes through the timer, so, like the other
                                            // commands, it takes effect only at the next period
                                            // boundary.
                                            m_timer.Control(TPeriod, 0, StatusType.stop, environment);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }

            else
            { Stop(environment); }

        }
        #endregion


        #region Node state and persistence
        /// <summary>
        /// Exposes only the mode as node state.
        /// </summary>
        public override IDictionary GetNodeStateProperties()
        {
            IDictionary node_state_properties = new Hashtable();
            node_state_properties.Add("ModeType", m_mode.ToString());
            return node_state_properties;
        }

        /// <summary>
        /// Only the mode is written; the runtime fields are not persisted.
        /// </summary>
        public override void SaveToXML(XmlWriter writer)
        {
            writer.WriteElementString("ModeType", m_mode.ToString());
        }

        /// <summary>
        /// Scans elements until the end tag of the properties and sets the mode from a ModeType
        /// element. Any exception is swallowed, so the mode keeps whatever value it had when the
        /// exception occurred.
        /// </summary>
        public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
        {
            try
            {
                while (Auxiliary.ReadAndMoveToContent(node_reader))
                {
                    if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement && node_reader.LocalName == "ModeType")
                    { m_mode = (ModeType)Auxiliary.EnumParse(typeof(ModeType), node_reader.ReadString()); }
                    if (IsTerminatingTagOfProperties(node_reader))
                        break;
                }
            }
            catch { }
        }
        #endregion


        #region Timer
        /// <summary>
        /// Direction that Timer latches for each period.
        /// </summary>
        private enum StatusType
        {
            close,
            stop,
            open
        };

        /// <summary>
        /// Turns a direction and a pulse length into a repeating period: the drive command for the
        /// first time_first_part seconds, then stop. New commands are latched only when a period
        /// boundary is crossed, so a pulse in progress keeps its direction and length until its
        /// period ends.
        /// </summary>
        private class Timer
        {
            /// <summary>
            /// Back reference set by InsertNode; Control calls Open, Close and Stop on it.
            /// </summary>
            T8_to_T9_ThreePointControllerNode node;

            private StatusType m_status;
            private double m_time_period;
            /// <summary>
            /// Origin of the period grid; periods start at t_start + k * period.
            /// </summary>
            private double t_start;
            private double time_first_part;
            private double t_impmin;

            public double TimePeriod
            {
                get { return m_time_period; }
                set { m_time_period = value; }
            }

            public StatusType Status
            {
                get { return m_status; }
                set { m_status = value; }
            }

            public Timer()
            {
                m_status = StatusType.stop;
                m_time_period = 0;
                t_start = 0;
                t_impmin = 0;
            }

            public void SetTimpmin(double t_impmin)
            {
                this.t_impmin = t_impmin;
            }

            /// <summary>
            /// Moves the period origin 12 steps ahead, for example 1.2 s with a 0.1 s step, which
            /// restarts the pulse phase without changing the period.
            /// </summary>
            public void SetTstartInTheNearFuture(Environment environment)
            {
                t_start = environment.CurrentSimulationTime + 12 * environment.SimulationDeltaT;
            }

            public void InsertNode(T8_to_T9_ThreePointControllerNode node)
            {
              this.node = node;
            }

            /// <summary>
            /// The parameters shadow the fields of the same name; the names prefixed with this
            /// refer to the stored values.
            /// </summary>
            public void Control(double m_time_period, double time_first_part, StatusType m_status, Environment environment)
            {


               // A new period restarts the grid after 0.999 * Timpmin or 12 steps, whichever is
               // longer; for example, Timpmin 1.5 and a 0.1 s step give 1.4985 s.
               if ((this.m_time_period != m_time_period))
              {
                    this.m_time_period = m_time_period;
                     t_start = environment.CurrentSimulationTime + Math.Max(0.999 * t_impmin, 12 * environment.SimulationDeltaT);
                }

                

                // a and b are the period indices of the previous and the current step. They differ
                // only on the step that crosses a boundary, and only then is the new command
                // latched. Example: period 9, t_start 0 and step 0.1 give a 0 and b 1 at time 9.0.
                long a = (long)Math.Floor((environment.CurrentSimulationTime - environment.SimulationDeltaT - t_start) / m_time_period);
                long b = (long)Math.Floor((environment.CurrentSimulationTime - t_start) / m_time_period);
        
                 if (a != b)
                {
                    this.m_status = m_status;
                    this.time_first_part = time_first_part;
                }

                 // Time into the current period. Before t_start the difference is negative and
                 // C#'s % keeps its sign, so the latched command still applies. Example: with
                 // period 9 and a first part of 2, the actuator is driven from 0 to 2 s and
                 // stopped from 2 to 9 s.
                 double time_so_far = (environment.CurrentSimulationTime - t_start) % this.m_time_period;

                // The three status tests are separate ifs, but only one can match because the
                // latched status holds a single value.
                if (time_so_far <= this.time_first_part)
                {
                    if (this.m_status == StatusType.open)
                      {
                         node.Open(environment);
                     }
                if (this.m_status == StatusType.close)
                {
                    node.Close(environment);
                      }
                        if (this.m_status == StatusType.stop)
                    {
                    node.Stop(environment);
                    return;
                    }
                        
                }
               
                else
                {
                    node.Stop(environment);
                    return;
                }
             


            }

        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Returns whether periodic runs may happen: false if T is not positive, or if the enable
        /// input is marked Essential and is false. Both false cases also clear is_T_protaceni,
        /// which ends any run in progress.
        /// </summary>
        private bool T_Enabled()
        {
            T = Parameters["T"].Variable.GetDoubleValue();
            if (T <= 0)
            {
                return (is_T_protaceni = false);
            }
            else
            {
                if ((Inputs["enable"].Status == TerminalStatus.Essential) && !(Inputs["enable"].Variable.GetBoolValue()))
                {
                    return (is_T_protaceni = false);
                }
                return true;


            }
        }
        /// <summary>
        /// True on the step whose interval crosses a multiple of T. Example: T 70000 and step 0.1
        /// give indices 0 and 1 on the step at time 70000.0.
        /// </summary>
        private bool T_Rising_Edge(Environment environment)
        {
            int nnn1 = (int)Math.Floor((environment.CurrentSimulationTime - environment.SimulationDeltaT) / T);
            int nnn2 = (int)Math.Floor((environment.CurrentSimulationTime) / T);
            if (nnn1 != nnn2)
            { return true; }
            else
                return false;
        }
        /// <summary>
        /// Records the time of the close command for the reversing check in the crash sequence.
        /// </summary>
        private void Close(Environment environment)
        {
            m_timeclose = environment.CurrentSimulationTime;
            m__close = true;
            m__open = false;
            SetOutputs();
        }

        private void Open(Environment environment)
        {
            m_timeopen = environment.CurrentSimulationTime;
            m__close = false;
            m__open = true;
            SetOutputs();
        }

        /// <summary>
        /// Stop leaves m_timeopen and m_timeclose unchanged, so the reversing check measures from
        /// the last actual drive command.
        /// </summary>
        private void Stop(Environment environment)
        {
            m__close = false;
            m__open = false;
            SetOutputs();
        }

        /// <summary>
        /// Publishes the commands together with their complements; nclose and nopen are always the
        /// negations of close and open.
        /// </summary>
        private void SetOutputs()
        {
            Outputs["close"].Variable.SetBoolValue(m__close, ValueAttributes.NowAndGood);
            Outputs["open"].Variable.SetBoolValue(m__open, ValueAttributes.NowAndGood);
            Outputs["nclose"].Variable.SetBoolValue(!m__close, ValueAttributes.NowAndGood);
            Outputs["nopen"].Variable.SetBoolValue(!m__open, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Called on each valid step before any command of that step is issued; m__y also feeds the
        /// lengths of the br and periodic runs.
        /// </summary>
        private void Update_y(Environment environment)
        {
            double update = 0;
            // The position estimate moves by DeltaT / (Trclose or Tropen) * 100 percent per driven step. For
            // example, 0.1 / 65 * 100 ≈ 0.154 % per step, and it is clamped to 0..100. It has to
            // run every step, before the outputs for this step change.
            if (m__close & !m__open) { update = -environment.SimulationDeltaT / Trc * 100; }
            else { if (!m__close & m__open) { update = environment.SimulationDeltaT / Tro * 100; } }
            m__y += update;
            m__y = Math.Min(100, Math.Max(0, m__y));
            // y is published on every valid step, even when the actuator is stopped.
            Outputs["y"].Variable.SetDoubleValue(m__y, ValueAttributes.NowAndGood);
        }
        #endregion


        /// <summary>
        /// Sets the mode from the first element of the activation parameters; a value that matches
        /// neither case leaves the mode unchanged.
        /// </summary>
        public override void ActivateSubfunction(NodeActivation node_activation)
        {
            switch ((ModeType)((object[])node_activation.Parameters)[0])
            {
                case ModeType.normal:
                    {
                        m_mode = ModeType.normal;
                        break;
                    }
                case ModeType.synchronized:
                    {
                        m_mode = ModeType.synchronized;
                        break;
                    }

            }

        }

        /// <summary>
        /// Two nodes of this type match only when their modes are equal as well.
        /// </summary>
        public override bool TypeEquals(FunctionNode other)
        {
            if (base.TypeEquals(other))
            {
                T8_to_T9_ThreePointControllerNode node = other as T8_to_T9_ThreePointControllerNode;
                if (node != null)
                {
                    return (node.Mode == Mode);
                }
            }
            return false;
        }
        /// <summary>
        /// Copies the mode and the terminals; the new node gets fresh runtime state from its
        /// constructor.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            T8_to_T9_ThreePointControllerNode node = new T8_to_T9_ThreePointControllerNode(guid);
            node.Mode = m_mode;
            CopyTerminals(node);
            return node;
        }
    }
}
