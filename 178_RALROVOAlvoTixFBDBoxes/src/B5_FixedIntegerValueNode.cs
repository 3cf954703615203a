/*
 * Provides a function-block node with no inputs that publishes a constant 64-bit integer. On every
 * evaluation it copies the value held in its optional parameter terminal "val" to its output
 * terminal "y". The constructor builds the terminal collections once, and the overridden
 * properties expose them to the engine. Cloning rebuilds the collections for the new instance
 * before CopyTerminals runs.
 */
using System;

using RALROVO.AlvoTix.FBDBoxes;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;


namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B5_FixedIntegerValueNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;


		private void CreateTerminals()
		{

			//////////
			// INPUTS
			m_inputs = new TerminalCollection();


			///////////
			// OUTPUTS
			m_outputs = new TerminalCollection();
			// The output starts at 0 and is created with status Connected, unlike the parameter
			// below, which is NotConnected.
			Int64Variable var_y = new Int64Variable("y", "", 0, this);
			m_outputs.AddTerminal( new OutputTerminal( TerminalParameters.CreateParameters(
				this, "y", var_y,
				IVariable.CreateVariable(var_y, "y_man_val"),
				TerminalStatus.Connected,
				TerminalPresence.Optional,
				typeof (Int64Variable)
				)));


			/////////////
			// PARAMETERS

			m_parameters = new TerminalCollection();
			// This variable holds the constant. It starts at 0, so a node whose val was never
			// changed outputs 0.
			Int64Variable var_val = new Int64Variable("val", "", 0, this);
			m_parameters.AddTerminal( new ParameterTerminal( TerminalParameters.CreateParameters(
				this, "val", var_val,
				IVariable.CreateVariable(var_val, "val_default"),
				TerminalStatus.NotConnected,
				TerminalPresence.Optional,
				typeof (Int64Variable)
				)));
		}
		public B5_FixedIntegerValueNode( Guid guid ) : base ( guid )
		{
			CreateTerminals();
		}
		public B5_FixedIntegerValueNode() : this( Guid.Empty )
		{
		}

		public override void Initialize( Environment environment, InitializationReason reason )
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



		public override void Evaluate( Environment environment )
		{
			// The copy runs on each evaluation rather than once in Initialize, which is empty, so
			// a new value in val reaches y on the next evaluation.
			Outputs["y"].Variable.SetInt64Value( Parameters["val"].Variable.GetInt64Value(), ValueAttributes.NowAndGood );

		}



		public override FunctionNode VirtualClone( Guid guid )
		{
			// The new node gets its own terminal collections from the constructor. CopyTerminals,
			// from the base class, then runs against that clone.
			B5_FixedIntegerValueNode clone = new B5_FixedIntegerValueNode(guid);
			CopyTerminals( clone );

			return clone;
		}
	}

}
