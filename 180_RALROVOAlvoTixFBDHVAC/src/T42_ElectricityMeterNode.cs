/*
 * Turns three raw energy counter inputs (active, inductive and capacitive) into continuous totals.
 * The totals survive resets and roll-overs, are scaled to output values, and also give a power
 * factor. A quarter-hour time grid is aligned to a pulse counter input and drives the quarter
 * outputs. Each Evaluate call updates all three counters first and then cos_fi from their scaled
 * results. It then reads the q pulse to adjust the clock correction, and finally derives the
 * quarter outputs and a short new-quarter signal from the corrected time. Reset points, roll-over
 * sums and the last raw inputs are persisted through SaveToXML and LoadFromXML, and Initialize
 * decides whether the stored time correction can be reused.
 */
using System;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Xml;
using System.Xml.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.IO.Compression;
using System.Collections;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    /// <summary>
    /// Function block holding per-counter state (m_x0, m_add and edge memories) and
    /// quarter-alignment state (the m_HW_ stamps and m_HW_Q_TimeDiff), shared across Evaluate
    /// calls.
    /// </summary>
    public class T42_ElectricityMeterNode : FunctionNode
    {
        //***************************

        #region ptr_man

        /// <summary>
        /// Duration of a quarter in seconds.
        /// </summary>        
        const int Q_Duration = 900;

        /// <summary>
        /// Built once by CreateTerminals in the constructor and returned by the Inputs, Outputs and
        /// Parameters overrides; every terminal lookup by name depends on the names registered
        /// there.
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// The numeric values (ACT = 0, CAP = 1, IND = 2) are used as indexes into m_add and m_x0,
        /// so their count must match the three-element arrays.
        /// </summary>
        public enum CounterKind
        {
            ACT,
            CAP,
            IND
        }

        /// <summary>
        /// Registers every input, output and parameter terminal by name; the string keys used here
        /// are the ones that UpdateCounter builds from "x", "bx", "y", "Ky", "Ky0" and "K" plus a
        /// suffix, so names and suffixes must stay in step.
        /// </summary>
        private void CreateTerminals()
        {
            // *** Inputs ***
            m_inputs = new TerminalCollection();
            //use default and build
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                this, "q", null, IVariable.CreateVariable(new Int64Variable("q", "", 0,this), "q_default"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable), typeof(DoubleVariable) }))
            );
            // Raw counter readings; values are read as doubles, so an Int64 source is also
            // accepted.
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                this, "x_act", null, IVariable.CreateVariable(new DoubleVariable("x_act", "", 0,this), "x_act_default"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable), typeof(Int64Variable) }))
            );
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                this, "x_ind", null, IVariable.CreateVariable(new DoubleVariable("x_ind", "", 0,this), "x_ind_default"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable), typeof(Int64Variable) }))
            );
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                this, "x_cap", null, IVariable.CreateVariable(new DoubleVariable("x_cap", "", 0,this), "x_cap_default"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable), typeof(Int64Variable) }))
            );
            // Reset inputs; only their rising edge, detected through the matching
            // BoolVariableMemory, resets the counter.
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                this, "bx_act_rst", null, IVariable.CreateVariable(new BoolVariable("bx_act_rst", "", 0,this), "bx_act_rst_default"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(BoolVariable) }))
            );
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                this, "bx_cap_rst", null, IVariable.CreateVariable(new BoolVariable("bx_cap_rst", "", 0,this), "bx_cap_rst_default"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(BoolVariable) }))
            );
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                this, "bx_ind_rst", null, IVariable.CreateVariable(new BoolVariable("bx_ind_rst", "", 0,this), "bx_ind_rst_default"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(BoolVariable) }))
            );
            /****************************/
            // *** Outputs ***
            m_outputs = new TerminalCollection();
            // The local time after the quarter correction has been added, written by
            // HandleTimeOutputs.
            DateTimeVariable e_time = new DateTimeVariable("e_time", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "e_time", e_time, IVariable.CreateVariable(e_time, "e_time_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DateTimeVariable) }))
            );

            // Seconds of clock correction applied to local time; hidden, and read back in
            // Initialize to restore the correction after a restart.
            Int64Variable time_diff = new Int64Variable("time_diff", "s", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "time_diff", time_diff, IVariable.CreateVariable(time_diff, "time_diff_man_val"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable), typeof(Int64Variable) }))
            );
            // Start of the current quarter on the corrected clock; also read back by Initialize
            // and by SignalNewQuarter to detect a quarter change.
            DateTimeVariable q_start = new DateTimeVariable("q_start", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "q_start", q_start, IVariable.CreateVariable(q_start, "q_start_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DateTimeVariable) }))
            );
            // Seconds elapsed within the current quarter, range 0 up to below 900.
            DoubleVariable q_time = new DoubleVariable("q_time", "s", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "q_time", q_time, IVariable.CreateVariable(q_time, "q_time_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable), typeof(Int64Variable) }))
            );
            // One-based index of the quarter within the day, from 1 to 96.
            DoubleVariable q_order = new DoubleVariable("q_order", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "q_order", q_order, IVariable.CreateVariable(q_order, "q_order_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable), typeof(Int64Variable) }))
            );
            // Stays true for roughly the first 5 seconds of a new quarter; set and cleared only in
            // SignalNewQuarter.
            BoolVariable q_signal = new BoolVariable("q_signal", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "q_signal", q_signal, IVariable.CreateVariable(q_signal, "q_signal_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(BoolVariable) }))
            );
            // True while the quarter pulse and the local clock disagree by more than q_offset, or
            // before a second pulse has confirmed the grid.
            BoolVariable sync_err = new BoolVariable("sync_err", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "sync_err", sync_err, IVariable.CreateVariable(sync_err, "sync_err_man_val"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(BoolVariable) }))
            );
            // Unscaled totals since the last reset, including roll-over sums.
            DoubleVariable y_act = new DoubleVariable("y_act", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "y_act", y_act, IVariable.CreateVariable(y_act, "y_act_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable) }))
            );
            DoubleVariable y_ind = new DoubleVariable("y_ind", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "y_ind", y_ind, IVariable.CreateVariable(y_ind, "y_ind_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable) }))
            );
            DoubleVariable y_cap = new DoubleVariable("y_cap", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "y_cap", y_cap, IVariable.CreateVariable(y_cap, "y_cap_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable) }))
            );
            // Scaled totals, computed as K * y + Ky0.
            DoubleVariable Ky_act = new DoubleVariable("Ky_act", "kWh", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "Ky_act", Ky_act, IVariable.CreateVariable(Ky_act, "Ky_act_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable) }))
            );
            DoubleVariable Ky_ind = new DoubleVariable("Ky_ind", "kVar", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "Ky_ind", Ky_ind, IVariable.CreateVariable(Ky_ind, "Ky_ind_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable) }))
            );
            DoubleVariable Ky_cap = new DoubleVariable("Ky_cap", "kVar", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "Ky_cap", Ky_cap, IVariable.CreateVariable(Ky_cap, "Ky_cap_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable) }))
            );
            // Power factor computed by UpdateCosFi from the three Ky outputs.
            DoubleVariable cos_fi = new DoubleVariable("cos_fi ", "", 0,this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this, "cos_fi", cos_fi, IVariable.CreateVariable(cos_fi, "cos_fi_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional,
                new Type[] { typeof(DoubleVariable) }))
            );

            /****************************/
            // *** Parameters ***
            m_parameters = new TerminalCollection();
            // Constant offsets added to the scaled outputs; the default is 0.
            DoubleVariable Ky0_act = new DoubleVariable("Ky0_act", "", 0,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this, "Ky0_act", null, IVariable.CreateVariable(Ky0_act, "Ky0_act_default"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable), typeof(DoubleVariable) }))
            );
            DoubleVariable Ky0_ind = new DoubleVariable("Ky0_ind", "", 0,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this, "Ky0_ind", null, IVariable.CreateVariable(Ky0_ind, "Ky0_ind_default"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable), typeof(DoubleVariable) }))
            );
            DoubleVariable Ky0_cap = new DoubleVariable("Ky0_cap", "", 0,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this, "Ky0_cap", null, IVariable.CreateVariable(Ky0_cap, "Ky0_cap_default"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable), typeof(DoubleVariable) }))
            );
            // Scale factors for the three counters, with a default of 1, so Ky equals y when no
            // value is set.
            DoubleVariable K_act = new DoubleVariable("K_act", "", 1,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this, "K_act", null, IVariable.CreateVariable(K_act, "K_act_default"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable), typeof(DoubleVariable) }))
            );
            DoubleVariable K_ind = new DoubleVariable("K_ind", "", 1,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this, "K_ind", null, IVariable.CreateVariable(K_ind, "K_ind_default"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable), typeof(DoubleVariable) }))
            );
            DoubleVariable K_cap = new DoubleVariable("K_cap", "", 1,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this, "K_cap", null, IVariable.CreateVariable(K_cap, "K_cap_default"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable), typeof(DoubleVariable) }))
            );
            // Tolerance in seconds, default 30, for how far the gap between two q pulses may
            // differ from 900 s, and how long a pulse may be overdue, before sync_err is raised.
            Int64Variable q_offset = new Int64Variable("q_offset", "s", 30,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this, "q_offset", null, IVariable.CreateVariable(q_offset, "q_offset_default"),
                TerminalStatus.Hidden, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) }))
            );
        }

        /// <summary>
        /// Edge and change memories for the q input, the three reset inputs and the three raw
        /// counters; each Evaluate call stores the new value so that Difference and IsRisingEdge
        /// compare it with the previous cycle.
        /// </summary>
        private Int64VariableMemory m_mem_q = new Int64VariableMemory();
        private BoolVariableMemory m_mem_x_act_rst = new BoolVariableMemory();
        private BoolVariableMemory m_mem_x_ind_rst = new BoolVariableMemory();
        private BoolVariableMemory m_mem_x_cap_rst = new BoolVariableMemory();
        private DoubleVariableMemory m_mem_x_act = new DoubleVariableMemory();
        private DoubleVariableMemory m_mem_x_ind = new DoubleVariableMemory();
        private DoubleVariableMemory m_mem_x_cap = new DoubleVariableMemory();

        /// <summary>
        /// Per-counter sum added to the output after roll-overs, indexed by CounterKind; cleared on
        /// reset.
        /// </summary>
        private double[] m_add = new double[3];
        /// <summary>
        /// Per-counter raw value captured at the last reset, subtracted so that y starts from 0
        /// after a reset.
        /// </summary>
        private double[] m_x0 = new double[3];

        /// <summary>
        /// Stored at the start of each Evaluate call so that UpdateCounter can request saves; it
        /// must be set before the counters are updated.
        /// </summary>
        private Environment m_environment;

        #endregion //  ***************************

        #region ptr_hw

        /// <summary>
        /// Terminals are created here, so the Inputs, Outputs and Parameters properties are usable
        /// as soon as the object exists.
        /// </summary>
        public T42_ElectricityMeterNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// Creates a node with Guid.Empty as its identity.
        /// </summary>
        public T42_ElectricityMeterNode()
            : this(Guid.Empty)
        {}

        /// <summary>
        /// Prepares edge memories and the time correction before evaluation starts, using output
        /// values that are still present from the previous run.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // Seeds the reset-edge memories with the current input levels, so that a reset input
            // already high at start is compared against its own level rather than against an
            // earlier one.
            m_mem_x_act_rst.Initialize(Inputs["bx_act_rst"].Variable.GetBoolValue());
            m_mem_x_ind_rst.Initialize(Inputs["bx_ind_rst"].Variable.GetBoolValue());
            m_mem_x_cap_rst.Initialize(Inputs["bx_cap_rst"].Variable.GetBoolValue());


            // Quarter start written by the previous run, on the corrected clock.
            DateTime lastQStart = (DateTime)Outputs["q_start"].Variable.GetValue();
            m_HW_LastQuarterStamp = DateTime.MinValue;
            m_HW_CurrentQuarterStamp = DateTime.MinValue;

            bool converted;
            DateTime localTime = environment.TimeTransformations.GetLocalTime(
            environment.CurrentUtcTime, out converted);

            // The stored correction is reused only if the last quarter start lies less than 900 s
            // before now and sync_err was clear. A negative gap also passes this test.
            if ((localTime - lastQStart).TotalSeconds < Q_Duration && !Outputs["sync_err"].Variable.GetBoolValue())
            {
                m_HW_Q_TimeDiff = (int)Outputs["time_diff"].Variable.GetInt64Value();
                // Converts the corrected quarter start back to raw clock time. Example: q_start
                // 10:15:00 with time_diff -20 gives 10:15:20, the raw stamp of that pulse.
                m_HW_CurrentQuarterStamp = lastQStart.AddSeconds(-m_HW_Q_TimeDiff);
            }
            else
            {
                //invalid, make a new time matrix and wait for next q
                Outputs["time_diff"].Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
                Outputs["sync_err"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                //at the next q, time diff shift and sync_err updates
                m_HW_Q_TimeDiff = 0;
                //it will then calculate the new HW timestamps
            }

        }

        /// <summary>
        /// The Inputs, Outputs and Parameters properties hand out the collections built in
        /// CreateTerminals.
        /// </summary>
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

        #endregion //  ***************************

        #region ptr_hw_evaluate

        /// <summary>
        /// Counters go first and cos_fi second, because UpdateCosFi reads the Ky outputs that
        /// UpdateCounter has just written. The time correction is then updated from the q input,
        /// and only after that are the time outputs computed.
        /// </summary>
        public override void Evaluate(Environment environment)
        {
            //--- setup env ---

            m_environment = environment;
            // All quarter logic works on local time produced by the environment's time
            // transformation.
            bool converted;
            DateTime currentTime = environment.TimeTransformations.GetLocalTime(
            environment.CurrentUtcTime, out converted
            );
            //--- update counters ---
            UpdateCounter(m_mem_x_act, m_mem_x_act_rst, CounterKind.ACT);
            // Each counter is handled alike, differing only by the CounterKind, which picks the
            // terminal suffix and the array slot.
            UpdateCounter(m_mem_x_ind, m_mem_x_ind_rst, CounterKind.IND);
            UpdateCounter(m_mem_x_cap, m_mem_x_cap_rst, CounterKind.CAP);
            //--- update cos phi ---
            UpdateCosFi();

            //--- update y outputs ---
            //       ##  in UpdateCounter() ##


            //--- update offset and raw q input ---
            long offset = Parameters["q_offset"].Variable.GetInt64Value();
            // Storing the new q value lets Difference give how far the pulse counter moved since
            // the last cycle.
            m_mem_q.Val = Inputs["q"].Variable.GetInt64Value();


            //--- from HW_ : ---
            if (m_mem_q.Difference >= 1)
            {
                //shift the stored time matrix
                m_HW_LastQuarterStamp = m_HW_CurrentQuarterStamp;
                // The raw local time of this pulse becomes the current stamp; the previous one is
                // kept so the gap between pulses can be checked.
                m_HW_CurrentQuarterStamp = currentTime;
                //check if the logic is on sync and if so mark and reset the time difference
                //otherwise keep the flag (sync_err == true)
                int roundTo15Min;
                // Before a second pulse the last stamp is DateTime.MinValue, so the gap is huge
                // and sync_err is set rather than adopting a correction.
                TimeSpan deltaTime = m_HW_CurrentQuarterStamp.Subtract(m_HW_LastQuarterStamp);
                // Accepts the pulse only if the gap is within q_offset of 900 s. Example with
                // offset 30: a gap of 915 s gives |15| < 30 and is accepted, while a gap of 935 s
                // is rejected.
                if (Math.Abs(deltaTime.TotalSeconds - Q_Duration) < offset)
                {
                    TimeSpan time = m_HW_CurrentQuarterStamp.TimeOfDay;
                    // Seconds past the nearest lower quarter boundary. Example: a pulse at
                    // 10:15:20 is 36920 s into the day, 36920 % 900 = 20.
                    roundTo15Min = (int)time.TotalSeconds % Q_Duration;
                    if (roundTo15Min <= (Q_Duration / 2))
                    {
                        // The pulse came late, so the clock is shifted back. With the example
                        // above this gives -20, making 10:15:20 read as 10:15:00.
                        m_HW_Q_TimeDiff = -roundTo15Min;
                    }
                    else
                    {
                        // The pulse came early, so the clock is shifted forward. Example: 10:14:50
                        // gives 36890 % 900 = 890, so the shift is 900 - 890 = +10.
                        m_HW_Q_TimeDiff = Q_Duration - roundTo15Min;
                    }
                    //bounds: -450...449
                    Outputs["sync_err"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                }
                else
                {
                    //too much lost, set the sync flag
                    Outputs["sync_err"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                }

            }
            //if the input stays the same, set the flag when the quarter pulse is overdue
            //or the clock went back
            if (m_mem_q.Difference == 0)
            {
                // Without a new pulse, a negative gap means the clock went back, and a gap beyond
                // 900 + offset s means the pulse is overdue. Either case raises sync_err but
                // leaves the last correction in use.
                TimeSpan sinceLastQ = currentTime - m_HW_CurrentQuarterStamp;
                if (sinceLastQ.TotalSeconds < 0 || (currentTime - m_HW_CurrentQuarterStamp).TotalSeconds > Q_Duration + offset)
                {
                    Outputs["sync_err"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                }
            }

            // The correction, whether newly computed or kept, is applied before any time output is
            // derived.
            currentTime = currentTime.AddSeconds(m_HW_Q_TimeDiff);

            //--- update other outputs based on currentTime ---
            HandleTimeOutputs(currentTime);
            // Must run after HandleTimeOutputs, because it reads the q_start that was just
            // written.
            SignalNewQuarter(currentTime);

        }

        /// <summary>
        /// Computes active / sqrt((inductive - capacitive)^2 + active^2) from the scaled outputs.
        /// Example: Ky_act 4, Ky_ind 5, Ky_cap 2 gives a reactive part of 3, an apparent value of 5
        /// and cos_fi 0.8. A zero apparent value yields 1 instead of a division by zero.
        /// </summary>
        private void UpdateCosFi()
        {
            double activeE = Outputs["Ky_act"].Variable.GetDoubleValue();
            double inductiveE = Outputs["Ky_ind"].Variable.GetDoubleValue();
            double capacitiveE = Outputs["Ky_cap"].Variable.GetDoubleValue();
            double deltaReactive = inductiveE - capacitiveE;
            double apparentE = Math.Sqrt(Math.Pow(deltaReactive, 2) + Math.Pow(activeE, 2));
            double cos_fi = apparentE == 0 ? 1 : (activeE / apparentE);
            //the sign does not tell inductive from capacitive

            Outputs["cos_fi"].Variable.SetDoubleValue(cos_fi, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Updates one counter: builds the terminal names from the kind, reads the raw value and
        /// the reset level, handles the reset edge and roll-over, and writes y and Ky.
        /// </summary>
        private void UpdateCounter(DoubleVariableMemory c_mem, BoolVariableMemory rst_mem, CounterKind type)
        {
            string suffix = "_act"; //default
            if (type == CounterKind.CAP)
            {
                suffix = "_cap";
            }
            if (type == CounterKind.IND)
            {
                suffix = "_ind";
            }

            //get inputs memory
            rst_mem.Val = Inputs["bx" + suffix + "_rst"].Variable.GetBoolValue();
            // Terminal names are built from the suffix, for example "x_ind", "bx_ind_rst",
            // "y_ind", "Ky_ind", "Ky0_ind" and "K_ind".
            c_mem.Val = Inputs["x" + suffix].Variable.GetDoubleValue();

            //check rst and update init value
            if (rst_mem.IsRisingEdge)
            {
                // On a reset edge the roll-over sum is dropped and the current raw value becomes
                // the new zero point, so y is 0 in this cycle.
                m_add[(int)type] = 0;
                m_x0[(int)type] = c_mem.Val;
                // Both a reset and any change of the raw value request a save, so that the
                // persisted x0, add and last values follow the counter.
                m_environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
            }
            //save x0, add and current x
            //!! if the value changes, it will request save its state
            if (c_mem.Difference != 0)
            {
                m_environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
            }

            // A drop in the raw value without a reset is treated as a roll-over. The reset case is
            // excluded so that resetting to a lower reading is not counted as a wrap.
            if (c_mem.Difference < 0 && !rst_mem.IsRisingEdge)
            {
                //roll-over/OF
                m_add[(int)type] += c_mem.LastVal - c_mem.Val + 1;
            }

            //update outputs
            double y = c_mem.Val - m_x0[(int)type] + m_add[(int)type];

            //parameters
            double y0 = Parameters["Ky0" + suffix].Variable.GetInt64Value();
            double K = Parameters["K" + suffix].Variable.GetDoubleValue();
            //outputs
            Outputs["y" + suffix].Variable.SetDoubleValue(y, ValueAttributes.NowAndGood);
            // Scaled output. Example: K 0.5, y 200, Ky0 1000 gives 1100.
            Outputs["Ky" + suffix].Variable.SetDoubleValue(K * y + y0, ValueAttributes.NowAndGood);
        }

        #endregion //  ***************************

        #region ptr_hw_end_evaluate

        /// <summary>
        /// Raw local time of the latest accepted q pulse, or of the one restored in Initialize.
        /// </summary>
        private DateTime m_HW_CurrentQuarterStamp;

        /// <summary>
        /// Raw local time of the pulse before it; used only for the 900 s gap check.
        /// </summary>
        private DateTime m_HW_LastQuarterStamp;
        /// <summary>
        /// The q_start value seen at the last quarter check.
        /// </summary>
        private DateTime m_LastSignaledQ;
        /// <summary>
        /// Correction in seconds added to local time; 0 until a pulse has been accepted or a stored
        /// value restored.
        /// </summary>
        private int m_HW_Q_TimeDiff;

        /// <summary>
        /// Sets all the time related outputs based on the current time.
        /// </summary>
        /// <param name="currentTime"></param>
        private void HandleTimeOutputs(DateTime currentTime)
        {
            //round down to the start of the current quarter
            TimeSpan q_time = TimeSpan.FromSeconds((currentTime.TimeOfDay.TotalSeconds %
                                                Q_Duration));
            // One-based quarter index. Example: 10:07:30 is 36450 s into the day, 36450 / 900 = 40
            // after truncation, so the order is 41, q_time is 450 and q_start is 10:00:00.
            int quarterOrder = (int) (
                (currentTime.TimeOfDay.TotalSeconds) / Q_Duration
                ) + 1;
            // Start of the quarter, rebuilt from the date and the order so that the value is
            // exactly on a 900 s boundary.
            DateTime qStartStamp = currentTime.Date.AddSeconds((quarterOrder - 1) * Q_Duration);


            Outputs["e_time"].Variable.SetValue(currentTime, ValueAttributes.NowAndGood);
            Outputs["time_diff"].Variable.SetInt64Value(m_HW_Q_TimeDiff, ValueAttributes.NowAndGood);
            Outputs["q_start"].Variable.SetValue(qStartStamp, ValueAttributes.NowAndGood);
            Outputs["q_time"].Variable.SetDoubleValue(
                q_time.TotalSeconds
            , ValueAttributes.NowAndGood);

            Outputs["q_order"].Variable.SetInt64Value(quarterOrder, ValueAttributes.NowAndGood);

            //sync_err is written when checking for q
        }

        /// <summary>
        /// Signals a new quarter if there was a new quarter since the last check.
        /// </summary>
        /// <param name="currentTime"></param>
        private void SignalNewQuarter(DateTime currentTime)
        {
            // The q_start read here is the value HandleTimeOutputs wrote in this same cycle.
            bool prevSignal = Outputs["q_signal"].Variable.GetBoolValue();
            DateTime lastSignaledTime = (DateTime)Outputs["q_start"].Variable.GetValue();
            // A rise is considered only when q_start differs from the value seen on the previous
            // call, that is, once per quarter change.
            if (!prevSignal && lastSignaledTime != m_LastSignaledQ)
            {
                //check if someone played with the clock
                TimeSpan timeSinceQ = currentTime - lastSignaledTime;
                // The signal rises only if the corrected time is between 0 and 5 s after the
                // quarter start. If the quarter change is first seen later than that, no signal is
                // given for that quarter.
                if (timeSinceQ.TotalSeconds < 5)
                {
                    TimeSpan timeBeforeQ = currentTime - lastSignaledTime;
                    if (timeBeforeQ.TotalSeconds >= 0)
                    {
                        Outputs["q_signal"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                }
            }
            if (prevSignal)
            {
                TimeSpan timeSinceQ = currentTime - lastSignaledTime;
                // An active signal is cleared once more than 5 s have passed since the quarter
                // start, or if the time is before it.
                if (timeSinceQ.TotalSeconds > 5 || (currentTime - lastSignaledTime).TotalSeconds < 0)
                {
                    Outputs["q_signal"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                }
            }
            // Remembered so that the same quarter start does not trigger the signal again.
            m_LastSignaledQ = lastSignaledTime;
        }

        /// <summary>
        /// Only terminals are copied by this method; the counter and quarter fields of the clone
        /// keep the values its constructor sets.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            T42_ElectricityMeterNode clone = new T42_ElectricityMeterNode(guid);
            base.CopyTerminals(clone);
            return clone;
        }

        /// <summary>
        /// Adds nothing to the state properties provided by the base class.
        /// </summary>
        public override IDictionary GetNodeStateProperties()
        {
            return base.GetNodeStateProperties();
        }

        /// <summary>
        /// Writes the last raw values, roll-over sums and reset points with XmlConvert, so the
        /// numbers use a culture-independent format; element names must match those checked in
        /// LoadFromXML.
        /// </summary>
        public override void SaveToXML(XmlWriter writer)
        {
            writer.WriteElementString("LastStateValue", XmlConvert.ToString(m_mem_x_act.Val));
            writer.WriteElementString("LastStateValueInd", XmlConvert.ToString(m_mem_x_ind.Val));
            writer.WriteElementString("LastStateValueCap", XmlConvert.ToString(m_mem_x_cap.Val));
            writer.WriteElementString("LastQValue", XmlConvert.ToString(m_mem_q.Val));
            writer.WriteElementString("OverflowAddInductivePower", XmlConvert.ToString(m_add[(int)CounterKind.IND]));
            writer.WriteElementString("OverflowAddActivePower", XmlConvert.ToString(m_add[(int)CounterKind.ACT]));
            writer.WriteElementString("OverflowAddCapacitivePower", XmlConvert.ToString(m_add[(int)CounterKind.CAP]));
            writer.WriteElementString("X0InductivePower", XmlConvert.ToString(m_x0[(int)CounterKind.IND]));
            writer.WriteElementString("X0ActivePower", XmlConvert.ToString(m_x0[(int)CounterKind.ACT]));
            writer.WriteElementString("X0CapacitivePower", XmlConvert.ToString(m_x0[(int)CounterKind.CAP]));
        }

        /// <summary>
        /// Restores the counter state written by SaveToXML. Quarter stamps and the time correction
        /// are not read here; Initialize rebuilds them from the outputs.
        /// </summary>
        public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
        {
            //calculate memory value independently of previous or de-sync.
            m_mem_x_act.Initialize(0);
            // Everything is zeroed first, so any element missing from the XML leaves that value at
            // 0.
            m_mem_x_ind.Initialize(0);
            m_mem_x_cap.Initialize(0);
            m_mem_q.Initialize(0);

            Array.Clear(m_add, 0, m_add.Length);
            Array.Clear(m_x0, 0, m_x0.Length);

            try
            {
                // Reads element by element until the terminating tag of the properties block;
                // element order does not matter because each name is checked on its own.
                while (Auxiliary.ReadAndMoveToContent(node_reader))
                {
                    if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement)
                    {
                        if (node_reader.LocalName == "LastStateValue")
                        {
                            // Seeding the memory with the saved raw value means the first Evaluate
                            // compares the new reading against it, so a drop during downtime is
                            // treated as a roll-over.
                            m_mem_x_act.Initialize(XmlConvert.ToDouble(node_reader.ReadString()));
                        }

                        if (node_reader.LocalName == "LastStateValueInd")
                        {
                            m_mem_x_ind.Initialize(XmlConvert.ToDouble(node_reader.ReadString()));
                        }

                        if (node_reader.LocalName == "LastStateValueCap")
                        {
                            m_mem_x_cap.Initialize(XmlConvert.ToDouble(node_reader.ReadString()));
                        }

                        if (node_reader.LocalName == "LastQValue")
                        {
                            m_mem_q.Initialize(XmlConvert.ToInt64(node_reader.ReadString()));
                        }

                        if (node_reader.LocalName == "OverflowAddActivePower")
                        {
                            m_add[(int)CounterKind.ACT] = XmlConvert.ToDouble(node_reader.ReadString());
                        }

                        if (node_reader.LocalName == "OverflowAddCapacitivePower")
                        {
                            m_add[(int)CounterKind.CAP] = XmlConvert.ToDouble(node_reader.ReadString());
                        }

                        if (node_reader.LocalName == "OverflowAddInductivePower")
                        {
                            m_add[(int)CounterKind.IND] = XmlConvert.ToDouble(node_reader.ReadString());
                        }

                        if (node_reader.LocalName == "X0ActivePower")
                        {
                            m_x0[(int)CounterKind.ACT] = XmlConvert.ToDouble(node_reader.ReadString());
                        }

                        if (node_reader.LocalName == "X0CapacitivePower")
                        {
                            m_x0[(int)CounterKind.CAP] = XmlConvert.ToDouble(node_reader.ReadString());
                        }

                        if (node_reader.LocalName == "X0InductivePower")
                        {
                            m_x0[(int)CounterKind.IND] = XmlConvert.ToDouble(node_reader.ReadString());
                        }
                    }

                    // Stops at the end of this node's properties so the reader is not moved into
                    // the following content.
                    if (IsTerminatingTagOfProperties(node_reader))
                    {
                        break;
                    }
                }
            }
            catch
            { }
        }
        #endregion  ***************************
    }
}
