using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes
{
/// <summary>
/// Sets "by" when the magnitude of "x" reaches the magnitude of "limit"; "byn" always carries the
/// inverse.
/// </summary>
public class B14_AD_TransferNode : FunctionNode
{
	private TerminalCollection	m_inputs;
	private TerminalCollection	m_outputs;
	private TerminalCollection	m_parameters;

	private void CreateTerminals ()
	{
		// Input terminals
		m_inputs = new TerminalCollection ();

		// "x" accepts either a double or an Int64 variable; both are read through GetDoubleValue
		// in Evaluate.
		m_inputs.AddTerminal(new
				InputTerminal(TerminalParameters.CreateParameters(this,
				"x", null, // Indipendent variable
				new DoubleVariable("x", "", 0, this), "x_default",
				TerminalStatus.Mandatory, //Mandatory Optional

				TerminalPresence.NotVisible, //TerminalPresence
				typeof(DoubleVariable), 
				typeof(Int64Variable))));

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
				TerminalStatus.Optional, //Mandatory Optional
				TerminalPresence.Visible, //TerminalPresence
				typeof(BoolVariable))));

		// Parameter terminals
		m_parameters = new TerminalCollection ();

		// The limit defaults to 0.5 and, like "x", may be given as a double or an Int64.
		m_parameters.AddTerminal(new
				ParameterTerminal(TerminalParameters.CreateParameters(this,
				"limit", new DoubleVariable("limit", "", 0.5, this), "limit_default", //Variable, Qualifier
				TerminalStatus.Optional, //Mandatory Optional
				TerminalPresence.Visible, //TerminalPresence
				typeof(DoubleVariable), 
				typeof(Int64Variable))));

	}
	public B14_AD_TransferNode(Guid guid) : base (guid)
	{
		CreateTerminals ();
	}

    public B14_AD_TransferNode() : this(Guid.Empty) { }

    public override void Initialize (RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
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
		bool	by = false;

		// Both sides are taken as absolute values, so a negative limit acts like its positive
		// counterpart. With limit 0.5, x = -0.7 gives by true and x = 0.49 gives by false.
		// Equality counts as reaching the limit, so x = 0.5 sets by.
		if ( System.Math.Abs(Inputs["x"].Variable.GetDoubleValue()) < System.Math.Abs(Parameters["limit"].Variable.GetDoubleValue()) ) { by = false; }
		else { by = true; }

		Outputs["by"].Variable.SetBoolValue  (by, ValueAttributes.NowAndGood);
		// The inverse is written on every evaluation, even though "byn" is optional, so the two
		// outputs never disagree after a cycle.
		Outputs["byn"].Variable.SetBoolValue (!by, ValueAttributes.NowAndGood);
	}

	/// <summary>
	/// Creates a clone of this node with a new guid.
	/// </summary>
	/// <param name="guid">New guid of the cloned node.</param>
	/// <returns>Cloned node.</returns>
	public override FunctionNode VirtualClone(Guid guid)
	{
		B14_AD_TransferNode	clone = new B14_AD_TransferNode(guid);
		// Terminal settings are copied from this node onto the clone; its terminals were already
		// built by the constructor.
		base.CopyTerminals(clone);
		return clone;
	}
}
}
