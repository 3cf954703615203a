/*
 * Integrates the double input x over simulation time with the trapezoidal rule and keeps the
 * running total in output y. Initialize captures the starting reset and x levels. Each Evaluate
 * then reads y back as the running total. A rising edge on reset copies y to lastY and zeroes it,
 * and a step is added while the node is enabled and not resetting. The previous x and reset level
 * carry over between calls in two fields.
 */
using System;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B113_Integrator : RALROVO.EvaluationEngine.FBD.FunctionNode
	{
        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_inputs;
        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_outputs;
        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_parameters;
        /// <summary>
        /// Reset level from the previous Evaluate; only a false-to-true change acts, so holding
        /// reset high clears y once.
        /// </summary>
        private bool m_ResetPrevious;
        /// <summary>
        /// The x that ended the last added step; it is advanced only when a step is added, so after
        /// a disabled or reset period the first new step starts from the x seen before it.
        /// </summary>
        private double m_XPrevious;
        
        /// <summary>
        /// x gets status Required, while enable and reset get NoMatter. Evaluate reads enable and
        /// reset only when their status is Required and otherwise uses fixed levels. Each terminal
        /// accepts only the listed variable type.
        /// </summary>
        private void CreateTerminals()
        {
			// Create the inputs
			m_inputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
            m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                "x",
                null,
                RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("x", "", false, this), "x_default"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                new Type[] { typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable) })));
            m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                "enable",
                null,
                RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("enable", "", false, this), "enable_default"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.NoMatter,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                new Type[] { typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable) })));
            m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                "reset",
                null,
                RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("reset", "", false, this), "reset_default"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.NoMatter,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                new Type[] { typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable) })));
			// Create the outputs
			m_outputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
			// y and lastY both start at 0, so integration begins from zero.
			RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable yVariable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("y", "", 0, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
				"y",
				yVariable,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(yVariable, "y_man_val"),
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required,
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
				new Type[] { typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable) })));
            RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable lastYVariable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("lastY", "", 0, this);
            m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                "lastY",
                lastYVariable,
                RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(lastYVariable, "lastY_man_val"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                new Type[] { typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable) })));
			// Create the parameters
			m_parameters = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();

			// Set esential flags
			(m_outputs["y"] as RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal).Essential = true;
		}

		/// <summary>
		/// Terminals are built here, so Inputs, Outputs and Parameters are set from construction
		/// onward.
		/// </summary>
		public B113_Integrator(Guid guid) : base(guid)
		{
			CreateTerminals();
		}
		public B113_Integrator() : this (Guid.Empty)
		{}
		
		/// <summary>
		/// Seeds the edge detector and the trapezoid from current levels, so a reset already high
		/// is not a rising edge on the first Evaluate and the first step uses the current x. Each
		/// field is read only when that input's status is Required and otherwise keeps its value
		/// (false and 0 on a new node).
		/// </summary>
		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, RALROVO.EvaluationEngine.FBD.InitializationReason reason)
		{
            if (this.Inputs["reset"].Status == RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required)
			{
                m_ResetPrevious = this.Inputs["reset"].Variable.GetBoolValue();
			}
            if (this.Inputs["x"].Status == RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required)
            {
                m_XPrevious = this.Inputs["x"].Variable.GetDoubleValue();
            }
		}
		
		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Inputs
		{
			get { return m_inputs; }
		}
		
		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Outputs
		{
			get { return m_outputs; }
		}
		
		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Parameters
		{
			get { return m_parameters; }
		}
		
		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
            // The total comes from the y output itself, so whatever y holds when Evaluate starts
            // is the base for this step.
            double y = this.Outputs["y"].Variable.GetDoubleValue();
            double x = this.Inputs["x"].Variable.GetDoubleValue();

            // Without a Required enable the integrator runs; without a Required reset it never
            // resets.
            bool enable = true;
			if (this.Inputs["enable"].Status == RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required)
			{
                enable = this.Inputs["enable"].Variable.GetBoolValue();
			}
			bool reset = false;
            if (this.Inputs["reset"].Status == RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required)
            {
                reset = this.Inputs["reset"].Variable.GetBoolValue();
            }
			// On a rising edge lastY keeps the total before clearing and y drops to 0. The local y
			// still holds the old total, but the step below is skipped while reset is true, so
			// that value is never written back.
			if (reset && !m_ResetPrevious)
			{
                this.Outputs["lastY"].Variable.SetDoubleValue(y, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
				this.Outputs["y"].Variable.SetDoubleValue(0, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
                environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
			}
            // Stored after the edge test so the next call compares against this call's level.
            m_ResetPrevious = reset;
			// Adds the mean of previous and current x times the step length. Example: previous x
			// 2, x 4, SimulationDeltaT 0.5 gives y += (2 + 4) * 0.5 / 2 = 1.5.
			if (enable && !reset)
			{
                y += (m_XPrevious + x) * environment.SimulationDeltaT / 2;
                this.Outputs["y"].Variable.SetDoubleValue(y, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
                environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
				m_XPrevious = x;
			}
		}
		
		/// <summary>
		/// The copy builds its own terminals in its constructor before CopyTerminals is applied to
		/// it.
		/// </summary>
		public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid)
		{
			B113_Integrator box = new B113_Integrator(guid);
			this.CopyTerminals(box);
			return box;
		}
	}
}
