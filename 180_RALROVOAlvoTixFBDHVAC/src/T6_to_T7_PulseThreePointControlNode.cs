/*
 * Turns a 0–100 position demand x into three-point pulse commands for an actuator: open, close and
 * stop, each with an inverted companion output. Each evaluation clamps x, copies it to y and gives
 * the bcrash and br override inputs first say, with bsp choosing the direction. Otherwise, at each
 * period boundary (period = T0 + Timp), it compares x with the last position acted on and chooses
 * open, close or stop. Set then drives the outputs only during the first Timp seconds of each
 * period. Terminals live in a normal set and a synchronized set that share most terminal objects,
 * and Mode picks which set the node exposes; Mode is also saved, cloned and switched through
 * ActivateSubfunction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    public class T6_to_T7_PulseThreePointControlNode : FunctionNode
    {
        #region Fields
        /// <summary>
        /// Most terminals are created once and added to both the normal and the synchronized
        /// collection, so both modes read and write the same variables.
        /// </summary>
        private TerminalCollection m_inputs_normal;
        private TerminalCollection m_inputs_synchronized;
        private TerminalCollection m_outputs_normal;
        private TerminalCollection m_outputs_synchronized;
        private TerminalCollection m_parameters_normal;
        private TerminalCollection m_parameters_synchronized;
        /// <summary>
        /// Pulse length in seconds, re-read from the Timp parameter on every Initialize and
        /// Evaluate.
        /// </summary>
        private double Timp;
        /// <summary>
        /// Full cycle length, T0 + Timp; with the defaults 4 + 1.5 this is 5.5 s.
        /// </summary>
        private double m_time_period;
        /// <summary>
        /// Period seen on the previous evaluation, kept to detect when T0 or Timp has changed.
        /// </summary>
        private double m_time_period_prev;
        /// <summary>
        /// Simulation time from which periods are counted; after a period change it lies in the
        /// future for a short while.
        /// </summary>
        private double m_time_start;
        /// <summary>
        /// Current demand x clamped to the range 0–100.
        /// </summary>
        private double mx;
        /// <summary>
        /// Position last acted on; step decisions compare against this rather than the previous
        /// sample, so small drifts add up until they reach tol.
        /// </summary>
        private double mx_prev;
        /// <summary>
        /// Direction chosen at the last period boundary or override; Set applies it only inside the
        /// pulse window.
        /// </summary>
        private StatusType m_status;
        private ModeType m_mode;
        public enum ModeType
        {
            normal,
            synchronized
        }
        #endregion Fields

        #region Properties
        public ModeType Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }
        #endregion Properties

        #region Methods

        #region Constructors
        private void CreateTerminals()
        {
            m_inputs_normal = new TerminalCollection();
            m_inputs_synchronized = new TerminalCollection();
			Terminal t;
            IVariable v;
            // The enable input exists only in the synchronized set.
            m_inputs_synchronized.AddTerminal(t = new InputTerminal(TerminalParameters.CreateParameters(this, "enable", null,
                IVariable.CreateVariable(new BoolVariable("enable", "", false, this), "enable_default"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            // From here on, each terminal is added to the normal set first and then the same
            // instance to the synchronized set.
            m_inputs_normal.AddTerminal(t = new InputTerminal(TerminalParameters.CreateParameters(this, "bcrash", null,
                IVariable.CreateVariable(new BoolVariable("bcrash", "", false, this), "bcrash_default"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            m_inputs_synchronized.AddTerminal(t);
            m_inputs_normal.AddTerminal(t = new InputTerminal(TerminalParameters.CreateParameters(this, "br", null,
                IVariable.CreateVariable(new BoolVariable("br", "", false, this), "br_default"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            m_inputs_synchronized.AddTerminal(t);
            // x is the only essential input and accepts either a double or an Int64 variable.
            m_inputs_normal.AddTerminal(t = new InputTerminal(TerminalParameters.CreateParameters(this, "x", null,
                IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"),
                TerminalStatus.Expected, TerminalPresence.Essential, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            m_inputs_synchronized.AddTerminal(t);
            
            m_outputs_normal = new TerminalCollection();
            m_outputs_synchronized = new TerminalCollection();
            v = new BoolVariable("close", "", false, this);
			m_outputs_normal.AddTerminal(t = new OutputTerminal(TerminalParameters.CreateParameters( this, "close",
				v,
				IVariable.CreateVariable(v, "close_man_val"),
				TerminalStatus.Expected, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            m_outputs_synchronized.AddTerminal(t);
            v = new BoolVariable("open", "", false, this);
            m_outputs_normal.AddTerminal(t = new OutputTerminal(TerminalParameters.CreateParameters(this, "open",
                v,
                IVariable.CreateVariable(v, "open_man_val"),
                TerminalStatus.Expected, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            m_outputs_synchronized.AddTerminal(t);
            // The n-outputs are inverted copies of close and open, so they start at true while the
            // actuator is idle.
            v = new BoolVariable("nclose", "", true, this);
            m_outputs_normal.AddTerminal(t = new OutputTerminal(TerminalParameters.CreateParameters(this, "nclose",
                v,
                IVariable.CreateVariable(v, "nclose_man_val"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            m_outputs_synchronized.AddTerminal(t);
            v = new BoolVariable("nopen", "", true, this);
            m_outputs_normal.AddTerminal(t = new OutputTerminal(TerminalParameters.CreateParameters(this, "nopen",
                v,
                IVariable.CreateVariable(v, "nopen_man_val"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(BoolVariable) })));
            m_outputs_synchronized.AddTerminal(t);
            v = new DoubleVariable("y", "", 0, this);
            m_outputs_normal.AddTerminal(t = new OutputTerminal(TerminalParameters.CreateParameters(this, "y",
                v,
                IVariable.CreateVariable(v, "y_man_val"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable) })));
            m_outputs_synchronized.AddTerminal(t);
            
            m_parameters_normal = new TerminalCollection();
            m_parameters_synchronized = new TerminalCollection();
            v = new BoolVariable("bsp", "", false, this);
            m_parameters_normal.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this, "bsp", v,
                IVariable.CreateVariable(v, "bsp_default"),
                TerminalStatus.Unknown, TerminalPresence.Essential, new Type[] { typeof(BoolVariable) })));
            m_parameters_synchronized.AddTerminal(t);
            v = new DoubleVariable("tol", "", 1, this);
            m_parameters_normal.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this, "tol", v,
                IVariable.CreateVariable(v, "tol_default"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            m_parameters_synchronized.AddTerminal(t);
            v = new DoubleVariable("Trun", "s", 65, this);
            m_parameters_normal.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this, "Trun", v,
                IVariable.CreateVariable(v, "Trun_default"),
                TerminalStatus.Unknown, TerminalPresence.Essential, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            m_parameters_synchronized.AddTerminal(t);
            v = new DoubleVariable("T0", "s", 4, this);
            m_parameters_normal.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this, "T0", v,
                IVariable.CreateVariable(v, "T0_default"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            m_parameters_synchronized.AddTerminal(t);
            v = new DoubleVariable("Timp", "s", 1.5, this);
            m_parameters_normal.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this, "Timp", v,
                IVariable.CreateVariable(v, "Timp_default"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
            m_parameters_synchronized.AddTerminal(t);
            // T is added only to the synchronized parameter set, with a default of 70000 s.
            v = new DoubleVariable("T", "s", 70000, this);
            m_parameters_synchronized.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this, "T", v,
                IVariable.CreateVariable(v, "T_default"),
                TerminalStatus.Unknown, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

            // Everything starts in normal mode with zeroed timing and stop status, so no pulse
            // comes out until a direction is chosen.
            m_mode = ModeType.normal;
            Timp = m_time_period_prev = m_time_period = m_time_start = mx_prev = mx = 0.0;
            m_status = StatusType.stop;
            (m_outputs_normal["y"] as OutputTerminal).Essential = true;
            (m_outputs_normal["open"] as OutputTerminal).Essential = true;
            (m_outputs_normal["close"] as OutputTerminal).Essential = true;
            (m_outputs_synchronized["y"] as OutputTerminal).Essential = true;
            (m_outputs_synchronized["open"] as OutputTerminal).Essential = true;
            (m_outputs_synchronized["close"] as OutputTerminal).Essential = true;
        }
        public T6_to_T7_PulseThreePointControlNode(Guid guid) : base(guid)
        {
            CreateTerminals();
        }
        public T6_to_T7_PulseThreePointControlNode()
            : this(Guid.Empty)
        { }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Resets status to stop and fixes the period, period start and baseline position that
        /// Evaluate later compares against.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            m_status = StatusType.stop;
            Timp = Parameters["Timp"].Variable.GetDoubleValue();
            double T0 = Parameters["T0"].Variable.GetDoubleValue();
            // A negative Timp or T0 drives all outputs to stop and returns early, leaving the
            // period, start time and baseline as they were.
            if (Timp < 0.0 || T0 < 0.0)
            {
                Stop();
                return;
            }
            m_time_period_prev = m_time_period = T0 + Timp;
            m_time_start = environment.CurrentSimulationTime;
            // The baseline mx_prev equals the current demand, so the first boundary after
            // initialization produces no step unless x has moved.
            mx_prev = mx = Math.Max(0.0, Math.Min(100.0, Inputs["x"].Variable.GetDoubleValue()));
        }
        #endregion Methods

        #region Properties

        /// <summary>
        /// Each of the three collection properties returns the set for the current mode, so
        /// changing Mode switches every terminal lookup at once.
        /// </summary>
        public override TerminalCollection Inputs
        {
            get
            {
                if (m_mode == ModeType.normal)
                    return m_inputs_normal;
                else if (m_mode == ModeType.synchronized)
                    return m_inputs_synchronized;
                else
                    throw new Exception("T6_to_T7_PulseThreePointControlNode.Inputs: This point in the source code should never be reached!");
            }
        }
        public override TerminalCollection Outputs
        {
            get
            {
                if (m_mode == ModeType.normal)
                    return m_outputs_normal;
                else if (m_mode == ModeType.synchronized)
                    return m_outputs_synchronized;
                else
                    throw new Exception("T6_to_T7_PulseThreePointControlNode.Outputs: This point in the source code should never be reached!");
            }
        }
        public override TerminalCollection Parameters
        {
            get
            {
                if (m_mode == ModeType.normal)
                    return m_parameters_normal;
                else if (m_mode == ModeType.synchronized)
                    return m_parameters_synchronized;
                else
                    throw new Exception("T6_to_T7_PulseThreePointControlNode.Parameters: This point in the source code should never be reached!");
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Runs once per simulation step: overrides first, then the end-position cases, then the
        /// periodic step decision, and finally Set.
        /// </summary>
        public override void Evaluate(Environment environment)
        {

            // y is written before any early return, so it always reflects the clamped demand.
            mx = Math.Max(0.0, Math.Min(100.0, Inputs["x"].Variable.GetDoubleValue()));
            Outputs["y"].Variable.SetDoubleValue(mx, ValueAttributes.NowAndGood);

            bool br = false;
            // br and bcrash are read only when their terminal status is Expected; otherwise they
            // count as false and cannot override.
            if (Inputs["br"].Status == TerminalStatus.Expected)
                br = Inputs["br"].Variable.GetBoolValue();
            else
                br = false;
				
            bool bcrash = false;
            if (Inputs["bcrash"].Status == TerminalStatus.Expected)
                bcrash = Inputs["bcrash"].Variable.GetBoolValue();
            else
                bcrash = false;

            bool bsp = Parameters["bsp"].Variable.GetBoolValue();
            // A negative tolerance is raised to 0.
            double tol = Math.Max(0.0, Parameters["tol"].Variable.GetDoubleValue());
            Timp = Parameters["Timp"].Variable.GetDoubleValue();
            double T0 = Parameters["T0"].Variable.GetDoubleValue();
            if (Timp < 0.0 || T0 < 0.0)
            {
                Stop();
                return;
            }
            // T0 and Timp are re-read on each step, so the period can change at run time.
            m_time_period = T0 + Timp;
            if (m_time_period_prev != m_time_period)
            {
                m_time_period_prev = m_time_period;
                // On a period change the cycle restarts after a delay of max(0.999·Timp, 12·dt);
                // for example, Timp 1.5 and dt 0.1 give max(1.4985, 1.2) = 1.4985 s, during which
                // Set holds stop.
                m_time_start = environment.CurrentSimulationTime + Math.Max(0.999 * Timp, 12 * environment.SimulationDeltaT);
                m_status = StatusType.stop;
            }
            // bcrash wins over everything else and drives the outputs directly, with no pulsing:
            // open when bsp is true, close when it is false.
            if (bcrash == true)
            {
                if (bsp == true)
                {
                    Open();
                    return;
                }
            }
            if (bcrash == true && bsp == false)
            {
                Close();
                return;
            }
            // br also forces a direction by bsp, but through Set, so it pulses only within the
            // pulse window of each period.
            if (br == true && bsp == false)
            {
                m_status = StatusType.close;
                // Updating mx_prev during the override means that, once br is released, the next
                // step is measured from the demand at release time.
                mx_prev = mx;
                Set(environment);
                return;
            }
            if (br == true)
            {
                if (bsp == true)
                {
                    m_status = StatusType.open;
                    Set(environment);
                    mx_prev = mx;
                    return;
                }
            }
            // Near the end stops (below 0.1 or above 99.9) the node keeps pulsing in that
            // direction every period instead of waiting for a change of at least tol.
            if (mx < 0.1)
            {
                m_status = StatusType.close;
                mx_prev = mx;
                Set(environment);
                return;
            }
            if (mx > 99.9)
            {
                m_status = StatusType.open;
                Set(environment);
                mx_prev = mx;
                return;
            }
            long Nt_0, Nt_1;
            // Nt_0 and Nt_1 count whole periods elapsed at the previous step and at this one; they
            // differ only on the step that crosses a boundary. For example, with start 0, period
            // 5.5 and dt 0.1, at time 5.5 this gives floor(5.4/5.5)=0 and floor(5.5/5.5)=1.
            Nt_0 = (long)Math.Floor((environment.CurrentSimulationTime - environment.SimulationDeltaT - m_time_start) / m_time_period);
            Nt_1 = (long)Math.Floor((environment.CurrentSimulationTime - m_time_start) / m_time_period);
            if (Nt_0 != Nt_1)
            {
                // A step is taken only when the demand has moved by at least tol since the last
                // acted position. For example, with tol 1, a move from 40 to 41.2 opens and sets
                // mx_prev to 41.2, while a move to 40.5 gives stop and keeps mx_prev at 40.
                if (Math.Abs(mx - mx_prev) >= tol && mx != mx_prev)
                {
                    if (mx > mx_prev)
                        m_status = StatusType.open;
                    else
                        m_status = StatusType.close;
                    mx_prev = mx;
                }
                else
                {
                    // Between boundaries the status is left alone, so a direction chosen at a
                    // boundary lasts for that whole period.
                    m_status = StatusType.stop;
                }
            }
            Set(environment);
        }
        #endregion Methods

        #region SOE Properties
        /// <summary>
        /// Returns state properties containing ModeType ("normal", "synchronized").
        /// </summary>
        public override IDictionary GetNodeStateProperties()
        {
            // The state holds a single entry, ModeType, stored as the enum name.
            IDictionary properties = new Hashtable();
            properties.Add("ModeType", m_mode.ToString());
            return properties;
        }
        #endregion SOE Properties

        #endregion Methods

        #region Serialization
        public override void SaveToXML(XmlWriter writer)
        {
            // The mode is the only value written here.
            writer.WriteElementString("ModeType", m_mode.ToString());
        }

        public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
        {
            try
            {
                // Reads elements until the terminating properties tag; only a non-empty ModeType
                // element changes the mode.
                while (Auxiliary.ReadAndMoveToContent(node_reader))
                {
                    if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement)
                    {
                        if (node_reader.LocalName == "ModeType")
                        {
                            m_mode = (ModeType)Auxiliary.EnumParse(typeof(ModeType), node_reader.ReadString());
                        }
                    }

                    // Check for member properties closed tag
                    if (FunctionNode.IsTerminatingTagOfProperties(node_reader))
                        break;
                }
            }
            catch
            {
            }
        }
        #endregion Serialization

        #region Private implementation
        /// <summary>
        /// The order is close, stop, open; the code compares these values only for equality.
        /// </summary>
        private enum StatusType { close, stop, open }
        /// <summary>
        /// Настройка позиции регулирующего органа
        /// </summary>
        private void Set(Environment environment)
        {
            // Before the cycle start, for example during the delay after a period change, the
            // outputs are held at stop.
            if (m_time_start > environment.CurrentSimulationTime)
            {
                Stop();
                return;
            }
            // dT is the time into the current period. With start 0, period 5.5 and Timp 1.5, time
            // 12.0 gives dT 1.0, which pulses in the chosen direction, while time 13.0 gives dT
            // 2.0, which stops.
            double dT = (environment.CurrentSimulationTime - m_time_start) % m_time_period;
            if (dT <= Timp)
            {
                if (m_status == StatusType.open)
                    Open();
                if (m_status == StatusType.close)
                    Close();
                if (m_status == StatusType.stop)
                    Stop();
            }
            else
            {
                Stop();
            }
        }
        /// <summary>
        /// Воспомогательная функция - закрыть
        /// </summary>
        private void Close()
        {
            // Each helper writes all four outputs, so nclose and nopen always stay the inverse of
            // close and open.
            Outputs["close"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["open"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["nclose"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["nopen"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
        }
        /// <summary>
        /// Воспомогательная функция - открыть
        /// </summary>
        private void Open()
        {
            Outputs["close"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["open"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["nclose"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["nopen"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
        }
        /// <summary>
        /// Воспомогательная функция - остановить
        /// </summary>
        private void Stop()
        {
            // Stop clears both drive outputs and sets both inverted outputs to true.
            Outputs["close"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["open"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["nclose"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["nopen"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
        }

        public override void ActivateSubfunction(NodeActivation node_activation)
        {
            // The first element of the activation's object array is taken as the new mode; any
            // value outside the two cases leaves the mode unchanged.
            ModeType id = (ModeType)((Object[])node_activation.Parameters)[0];
            switch (id)
            {
                case ModeType.normal:
                    m_mode = ModeType.normal;
                    break;
                case ModeType.synchronized:
                    m_mode = ModeType.synchronized;
                    break;
            }
            return;
        }

        public override bool TypeEquals(FunctionNode other)
        {
            // Two nodes count as the same type only if the base check passes, the other node is
            // this class and both have the same mode.
            if (base.TypeEquals(other))
            {
                if (other is T6_to_T7_PulseThreePointControlNode)
                {
                    return ((T6_to_T7_PulseThreePointControlNode)other).Mode == this.Mode;
                }
            }
            return false;
        }
        #endregion Private implementation

        #region ICloneable members and methods

        public override FunctionNode VirtualClone(Guid guid)
        {

            // The clone builds its own terminal collections in its constructor and receives this
            // node's mode before CopyTerminals runs.
            T6_to_T7_PulseThreePointControlNode clone = new T6_to_T7_PulseThreePointControlNode(guid);
            clone.Mode = m_mode;
            this.CopyTerminals(clone);
            return clone;
        }
        #endregion

    }
}
