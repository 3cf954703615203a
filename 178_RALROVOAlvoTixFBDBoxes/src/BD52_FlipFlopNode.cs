using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Flip-flop set by a rising edge on "bx" or a falling edge on "bxf", and reset by a rising
	/// edge on "bxd" or a falling edge on "bxdf". Between edges the output keeps its last value.
	/// </summary>
	public class BD52_FlipFlopNode : FunctionNode
	{
		private TerminalCollection	m_inputs;
		private TerminalCollection	m_outputs;
		private TerminalCollection	m_parameters;

		// Memory variables
		private bool				m_bx_previous;
		/// <summary>
		/// Each "previous" flag holds the value its input had at the last evaluation; edges are
		/// detected by comparing it with the current value.
		/// </summary>
		private bool				m_bxf_previous;
		private bool				m_bxd_previous;
		private bool				m_bxdf_previous;
		private bool				m_bx;
		private bool				m_bxf;
		private bool				m_bxd;
		private bool				m_bxdf;

		private void CreateTerminals ()
		{
			// Input terminals
			m_inputs = new TerminalCollection ();

			m_inputs.AddTerminal(new
				InputTerminal(TerminalParameters.CreateParameters(this,
				"bx", null,
				new BoolVariable("bx", "", false, this), "bx_default",
				TerminalStatus.Mandatory, //Mandatory Optional

				TerminalPresence.Visible, //TerminalPresence
				typeof(BoolVariable))));

			m_inputs.AddTerminal(new
				InputTerminal(TerminalParameters.CreateParameters(this,
				"bxf", null,
				new BoolVariable("bxf", "", false, this), "bxf_default",
				TerminalStatus.Optional, //Mandatory Optional
				TerminalPresence.Visible, //TerminalPresence
				typeof(BoolVariable))));
				
			m_inputs.AddTerminal(new
				InputTerminal(TerminalParameters.CreateParameters(this,
				"bxd", null,
				new BoolVariable("bxd", "", false, this), "bxd_default",
				TerminalStatus.Optional, //Mandatory Optional
				TerminalPresence.Visible, //TerminalPresence
				typeof(BoolVariable))));

			m_inputs.AddTerminal(new
				InputTerminal(TerminalParameters.CreateParameters(this,
				"bxdf", null,
				new BoolVariable("bxdf", "", false, this), "bxdf_default",
				TerminalStatus.Optional, //Mandatory Optional
				TerminalPresence.Visible, //TerminalPresence
				typeof(BoolVariable))));

			// Output terminals
			m_outputs = new TerminalCollection ();

			m_outputs.AddTerminal(new
				OutputTerminal(TerminalParameters.CreateParameters(this,
				"by", new BoolVariable("by", "", false, this), "by_man_val", //Variable, Qualifier
				TerminalStatus.Mandatory, //Mandatory Optional
				TerminalPresence.Visible, //TerminalPresence
				typeof(BoolVariable))));

			m_outputs.AddTerminal(new
				OutputTerminal(TerminalParameters.CreateParameters(this,
				"byn", new BoolVariable("byn", "", true, this), "byn_man_val", //Variable, Qualifier
				TerminalStatus.Mandatory, //Mandatory Optional
				TerminalPresence.Visible, //TerminalPresence
				typeof(BoolVariable))));

			// Parameter terminals
			m_parameters = new TerminalCollection ();

			// Internal variables initialization
			m_bx_previous = m_bxf_previous = m_bxd_previous = m_bxdf_previous = false;

			// Force "by" output to Essential (because it can be invisbile if not connected)
			// so to force by block execution
			(m_outputs["by"] as OutputTerminal).Essential = true;
		}
		public BD52_FlipFlopNode(Guid guid) : base (guid)
		{
			CreateTerminals ();
		}

        public BD52_FlipFlopNode() : this(Guid.Empty) { }

        /// <summary>
        /// Called when the box is executed for the first time, or after a fresh restart and it is not changed after that
        /// (i.e. when you open a script file from user interface or when you click on the start button).
        /// </summary>
        /// <param name="environment">The variable environment used to evaluate the parent script.</param>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
			// Only inputs whose status is Mandatory are sampled. Seeding the previous value from
			// the current input keeps an input that is already high or low at start from counting
			// as an edge on the first evaluation.
			if (Inputs["bx"].Status == TerminalStatus.Mandatory)
				m_bx = m_bx_previous = Inputs["bx"].Variable.GetBoolValue();
			if (Inputs["bxf"].Status == TerminalStatus.Mandatory)
				m_bxf = m_bxf_previous = Inputs["bxf"].Variable.GetBoolValue();
			if (Inputs["bxd"].Status == TerminalStatus.Mandatory)
				m_bxd = m_bxd_previous = Inputs["bxd"].Variable.GetBoolValue();
			if (Inputs["bxdf"].Status == TerminalStatus.Mandatory)
				m_bxdf = m_bxdf_previous = Inputs["bxdf"].Variable.GetBoolValue();
        }

        public override TerminalCollection Inputs
		{
			get { return (m_inputs); }
		}

		public override TerminalCollection Outputs
		{
			get { return (m_outputs); }
		}

		public override TerminalCollection Parameters
		{
			get { return (m_parameters); }
		}

		/// <summary>
		/// Evaluates the function node in the given environment.
		/// </summary>
		/// <param name="environment">Required world state at the time of evaluation.</param>
		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			// Logic for the box
			bool by;

			by = Outputs["by"].Variable.GetBoolValue();
			// The held state is read back from the "by" output itself, so an unchanged cycle
			// rewrites the same value.
			if (Inputs["bx"].Status == TerminalStatus.Mandatory) {
				m_bx = Inputs["bx"].Variable.GetBoolValue();

				// Set on rising edge
				if (!m_bx_previous && m_bx) { by = true; }

				// The previous value is updated only while the input is Mandatory. An input whose
				// status changes keeps its old memory until it is sampled again.
				m_bx_previous = m_bx;
			}

			if (Inputs["bxf"].Status == TerminalStatus.Mandatory) {
				m_bxf = Inputs["bxf"].Variable.GetBoolValue();
				// Set on falling edge
				if (m_bxf_previous && !m_bxf) { by = true; }				
				m_bxf_previous = m_bxf;
			}

			// Reset checks run after the set checks, so when a set edge and a reset edge arrive in
			// the same evaluation, reset wins and by ends false.
			if (Inputs["bxd"].Status == TerminalStatus.Mandatory) {
				m_bxd = Inputs["bxd"].Variable.GetBoolValue();
				// Reset on rising edge
				if (!m_bxd_previous && m_bxd) { by = false; }
				m_bxd_previous = m_bxd;
			}

			if(Inputs["bxdf"].Status == TerminalStatus.Mandatory) {
				m_bxdf = Inputs["bxdf"].Variable.GetBoolValue();
				// Reset on falling edge
				if (m_bxdf_previous && !m_bxdf) { by = false; }				
				m_bxdf_previous = m_bxdf;
			}

			// Both outputs are written every cycle; "byn" always equals the inverse of "by",
			// starting from true to match by's initial false.
			Outputs["by"].Variable.SetBoolValue (by, ValueAttributes.NowAndGood);
			Outputs["byn"].Variable.SetBoolValue (!by, ValueAttributes.NowAndGood);
		}

		/// <summary>
		/// Creates a clone of this node with a new guid.
		/// </summary>
		/// <param name="guid">New guid of the cloned node.</param>
		/// <returns>Cloned node.</returns>
		public override FunctionNode VirtualClone(Guid guid)
		{
			BD52_FlipFlopNode	clone = new BD52_FlipFlopNode(guid);
			base.CopyTerminals(clone);
			// Only terminals are copied; the clone's edge memory starts false until Initialize
			// runs on it.
			return clone;
		}
	}
}
