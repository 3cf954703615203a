/*
 * Implements a function block with no inputs whose only output, y, repeats its parameter val on
 * each evaluation. The constructor builds the terminal collections once through CreateTerminals,
 * and the Inputs, Outputs and Parameters properties hand those same collections to the engine.
 * Evaluate looks up val and y by name and writes val to y with NowAndGood attributes. VirtualClone
 * builds a fresh node, which creates its own terminals, and then has the base class copy terminal
 * settings into it.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Summary description for B1_FixedAnalogueValueNode.
	/// </summary>
	public class B1_FixedAnalogueValueNode : FunctionNode
	{
		#region Input/Output/Parameter terminals

		/// <summary>
		/// These are filled once in CreateTerminals and returned as they are by the matching
		/// properties; the input collection stays empty because the value comes only from the
		/// parameter.
		/// </summary>
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

		/// <summary>
		/// Create all terminals
		/// </summary>
		private void CreateTerminals()
		{
			// inputs
			
			this.m_inputs = new TerminalCollection();

			// outputs
			this.m_outputs = new TerminalCollection();

			// One DoubleVariable serves as the output value and, through CreateVariable, as the
			// manual-value variable named y_man_val.
			DoubleVariable y = new DoubleVariable("y", "", 0, this);
			this.m_outputs.AddTerminal(
                new OutputTerminal(TerminalParameters.CreateParameters(this, "y",
				y,
				IVariable.CreateVariable(y, "y_man_val"),
				TerminalStatus.VALID, TerminalPresence.REQUIRED_IMMEDIATE_ACTIVATION,
				new Type[]{typeof(DoubleVariable)})));

			// parameters
			this.m_parameters = new TerminalCollection();

			// val starts at 0, and its terminal accepts a DoubleVariable or an Int64Variable; its
			// status starts UNDEFINED, while the output starts VALID.
			DoubleVariable val = new DoubleVariable("val", "", 0, this);
			this.m_parameters.AddTerminal(
                new ParameterTerminal(TerminalParameters.CreateParameters(this, "val",
				val,
				IVariable.CreateVariable(val, "val_default"),
				TerminalStatus.UNDEFINED, TerminalPresence.REQUIRED_IMMEDIATE_ACTIVATION,
				new Type[]{typeof(DoubleVariable), typeof(Int64Variable)})));
		}

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="guid"></param>
		public B1_FixedAnalogueValueNode(Guid guid)
			: base(guid)
		{
			// Terminals must exist before the engine reads Inputs, Outputs or Parameters, so they
			// are built here; the void constructor also ends up here, with Guid.Empty.
			this.CreateTerminals();
		}

		/// <summary>
		/// Void constructor
		/// </summary>
		public B1_FixedAnalogueValueNode()
			: this(Guid.Empty)
		{
		}

		#region Evaluation engine interface implementation

		/// <summary>
		/// Nothing to initialize
		/// </summary>
		/// <param name="environment">Environment</param>
		/// <param name="reason">Initialization reason</param>
		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}

		/// <summary>
		/// Inputs
		/// </summary>
		public override TerminalCollection Inputs
		{
			get
			{
				return this.m_inputs;
			}
		}

		/// <summary>
		/// Outputs
		/// </summary>
		public override TerminalCollection Outputs
		{
			get
			{
				return this.m_outputs;
			}
		}

		/// <summary>
		/// Parameters
		/// </summary>
		public override TerminalCollection Parameters
		{
			get
			{
				return this.m_parameters;
			}
		}

		/// <summary>
		/// Fixed analogue value
		/// </summary>
		/// <param name="environment">Environment</param>
		public override void Evaluate(Environment environment)
		{
			// Both lookups are by terminal name, so renaming y or val in CreateTerminals must be
			// matched here. For example, val set to 12.5 yields y = 12.5 on every evaluation.
			this.Outputs["y"].Variable.SetDoubleValue(
				this.Parameters["val"].Variable.GetDoubleValue(),
				ValueAttributes.NowAndGood);
		}


		#endregion


		/// <summary>
		/// Make clone of the object;
		/// </summary>
		/// <returns>Cloned object</returns>
		public override FunctionNode VirtualClone(Guid guid)
		{
			// The constructor already builds the clone's terminals, so CopyTerminals works on a
			// fully built node.
			B1_FixedAnalogueValueNode return_value=new B1_FixedAnalogueValueNode(guid);

			base.CopyTerminals(return_value);			
			return return_value;
		}

	}
}
