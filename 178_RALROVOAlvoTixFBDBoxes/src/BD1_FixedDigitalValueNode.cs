using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Outputs a constant boolean taken from the "val" parameter on "by" and its inverse on "byn".
	/// The node has no inputs.
	/// </summary>
	public class BD1_FixedDigitalValueNode : FunctionNode
	{
		private TerminalCollection	m_inputs;
		private TerminalCollection	m_outputs;
		private TerminalCollection	m_parameters;

		private void CreateTerminals ()
		{
			// The input collection stays empty but is still created, so Inputs never returns null.
			m_inputs = new TerminalCollection ();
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
					TerminalStatus.Optional, //Mandatory Optional
					TerminalPresence.Visible, //TerminalPresence
					typeof(BoolVariable))));

			// Parameter terminals
			m_parameters = new TerminalCollection ();
			// "val" defaults to false, which gives by false and byn true, matching the initial
			// output values.
			m_parameters.AddTerminal(new
					ParameterTerminal(TerminalParameters.CreateParameters(this,
					"val", new BoolVariable("val", "", false, this), "val_default", //Variable, Qualifier
					TerminalStatus.Optional, //Mandatory Optional
					TerminalPresence.Visible, //TerminalPresence
					typeof(BoolVariable))));
		}
		public BD1_FixedDigitalValueNode(Guid guid) : base (guid)
		{
			CreateTerminals ();
		}

        public BD1_FixedDigitalValueNode() : this(Guid.Empty) { }
        
		/// <summary>
		/// Is called when the box is executed for the first time (i.e. when you click the run button).
		/// </summary>
		/// <param name="environment">The variable environment used to evaluate the parent script.</param>
		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
		{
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
			bool	by = Parameters["val"].Variable.GetBoolValue();

            // The parameter is read on each evaluation, so a change to "val" appears on the next
            // cycle without reinitializing.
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
			BD1_FixedDigitalValueNode	clone = new BD1_FixedDigitalValueNode(guid);
			base.CopyTerminals(clone);
			return clone;
		}
	}
}
