/*
 * A switching block for two units that either stops both, runs only the unit whose ok input is
 * still true, or alternates between them after a period built from the sec, min, hour and day
 * parameters. The constructor calls CreateTerminals once to build the input, output and parameter
 * collections. Evaluate reads the inputs each step. It keeps its rotation state in its own "which"
 * and "Tres" outputs and reads them back on the next step. Set1, Set2 and Stop write the switch
 * outputs, and each alternation stamps "tswap" and asks the environment to save.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDHVAC
{
    /// <summary>
    /// Carries no state besides its terminal collections, so every value that must survive between
    /// Evaluate calls lives in an output variable.
    /// </summary>
    public class T35_PumpSwitchNode : FunctionNode
    {

        #region Private data members
        /// <summary>
        /// Holds the enable, bok1 and bok2 inputs and is returned by the Inputs override; it is
        /// null until CreateTerminals runs.
        /// </summary>
        private TerminalCollection m_inputs;

        /// <summary>
        /// Holds the switch outputs and the rotation state ("which", "Tres", "tswap") and is
        /// returned by the Outputs override.
        /// </summary>
        private TerminalCollection m_outputs;

        /// <summary>
        /// Holds the four period parameters returned by the Parameters override.
        /// </summary>
        private TerminalCollection m_parameters;
        #endregion


        #region Terminals creation
        /// <summary>
        /// Builds all three collections. It must run before any property or Evaluate call, because
        /// the terminal lookups by name would otherwise hit null collections.
        /// </summary>
        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            // Each input defaults to true. Evaluate treats an input as false only when its status
            // is Essential and its value is false.
            m_inputs.AddTerminal(new InputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "enable",
            null,
            IVariable.CreateVariable(new BoolVariable("enable", "", true, this), "enable_default"),
            TerminalStatus.Essential,
            TerminalPresence.Optional,
            typeof(BoolVariable))));
            m_inputs.AddTerminal(new InputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "bok1",
            null,
            IVariable.CreateVariable(new BoolVariable("bok1", "", true, this), "bok1_default"),
            TerminalStatus.Essential,
            TerminalPresence.Optional,
            typeof(BoolVariable))));
            m_inputs.AddTerminal(new InputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "bok2",
            null,
            IVariable.CreateVariable(new BoolVariable("bok2", "", true, this), "bok2_default"),
            TerminalStatus.Essential,
            TerminalPresence.Optional,
            typeof(BoolVariable))));
            // by1 and by2 start false while their complements by1n and by2n start true, which
            // matches the state Stop writes.
            m_outputs = new TerminalCollection();
            BoolVariable by1 = new BoolVariable("by1", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "by1",
            by1,
            IVariable.CreateVariable(by1, "by1_man_val"),
            TerminalStatus.Essential,
            TerminalPresence.Optional,
            typeof(BoolVariable))));
            BoolVariable by2 = new BoolVariable("by2", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "by2",
            by2,
            IVariable.CreateVariable(by2, "by2_man_val"),
            TerminalStatus.Essential,
            TerminalPresence.Optional,
            typeof(BoolVariable))));
            BoolVariable by1n = new BoolVariable("by1n", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "by1n",
            by1n,
            IVariable.CreateVariable(by1n, "by1n_man_val"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(BoolVariable))));
            BoolVariable by2n = new BoolVariable("by2n", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "by2n",
            by2n,
            IVariable.CreateVariable(by2n, "by2n_man_val"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(BoolVariable))));
            // "which" starts at 1, so the first rotation period runs unit 1 and the first
            // alternation switches to 2.
            Int64Variable which = new Int64Variable("which", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "which",
            which,
            IVariable.CreateVariable(which, "which_man_val"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(Int64Variable))));
            // "Tres" is the remaining time in seconds. Its default of 5 is the first countdown
            // before any alternation.
            DoubleVariable tres = new DoubleVariable("Tres", "s", 5, this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "Tres",
            tres,
            IVariable.CreateVariable(tres, "Tres_man_val"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(DoubleVariable))));
            // "tswap" stays 0 until the first alternation writes a timestamp.
            Int64Variable tswap = new Int64Variable("tswap", "s", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(
            this,
            "tswap",
            tswap,
            IVariable.CreateVariable(tswap, "tswap_man_val"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(Int64Variable))));
            // The period in seconds is sec + 60*(min + 60*(hour + 24*day)). With the defaults (5,
            // 0, 0, 0) this gives 5 seconds.
            m_parameters = new TerminalCollection();
            Int64Variable sec = new Int64Variable("sec", "s", 5, this);
            m_parameters.AddTerminal(new ParameterTerminal(
            TerminalParameters.CreateParameters(
            this,
            "sec",
            sec,
            IVariable.CreateVariable(sec, "sec_default"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(Int64Variable))));
            Int64Variable min = new Int64Variable("min", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(
            TerminalParameters.CreateParameters(
            this,
            "min",
            min,
            IVariable.CreateVariable(min, "min_default"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(Int64Variable))));
            Int64Variable hour = new Int64Variable("hour", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(
            TerminalParameters.CreateParameters(
            this,
            "hour",
            hour,
            IVariable.CreateVariable(hour, "hour_default"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(Int64Variable))));
            Int64Variable day = new Int64Variable("day", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(
            TerminalParameters.CreateParameters(
            this,
            "day",
            day,
            IVariable.CreateVariable(day, "day_default"),
            TerminalStatus.Forbidden,
            TerminalPresence.Optional,
            typeof(Int64Variable))));
            (m_outputs["Tres"] as OutputTerminal).Essential = true;
            (m_outputs["which"] as OutputTerminal).Essential = true;
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Passes the guid to the base node and then builds the terminals, so every instance has
        /// the full terminal set.
        /// </summary>
        public T35_PumpSwitchNode(Guid guid)
        : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// Creates a node with Guid.Empty as its identifier.
        /// </summary>
        public T35_PumpSwitchNode()
        : this(Guid.Empty)
        {

        }

        #endregion


        #region FunctionNode overrides

        /// <summary>
        /// Does nothing, because all persistent state lives in the output variables created with
        /// the terminals.
        /// </summary>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {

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

        /// <summary>
        /// Runs once per step. It decides between stop, single-unit and alternating modes, then
        /// counts "Tres" down by the step length.
        /// </summary>
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            // Starts each flag as true so that an input that is not Essential never stops or
            // restricts the block.
            bool bok1 = true;
            bool bok2 = true;
            bool enable = true;
            if (Inputs["bok1"].Status == TerminalStatus.Essential && !Inputs["bok1"].Variable.GetBoolValue())
            {
                bok1 = false;
            }
            if (Inputs["bok2"].Status == TerminalStatus.Essential && !Inputs["bok2"].Variable.GetBoolValue())
            {
                bok2 = false;
            }
            if (Inputs["enable"].Status == TerminalStatus.Essential && !Inputs["enable"].Variable.GetBoolValue())
            {
                enable = false;
            }
            // Example: sec=30, min=2, hour=0, day=0 gives 30 + 60*(2 + 60*(0 + 24*0)) = 150
            // seconds.
            double time_total = Parameters["sec"].Variable.GetDoubleValue() + 60.0 * (Parameters["min"].Variable.GetDoubleValue() + 60.0 * (Parameters["hour"].Variable.GetDoubleValue() + 24.0 * Parameters["day"].Variable.GetDoubleValue()));
            // Reads the previous step's countdown and active unit back from this node's own
            // outputs.
            double time_res = Outputs["Tres"].Variable.GetDoubleValue();
            long which = Outputs["which"].Variable.GetInt64Value();
            // A zero or negative period, or enable being false, stops both units. It returns
            // before "Tres" is written, so the countdown is not decremented.
            if ((time_total <= 0) || !enable)
            {
                Stop();
                return;
            }

            // When both ok flags are false it stops and rewrites "Tres" with its current value,
            // which freezes the countdown rather than advancing it.
            if ((!bok1) && (!bok2))
            {
                Stop();
                Outputs["Tres"].Variable.SetDoubleValue(time_res, ValueAttributes.NowAndGood);
                return;
            }
            if ((bok1) && (!bok2))
            {
                // If unit 2 was active, the countdown is reset to the full period so unit 1 starts
                // a fresh one. Set1 then forces "which" to 1.
                if (which == 2) time_res = time_total;
                Set1();
            }
            else if ((!bok1) && bok2)
            {
                // This mirrors the single-unit case above for unit 2.
                if (which == 1) time_res = time_total;
                Set2();
            }
            else
            {
                // With both units ok, an expired countdown triggers an alternation. Example:
                // which=1 and Tres=0 with a 150 s period gives which=2 and time_res=150, then Set2
                // runs, and the decrement below applies in the same step.
                if (time_res <= 0)
                {
                    // Any value other than 1 becomes 1, and 1 becomes 2.
                    if (which == 1) which = 2; else which = 1;
                    time_res = time_total;
                    DateTime epoch = new DateTime(1970, 1, 1);
                    DateTime utc = environment.CurrentUtcTime;
                    TimeSpan diff = utc - epoch;
                    // Stores the current UTC time as whole seconds since 1970-01-01, rounded to
                    // the nearest second.
                    Outputs["tswap"].Variable.SetInt64Value((long)Math.Round(diff.TotalSeconds), ValueAttributes.NowAndGood);
                    // Requests a save with the node's default delay after the rotation state has
                    // changed.
                    environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
                }
                // The local "which" is written back to the output only through Set1 or Set2, so a
                // value other than 1 or 2 leaves the switch outputs untouched.
                if (which == 1)
                {
                    Set1();
                }
                if (which == 2)
                {
                    Set2();
                }
            }
            // The value is clamped at zero. Example: time_res=1.0 and SimulationDeltaT=2.5 gives
            // 0, so the next step with both units ok triggers an alternation.
            time_res = Math.Max(time_res - environment.SimulationDeltaT, 0.0);
            Outputs["Tres"].Variable.SetDoubleValue(time_res, ValueAttributes.NowAndGood);
        }
        /// <summary>
        /// Marks unit 1 active by setting "which" to 1, turning by1 on and by2 off, and writing the
        /// inverse values to by1n and by2n.
        /// </summary>
        private void Set1()
        {
            Outputs["which"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood);
            Outputs["by1"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["by2"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["by1n"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["by2n"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Marks unit 2 active with the mirror image of the Set1 outputs.
        /// </summary>
        private void Set2()
        {
            Outputs["which"].Variable.SetInt64Value(2, ValueAttributes.NowAndGood);
            Outputs["by1"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["by2"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["by1n"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["by2n"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Turns both units off but leaves "which" unchanged, so the same unit resumes when running
        /// conditions return.
        /// </summary>
        private void Stop()
        {
            Outputs["by1"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["by2"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["by1n"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["by2n"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Builds a fresh node with the given guid and its own terminals, then copies this node's
        /// terminal data into it through CopyTerminals.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            T35_PumpSwitchNode clone = new T35_PumpSwitchNode(guid);
            this.CopyTerminals(clone);
            return clone;
        }
        #endregion

    }
}
