/*
 * Drives a pair of complementary boolean outputs as a pulse-width modulated signal whose on share
 * of each period T is x scaled linearly between MIN and MAX. CreateTerminals builds the input,
 * output and parameter collections once per instance. Initialize stamps the period start time and
 * seeds the enable memory. Evaluate is then called repeatedly, comparing simulation time with the
 * last switch time to flip the phase. The fields m_LastOutChangeTime and m_LastOutValue carry the
 * phase between Evaluate calls, and Tres reports the time left in the current period.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// Every write to by in this class is paired with the opposite value on byn.
    /// </summary>
    public class B84_PulseWidthModulationNode : FunctionNode
    {
        #region member variables

        /// <summary>
        /// Built in CreateTerminals and returned by the Inputs, Outputs and Parameters properties.
        /// Evaluate looks terminals up by name, so the names given here must match those lookups.
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;
        #endregion

        private void CreateTerminals()
        {
            #region Inputs

            m_inputs = new TerminalCollection();

            {
                // x is a mandatory constant input defaulting to 0. The type list names both
                // DoubleVariable and Int64Variable, and Evaluate reads it with GetDoubleValue.
                DoubleVariable defVariable = new DoubleVariable("x", "", 0, this);

                m_inputs.AddTerminal(
                   new InputTerminal(
                       TerminalParameters.CreateParameters(
                           this, "x", null, 
                           IVariable.CreateVariable(defVariable, "x_default"), 
                           TerminalStatus.MustExist, TerminalPresence.MandatoryConstant, typeof(DoubleVariable), typeof(Int64Variable))));
            }

            {
                // enable defaults to true and starts with status MustNotExist, so Evaluate ignores
                // it unless its status becomes MustExist.
                BoolVariable defVariable = new BoolVariable("enable", "", (bool)true, this);

                m_inputs.AddTerminal(
                   new InputTerminal(
                       TerminalParameters.CreateParameters(
                           this, "enable", null, 
                           IVariable.CreateVariable(defVariable, "enable_default"), 
                           TerminalStatus.MustNotExist, TerminalPresence.OptionalVariable, typeof(BoolVariable))));
            }

            #endregion

            #region Outputs

            m_outputs = new TerminalCollection();
            {
                // byn starts true and by starts false, matching the off state that Evaluate writes
                // for invalid parameters or a disabled block.
                BoolVariable defVariable = new BoolVariable("byn", "", true, this);

                m_outputs.AddTerminal(
                    new OutputTerminal(
                        TerminalParameters.CreateParameters(
                            this, "byn", defVariable, 
                            IVariable.CreateVariable(defVariable, "byn_man_val"), 
                            TerminalStatus.MustNotExist, TerminalPresence.OptionalVariable, typeof(BoolVariable))));
            }

            {
                BoolVariable defVariable = new BoolVariable("by", "", false, this);

                m_outputs.AddTerminal(
                    new OutputTerminal(
                        TerminalParameters.CreateParameters(
                            this, "by", defVariable, 
                            IVariable.CreateVariable(defVariable, "by_man_val"), 
                            TerminalStatus.MustExist, TerminalPresence.OptionalVariable, typeof(BoolVariable))));
            }

            {
                // Tres is in seconds and reports what is left of the current period.
                DoubleVariable defVariable = new DoubleVariable("Tres", "s", 0, this);

                m_outputs.AddTerminal(
                    new OutputTerminal(
                        TerminalParameters.CreateParameters(
                            this, "Tres", defVariable, 
                            IVariable.CreateVariable(defVariable, "Tres_man_val"), 
                            TerminalStatus.MustNotExist, TerminalPresence.OptionalVariable, typeof(DoubleVariable))));
            }

            #endregion

            #region Parameters

            m_parameters = new TerminalCollection();

            {
                // T is the period in seconds, default 1; Evaluate treats T <= 0 as invalid and
                // holds the outputs off.
                DoubleVariable defVariable = new DoubleVariable("T", "s", 1, this);

                m_parameters.AddTerminal(
                   new ParameterTerminal(
                   TerminalParameters.CreateParameters(this, "T",
                        defVariable,
                        IVariable.CreateVariable(defVariable, "T_default"), 
                        TerminalStatus.MustNotExist, TerminalPresence.OptionalVariable, typeof(DoubleVariable), typeof(Int64Variable))));
            }

            {
                DoubleVariable defVariable = new DoubleVariable("MIN", "", 0, this);

                m_parameters.AddTerminal(
                   new ParameterTerminal(
                   TerminalParameters.CreateParameters(this, "MIN",
                        defVariable,
                        IVariable.CreateVariable(defVariable, "MIN_default"), 
                        TerminalStatus.MustNotExist, TerminalPresence.OptionalVariable, typeof(DoubleVariable), typeof(Int64Variable))));
            }

            {
                // MIN 0 and MAX 100 map x onto a duty ratio between 0 and 1; MAX must exceed MIN
                // or Evaluate holds the outputs off.
                DoubleVariable defVariable = new DoubleVariable("MAX", "", 100, this);

                m_parameters.AddTerminal(
                   new ParameterTerminal(
                   TerminalParameters.CreateParameters(this, "MAX",
                        defVariable,
                        IVariable.CreateVariable(defVariable, "MAX_default"), 
                        TerminalStatus.MustNotExist, TerminalPresence.OptionalVariable, typeof(DoubleVariable), typeof(Int64Variable))));
            }

            #endregion

            // Created here so the memory exists before Initialize, which only seeds it.
            _enable = new BoolVariableMemory();
        }

        public B84_PulseWidthModulationNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// Uses Guid.Empty as the node identity.
        /// </summary>
        public B84_PulseWidthModulationNode()
            : this(Guid.Empty)
        {
        }

        #region member functions

        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // Marks the start of the first period; without it, dT in Evaluate would be measured
            // from time zero.
            m_LastOutChangeTime = environment.CurrentSimulationTime;
            if (Inputs["enable"].Status == TerminalStatus.MustExist)
            {
                // Seeds the memory with the wired enable value; when enable is not wired, it is
                // seeded true to match the terminal default.
                _enable.Initialize(Inputs["enable"].Variable.GetBoolValue());
            }
            else
            {
                _enable.Initialize(true);
            }
        }

        #endregion

        #region IFunctionNode interface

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
            double T = Parameters["T"].Variable.GetDoubleValue();
            double min = Parameters["MIN"].Variable.GetDoubleValue();
            double max = Parameters["MAX"].Variable.GetDoubleValue();
            // Invalid settings take priority: the enable check and x are both skipped, and Tres
            // reads 0.
            if ((T <= 0) || (max <= min))
            {
                Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["Tres"].Variable.SetDoubleValue((double)0, ValueAttributes.NowAndGood);
                return;
            }
            if (Inputs["enable"].Status == TerminalStatus.MustExist)
            {
                _enable.Val = Inputs["enable"].Variable.GetBoolValue();
                if (!_enable.Val)
                {
                    Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    // Tres is cleared; the next rising edge starts a fresh period (see below).
                    Tres = 0;
                    Outputs["Tres"].Variable.SetDoubleValue(Tres, ValueAttributes.NowAndGood);
                    return;
                }
                // On a rising edge, setting m_LastOutValue to false selects the on phase. With dT
                // then 0, the code below keeps by true and reports Tres = T, unless x is at or
                // beyond MIN or MAX.
                if (_enable.IsRisingEdge)
                {
                    // The fresh period is timed from this call, starting with the on phase.
                    m_LastOutChangeTime = environment.CurrentSimulationTime;
                    m_LastOutValue = false;
                    Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                }
            }
            double x = Inputs["x"].Variable.GetDoubleValue();
            // Saturation: x at or below MIN forces off, and x at or above MAX forces on. Both
            // return before the timer is touched, so the Tres output is not rewritten.
            if (x <= min)
            {
                Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                return;
            }
            if (x >= max)
            {
                Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                return;
            }
            // timeOut is the on-phase length and timeIn is the off-phase length. Example: T=10,
            // MIN=0, MAX=100 and x=30 give timeOut=3 and timeIn=7.
            double timeOut = ((x - min) / (max - min)) * T;
            double timeIn = T - timeOut;
            double currentTime = environment.CurrentSimulationTime;
            // dT is the time since the last phase switch, not since the period start.
            double dT = currentTime - m_LastOutChangeTime;

            // m_LastOutValue is inverted relative to by: true means the off phase, and false means
            // the on phase.
            if (m_LastOutValue)
            {
                if (dT >= timeIn)
                {
                    m_LastOutChangeTime = currentTime;
                    m_LastOutValue = false;
                    Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                }
                // In the off phase, the on phase has already used timeOut, so Tres = T - dT -
                // timeOut. With the example and dT=2, Tres = 10 - 2 - 3 = 5, and switching at dT=7
                // gives 0.
                Tres = T - dT - timeOut;
            }
            else
            {
                if (dT >= timeOut)
                {
                    m_LastOutChangeTime = currentTime;
                    m_LastOutValue = true;
                    Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                }
                // In the on phase, Tres = T - dT; for example, dT=1 gives 9. On the call that
                // switches phase, Tres still uses the old dT, so switching at dT=3 reports 7.
                Tres = T - dT;
            }
            // These final writes set by and byn from m_LastOutValue, so they decide the outputs
            // whether or not a switch happened above.
            Outputs["by"].Variable.SetBoolValue(!m_LastOutValue, ValueAttributes.NowAndGood);
            Outputs["byn"].Variable.SetBoolValue(m_LastOutValue, ValueAttributes.NowAndGood);
            Outputs["Tres"].Variable.SetDoubleValue(Tres, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// The clone is built through the Guid constructor, so it gets fresh terminals and a new
        /// enable memory before CopyTerminals is applied to it.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            var clone = new B84_PulseWidthModulationNode(guid);
            CopyTerminals(clone);
            return clone;
        }

        #endregion

        /// <summary>
        /// Val is updated on each Evaluate call while enable is wired, and IsRisingEdge is checked
        /// right after that update.
        /// </summary>
        private BoolVariableMemory _enable;

        /// <summary>
        /// Time left in the current period, as last written to the Tres output.
        /// </summary>
        private double Tres;
        /// <summary>
        /// Simulation time of the last phase switch, of Initialize, or of the latest enable rising
        /// edge, whichever came last.
        /// </summary>
        private double m_LastOutChangeTime;
        private bool m_LastOutValue;
    }
}
