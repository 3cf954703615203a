/*
 * Generates a square wave on the boolean output by and its complement byn, holding by true for
 * Ttrue and false for Tfalse, and publishes Tres, the simulation time left until by next turns
 * true. CreateTerminals builds the input, output and parameter collections once per instance, and
 * Initialize seeds the timing state and the enable memory. Evaluate then runs repeatedly and
 * compares the current simulation time with m_LastOutChangeTime to decide when to flip phases. An
 * active enable input can stop the wave, and the pausing parameter decides whether re-enabling
 * resumes the interrupted period or starts a new one.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class BD25_PulseGeneratorNode : FunctionNode
    {
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Builds the three terminal collections and is called only from the Guid constructor, so
        /// every instance and every clone gets its own terminals and enable memory.
        /// </summary>
        private void CreateTerminals()
        {
            //inputs
            m_inputs = new TerminalCollection();
            // The enable input defaults to true, and Evaluate reads it only when its terminal
            // status is Active, so an unconnected default never gates the wave.
            BoolVariable default_enable = new BoolVariable("enable", "", true, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "enable", null, IVariable.CreateVariable(default_enable, "enable_default"),
                                                                                        TerminalStatus.Default, TerminalPresence.Defined, typeof(BoolVariable))));

            //outputs
            m_outputs = new TerminalCollection();
            //current delay to change output value
            DoubleVariable default_Tres = new DoubleVariable("Tres", "s", 0, this);
            // Tres starts at 0 s and is rewritten at the end of each Evaluate that gets past the
            // parameter check and the enable gate.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "Tres", default_Tres,
                                                                                         IVariable.CreateVariable(default_Tres, "Tres_man_val"),
                                                                                         TerminalStatus.Default, TerminalPresence.Defined, typeof(DoubleVariable))));
            BoolVariable default_byn = new BoolVariable("byn", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "byn", default_byn,
                                                                                         IVariable.CreateVariable(default_byn, "byn_man_val"),
                                                                                         TerminalStatus.Default, TerminalPresence.Defined, typeof(BoolVariable))));
            // by is the only terminal created with Active status. It starts false and byn starts
            // true until Initialize writes both from m_LastOutValue.
            BoolVariable default_by = new BoolVariable("by", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by", default_by,
                                                                                         IVariable.CreateVariable(default_by, "by_man_val"),
                                                                                         TerminalStatus.Active, TerminalPresence.Defined, typeof(BoolVariable))));

            //parameters
            m_parameters = new TerminalCollection();
            // Both durations default to 1 s and accept either a DoubleVariable or an
            // Int64Variable, which Evaluate reads back through GetDoubleValue.
            DoubleVariable default_Tfalse = new DoubleVariable("Tfalse", "s", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tfalse", default_Tfalse,
                                                                                         IVariable.CreateVariable(default_Tfalse, "Tfalse_default"),
                                                                                         TerminalStatus.Default, TerminalPresence.Defined, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable default_Ttrue = new DoubleVariable("Ttrue", "s", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Ttrue", default_Ttrue,
                                                                                         IVariable.CreateVariable(default_Ttrue, "Ttrue_default"),
                                                                                         TerminalStatus.Default, TerminalPresence.Defined, typeof(DoubleVariable), typeof(Int64Variable))));
            // With pausing true, the default, disabling freezes Tres and re-enabling resumes the
            // period where it stopped. With false, disabling zeroes Tres and re-enabling restarts
            // from the on phase.
            BoolVariable default_pausing = new BoolVariable("pausing", "", true, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, 
                                                                                              "pausing", default_pausing,
                                                                                              IVariable.CreateVariable(default_pausing, "pausing_default"),
                                                                                              TerminalStatus.Default, TerminalPresence.Defined, typeof(BoolVariable))));

            // Edge memory for enable, which Evaluate uses to detect re-enabling.
            m__enable = new BoolVariableMemory();
        }

        public BD25_PulseGeneratorNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// Parameterless construction uses Guid.Empty as the identity.
        /// </summary>
        public BD25_PulseGeneratorNode()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Restarts the current phase at the present simulation time without changing which phase
        /// is current or the value of Tres.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            m_LastOutChangeTime = environment.CurrentSimulationTime;
            // by always shows the inverse of m_LastOutValue, so a new instance, whose field is
            // false, starts in the on phase.
            Outputs["by"].Variable.SetBoolValue(!m_LastOutValue, ValueAttributes.NowAndGood);
            Outputs["byn"].Variable.SetBoolValue(m_LastOutValue, ValueAttributes.NowAndGood);
            // Seeds the enable memory with the live input when the terminal is connected, and with
            // true otherwise.
            if (Inputs["enable"].Status == TerminalStatus.Active)
            {
                m__enable.Initialize(Inputs["enable"].Variable.GetBoolValue());
            }
            else
            {
                m__enable.Initialize(true);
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

        public override void Evaluate(Environment environment)
        {
            double Tfalse = Parameters["Tfalse"].Variable.GetDoubleValue();
            double Ttrue = Parameters["Ttrue"].Variable.GetDoubleValue();
            double Ttotal = Tfalse + Ttrue;
            // Invalid durations force by false and byn true and return, leaving
            // m_LastOutChangeTime, m_LastOutValue and Tres untouched. For example, Tfalse=0 with
            // Ttrue=0 gives Ttotal 0 and is rejected, while Tfalse=0 with Ttrue=2 is accepted.
            if (Tfalse < 0 || Ttrue < 0 || Ttotal <= 0)
            {
                Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                return;
            }

            // When enable is not Active, this whole gating block is skipped and the generator
            // free-runs.
            if (Inputs["enable"].Status == TerminalStatus.Active)
            {
                m__enable.Val = Inputs["enable"].Variable.GetBoolValue();
                if (!m__enable.Val)
                {
                    Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    if (!Parameters["pausing"].Variable.GetBoolValue())
                    {
                        // Without pausing, Tres is reset to 0 and the rising-edge branch starts
                        // a fresh period.
                        Tres = 0;
                        Outputs["Tres"].Variable.SetDoubleValue(Tres, ValueAttributes.NowAndGood);
                    }

                    return;
                }

                // On a rising edge of enable the phase must be re-anchored, because
                // m_LastOutChangeTime still dates from before the disabled period.
                if (m__enable.IsRisingEdge)
                {
                    if (Parameters["pausing"].Variable.GetBoolValue())
                    {
                        // Back-computes the phase start so that the elapsed time reproduces the
                        // frozen Tres. Example: with Ttrue=2 and Tfalse=3, pausing 0.5 s into the
                        // on phase leaves Tres=4.5. Re-enabling at t=10 gives 10+4.5-5=9.5, so the
                        // elapsed time is again 0.5.
                        m_LastOutChangeTime = environment.CurrentSimulationTime + Tres - Ttotal;
                        if (m_LastOutValue)
                        {
                            // In the off phase Tres leaves out Ttrue, so Ttrue is added back. For
                            // example, Tres=1 gives 10+1-5+2=8, which means 2 s of the 3 s Tfalse
                            // have elapsed.
                            m_LastOutChangeTime += Ttrue;
                        }
                        Outputs["by"].Variable.SetBoolValue(!m_LastOutValue, ValueAttributes.NowAndGood);
                        Outputs["byn"].Variable.SetBoolValue(m_LastOutValue, ValueAttributes.NowAndGood);
                    }
                    else
                    {
                        m_LastOutChangeTime = environment.CurrentSimulationTime;
                        // The fresh period is timed from this call, starting with the on phase.
                        m_LastOutValue = false;
                        Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                        Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    }
                }
            }

            // Common timing step. It is also reached right after a rising edge, when ElapsedTime
            // may be 0.
            double Tcurrent = environment.CurrentSimulationTime;
            double ElapsedTime = Tcurrent - m_LastOutChangeTime;
            if (m_LastOutValue)
            {
                // The off phase ends after Tfalse. The new phase is timed from Tcurrent, so any
                // overshoot past Tfalse caused by the step size is not carried over.
                if (ElapsedTime >= Tfalse)
                {
                    m_LastOutChangeTime = Tcurrent;
                    m_LastOutValue = false;
                    Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                }
                // In the off phase this equals Tfalse minus ElapsedTime, the time left until by
                // turns true.
                Tres = Ttotal - ElapsedTime - Ttrue;
            }
            else
            {
                // The on phase ends after Ttrue. Only one switch happens per call, even if
                // ElapsedTime also exceeds the following phase.
                if (ElapsedTime >= Ttrue)
                {
                    m_LastOutChangeTime = Tcurrent;
                    m_LastOutValue = true;
                    Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                }
                // In the on phase Tres covers the rest of the on phase plus the whole off phase.
                // For example, Ttrue=2, Tfalse=3 and 0.5 s elapsed give 4.5.
                Tres = Ttotal - ElapsedTime;
            }
            Outputs["Tres"].Variable.SetDoubleValue(Tres, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// The clone builds fresh terminals through the Guid constructor and then copies terminal
        /// settings. The code shown copies none of the timing fields, so the clone starts with them
        /// at their defaults.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            var newInstance = new BD25_PulseGeneratorNode(guid);
            CopyTerminals(newInstance);
            return newInstance;
        }

        /// <summary>
        /// Kept across Evaluate calls so that a paused period can be resumed on re-enable.
        /// </summary>
        private double Tres; //current delay to change output value
        private BoolVariableMemory m__enable; //state variable
        /// <summary>
        /// Simulation time at which the current phase started, back-computed when a paused period
        /// resumes.
        /// </summary>
        private double m_LastOutChangeTime;
        /// <summary>
        /// Phase flag, inverted relative to by: false means by is true during Ttrue, and true means
        /// by is false during Tfalse.
        /// </summary>
        private bool m_LastOutValue;
    }
}
