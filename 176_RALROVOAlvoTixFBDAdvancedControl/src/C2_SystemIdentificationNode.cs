/*
 * Runs a step-response test on a plant and fits a first-order model with dead time to the result,
 * publishing the gain K, time constant T and dead time tau. A rising edge on bstart arms the test.
 * After Tstart seconds the node steps ys from min to max and watches xs until it leaves its
 * baseline by tol. It then records one sample per evaluation until the newest Ttol/0.2 samples
 * stay within tol. A least-squares line through ln(1 - (y - y0)/(y∞ - y0)) against time then gives
 * T and tau. All state lives in fields across Evaluate calls, and bwork reports whether a test is
 * under way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public class C2_SystemIdentificationNode : FunctionNode
    {
        /// <summary>
        /// Divisor that turns Ttol into a count of list entries, for example Ttol 15 gives ceil(15
        /// / 0.2) = 75. Because one entry is added per evaluation, the span this window covers in
        /// seconds depends on how often Evaluate runs.
        /// </summary>
        private const double minimal_dt = 0.2;

        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Holds bstart between evaluations so that Evaluate can test IsRisingEdge and
        /// IsFallingEdge on it.
        /// </summary>
        private BoolVariableMemory bstart_mem = new BoolVariableMemory();

        /// <summary>
        /// Doubles as the armed flag: only a positive value means a test is scheduled or running,
        /// and ClearAll and the end of a fit set it to -1. Recorded sample times are measured from
        /// this instant.
        /// </summary>
        private double m_start_time = 0;
        /// <summary>
        /// K, T and t0 hold the last fitted result, which SetOutput publishes on every call through
        /// the K, T and tau outputs.
        /// </summary>
        private double K;
        private double T;
        private double t0;

        /// <summary>
        /// Length of the settling window in list entries, recomputed from Ttol on each Evaluate.
        /// </summary>
        private int n_of_testing_intervals;

        /// <summary>
        /// y_0_mean is the baseline output before the step, and y_infty is the estimated final
        /// value used to normalise the fit.
        /// </summary>
        private double y_0_mean;
        private double y_infty;

        private C2_Buffer m_buffer = new C2_Buffer();
        private IdentificationStatus m_identification_status;
        /// <summary>
        /// Pairs of (seconds since m_start_time, xs) recorded from the moment the response first
        /// leaves the baseline.
        /// </summary>
        private List<TimeVal> m_input_list = new List<TimeVal>(1000);

        /// <summary>
        /// Builds the two inputs, the five outputs and the five hidden parameters. Defaults are min
        /// 0, max 10, tol 0.1, Tstart 10 s and Ttol 15 s.
        /// </summary>
        private void CreateTerminals()
        {
            // inputs
            m_inputs = new TerminalCollection();
            // xs terminal
            DoubleVariable xs_default_var = new DoubleVariable("xs", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "xs", null, IVariable.CreateVariable(xs_default_var, "xs_default"),
                TerminalStatus.Visible, TerminalPresence.Mandatory, new System.Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            // bstart terminal
            BoolVariable bstart_default_var = new BoolVariable("bstart", "", false, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bstart", null, IVariable.CreateVariable(bstart_default_var, "bstart_default"),
                TerminalStatus.Visible, TerminalPresence.Mandatory, new System.Type[] { typeof(BoolVariable) })));

            // outputs
            m_outputs = new TerminalCollection();
            // ys terminal
            DoubleVariable ys_default_var = new DoubleVariable("ys", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "ys", ys_default_var, IVariable.CreateVariable(ys_default_var, "ys_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable) })));

            // K terminal
            DoubleVariable K_default_var = new DoubleVariable("K", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "K", K_default_var, IVariable.CreateVariable(K_default_var, "K_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable) })));

            // tau terminal
            DoubleVariable tau_default_var = new DoubleVariable("tau", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tau", tau_default_var, IVariable.CreateVariable(tau_default_var, "tau_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable) })));


            // T terminal
            DoubleVariable T_default_var = new DoubleVariable("T", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "T", T_default_var, IVariable.CreateVariable(T_default_var, "T_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable) })));

            //        bwork terminal
            BoolVariable bwork_default_var = new BoolVariable("bwork", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bwork", bwork_default_var, IVariable.CreateVariable(bwork_default_var, "bwork_man_val"),
                TerminalStatus.Visible, TerminalPresence.Optional, new System.Type[] { typeof(BoolVariable) })));

            //  parameters
            m_parameters = new TerminalCollection();

            // min terminal
            DoubleVariable min_default_var = new DoubleVariable("min", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "min", min_default_var, IVariable.CreateVariable(min_default_var, "min_default"),
                TerminalStatus.HiddenForever, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            // max terminal
            DoubleVariable max_default_var = new DoubleVariable("max", "", 10, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "max", max_default_var, IVariable.CreateVariable(max_default_var, "max_default"),
                TerminalStatus.HiddenForever, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            // tol terminal
            DoubleVariable tol_default_var = new DoubleVariable("tol", "", 0.1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tol", tol_default_var, IVariable.CreateVariable(tol_default_var, "tol_default"),
                TerminalStatus.HiddenForever, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            // Tstart
            DoubleVariable Tstart_default_var = new DoubleVariable("Tstart", "s", 10, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tstart", Tstart_default_var, IVariable.CreateVariable(Tstart_default_var, "Tstart_default"),
                TerminalStatus.HiddenForever, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            // Ttol
            DoubleVariable Ttol_default_var = new DoubleVariable("Ttol", "s", 15, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Ttol", Ttol_default_var, IVariable.CreateVariable(Ttol_default_var, "Ttol_default"),
                TerminalStatus.HiddenForever, TerminalPresence.Optional, new System.Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
        }

        /// <summary>
        /// The terminals are created per instance, so every node and every clone owns its own
        /// collections.
        /// </summary>
        public C2_SystemIdentificationNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }
        public C2_SystemIdentificationNode()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Puts the node into the idle preparation state with empty buffers and ys at min.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            m_identification_status = IdentificationStatus.preparation;
            y_0_mean = y_infty = 0;
            ClearAll();
            SetOutput(false, Parameters["min"].Variable.GetDoubleValue());
            // Seeds the edge memory with the current bstart, so a bstart that is already true
            // produces no rising edge later. For that reason the start time is scheduled here
            // directly.
            bstart_mem.Initialize(Inputs["bstart"].Variable.GetBoolValue());
            if (bstart_mem.Val)
            {
                m_start_time = environment.CurrentSimulationTime + Parameters["Tstart"].Variable.GetDoubleValue();
            }
            T = t0 = K = 0;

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

        /// <summary>
        /// States of one test: waiting or armed, stepped but still inside the dead time, and
        /// recording the response after the dead time.
        /// </summary>
        enum IdentificationStatus
        {
            preparation,
            before_transportation_lag,
            after_transportation_lag,
        }

        /// <summary>
        /// Runs one step of the state machine. Because the state checks are separate ifs and not
        /// else-ifs, a transition out of preparation is followed by the step-output logic in the
        /// same call.
        /// </summary>
        public override void Evaluate(Environment environment)
        {
            double min_val = Parameters["min"].Variable.GetDoubleValue();
            double max_val = Parameters["max"].Variable.GetDoubleValue();
            double tol = Parameters["tol"].Variable.GetDoubleValue();
            double xs = Inputs["xs"].Variable.GetDoubleValue();
            // A range with no span makes a step impossible, so the node stays idle at min. This
            // guard also keeps max - min, the divisor of K, above 1e-8.
            if (max_val <= (min_val + 0.00000001))
            {
                Outputs["ys"].Variable.SetDoubleValue(min_val, ValueAttributes.NowAndGood);
                SetOutput(false, min_val);
                return;
            }
            n_of_testing_intervals = (int)System.Math.Ceiling(Parameters["Ttol"].Variable.GetDoubleValue() / minimal_dt);

            // spouští se hodnotou 1
            bstart_mem.Val = Inputs["bstart"].Variable.GetBoolValue();
            // Dropping bstart discards any partial test and disarms the node through ClearAll.
            if (bstart_mem.IsFallingEdge)
            {
                ClearAll();
            }
            //identifikace vypnuta
            if (bstart_mem.Val == false)
            {

                m_identification_status = IdentificationStatus.preparation;
                SetOutput(false, min_val);
            }

            if (m_identification_status == IdentificationStatus.preparation)
            {
                if (bstart_mem.IsRisingEdge)
                {
                    m_start_time = environment.CurrentSimulationTime + Parameters["Tstart"].Variable.GetDoubleValue();

                }
                // Only an armed node reports bwork true while it waits out Tstart.
                if (m_start_time > 0)
                {
                    SetOutput(true, min_val);
                }
                else
                {
                    SetOutput(false, min_val);
                }
                // Once the delay has passed, the current xs becomes a first guess of the baseline.
                // That guess is refined later from the buffered average.
                if (environment.CurrentSimulationTime > m_start_time && m_start_time > 0)
                {
                    m_identification_status = IdentificationStatus.before_transportation_lag;
                    y_0_mean = xs;
                }
            }

            if (m_identification_status == IdentificationStatus.before_transportation_lag)
            {
                // Applying max here is the step input. It is repeated every call until the
                // response is detected.
                SetOutput(true, max_val);
                // pøídej výstup do bufferu
                m_buffer.Add(0, xs);
                // pokud je pøekroèena deadzone
                if (System.Math.Abs(xs - y_0_mean) >= tol)
                {
                    // aktualizuj pøedpoklad 
                    y_0_mean = m_buffer.AverageValue;
                    // vymaž buffer
                    m_buffer.Clear();
                    // uchovávej dvojici hodnot èas - výstup systému
                    m_input_list.Clear();
                    // The first recorded point is the sample that crossed the tol band, timed
                    // relative to m_start_time.
                    m_input_list.Add(new TimeVal(environment.CurrentSimulationTime - m_start_time, xs));
                    // pøejdi k dalšímu stavu
                    m_identification_status = IdentificationStatus.after_transportation_lag;
                }
                // Returning here means recording starts on the next evaluation.
                return;
            }

            if (m_identification_status == IdentificationStatus.after_transportation_lag)
            {
                // The buffer was cleared before this call, so it holds only this one sample when
                // AverageTimeVal is read. The result is one list entry per evaluation.
                m_buffer.Add(environment.CurrentSimulationTime - m_start_time, xs);

                m_input_list.Add(m_buffer.AverageTimeVal);
                m_buffer.Clear();
                // je naplnìn èasový interval?
                if (m_input_list.Count >= n_of_testing_intervals)
                {
                    // Entry Count - n_of_testing_intervals is the oldest of the newest n entries.
                    // With 75 entries and n = 75 this is index 0.
                    double first_value = ((TimeVal)m_input_list[m_input_list.Count - 1 - (n_of_testing_intervals - 1)]).Val;
                    double last_value = ((TimeVal)m_input_list[m_input_list.Count - 1]).Val;

                    // je výstup ustálen, výstup je odlišný od yo?
                    double abs_diff = System.Math.Abs(last_value - first_value);

                    // vyhledej maximum
                    double max = GetMaximum();
                    // The response counts as settled when the window's ends differ by at most tol
                    // and its peak lies at least 3·tol from the baseline. For example, with tol
                    // 0.1 it must have moved at least 0.3.
                    if (abs_diff <= tol && System.Math.Abs(max - y_0_mean) >= 3 * tol)
                    {
                        // With max 5 and tol 0.1 this gives y_infty = 5.001, just beyond the peak,
                        // so no sample gives a log argument of exactly zero.
                        y_infty = max + 0.01 * tol;
                    }
                    else
                    {
                        // systém není ustálen - pokraèuj v dalším sbìru dat
                        SetOutput(true, max_val);
                        return;
                    }
                }
                else
                {
                    // systém není ustálen - pokraèuj v dalším sbìru dat
                    SetOutput(true, max_val);
                    return;
                }

                // zahájeno finální zjištìní parametrù systému se známým zpoždìním
                ArrayList linearized_input_list = new ArrayList(m_input_list.Count);
                double val = 0;
                for (int i = 0; i <= m_input_list.Count - 1; i++)
                {
                    val = ((TimeVal)m_input_list[i]).Val;
                    // Samples within tol of y_infty, or beyond it (overshoot), are dropped because
                    // the log argument there is near zero or negative. Only the rising part of the
                    // response enters the fit.
                    if ((y_infty - val) * System.Math.Sign(y_infty - y_0_mean) >= tol)
                    {
                        linearized_input_list.Add(m_input_list[i] as TimeVal);
                    }
                }

                double suma_a_1 = 0;
                double suma_y = 0;
                double suma_xy = 0;
                double suma_x = 0;
                double suma_x2 = 0;

                for (int i = 0; i <= linearized_input_list.Count - 1; i++)
                {
                    double x_val = ((TimeVal)linearized_input_list[i]).Time;
                    double a1_val = 1;
                    // For a first-order lag, y = y0 + (y∞ - y0)(1 - e^(-(t - t0)/T)), so s = ln(1
                    // - (y - y0)/(y∞ - y0)) = -t/T + t0/T, which is linear in t. The weight a1_val
                    // is 1 for every sample, so suma_a_1 ends up as the sample count.
                    double s = a1_val * System.Math.Log(1 - (((TimeVal)linearized_input_list[i]).Val - y_0_mean) / (y_infty - y_0_mean));

                    suma_a_1 += a1_val;
                    suma_x += x_val;
                    suma_x2 += x_val * x_val;
                    suma_y += s;
                    suma_xy += x_val * s;
                }

                // These are the normal equations of an ordinary least-squares line s = alpha0 +
                // alpha1·t. Their determinant is nonzero only when at least two kept samples have
                // different times.
                double alpha1 = (suma_a_1 * suma_xy - suma_y * suma_x) / (suma_a_1 * suma_x2 - suma_x * suma_x);
                double alpha0 = (suma_y * suma_x2 - suma_x * suma_xy) / (suma_a_1 * suma_x2 - suma_x * suma_x);


                // Slope -1/T and intercept t0/T invert to T and t0. For example, points (1, 0) and
                // (3, -1) give alpha1 = -0.5 and alpha0 = 0.5, hence T = 2 and t0 = 1.
                T = -1 / alpha1;
                t0 = T * alpha0;
                // Gain is output change per unit of step size. For example, y∞ - y0 = 3.001 with
                // max - min = 10 gives K = 0.3001.
                K = (y_infty - y_0_mean) / (max_val - min_val);
                // SetOutput reads the fields just computed, so this call publishes the new K, T
                // and tau and returns ys to min.
                SetOutput(false, min_val);
                // ukonèeno finální zjištìní parametrù systému se známým zpoždìním

                // udìlej reset parametrù
                m_start_time = -1;
                this.m_identification_status = IdentificationStatus.preparation;
            }
        }

        /// <summary>
        /// Empties both sample stores and disarms the node. The fitted K, T and t0 are left
        /// untouched.
        /// </summary>
        private void ClearAll()
        {
            m_buffer.Clear();
            m_input_list.Clear();
            m_start_time = -1;
        }
        /// <summary>
        /// Writes every output at once. K, tau and T always carry the last completed fit, so they
        /// stay unchanged during a test.
        /// </summary>
        private void SetOutput(bool bwork, double ys)
        {
            Outputs["bwork"].Variable.SetBoolValue(bwork, ValueAttributes.NowAndGood);
            Outputs["ys"].Variable.SetDoubleValue(ys, ValueAttributes.NowAndGood);
            Outputs["tau"].Variable.SetDoubleValue(t0, ValueAttributes.NowAndGood);
            Outputs["K"].Variable.SetDoubleValue(K, ValueAttributes.NowAndGood);
            Outputs["T"].Variable.SetDoubleValue(T, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Returns the largest value among the newest n_of_testing_intervals entries. It needs at
        /// least that many entries, which the caller checks first.
        /// </summary>
        private double GetMaximum()
        {
            double max_val = (((TimeVal)m_input_list[m_input_list.Count - 1]).Val);
            for (int i = 1; i <= n_of_testing_intervals - 1; i++)
            {
                double next_val = (((TimeVal)m_input_list[m_input_list.Count - 1 - i]).Val);
                max_val = System.Math.Max(max_val, next_val);
            }
            return max_val;
        }

        /// <summary>
        /// The clone gets its own fresh terminals and runtime state, and CopyTerminals carries over
        /// this node's terminal setup.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            C2_SystemIdentificationNode clone = new C2_SystemIdentificationNode(guid);
            this.CopyTerminals(clone);
            return clone;
        }
    }
}
