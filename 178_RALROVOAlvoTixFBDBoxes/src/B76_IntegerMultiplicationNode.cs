using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Multiplies input x by parameter A, writes the product to y, and sets bs and bsn as
	/// complementary sign flags.
	/// </summary>
	public class B76_IntegerMultiplicationNode : RALROVO.EvaluationEngine.FBD.FunctionNode
	{
		#region *** Fields ***

		RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_inputs;
		RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_outputs;
		RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_parameters;

		#endregion *** Fields ***

		#region Create function block requierd fields

		/// <summary>
		/// Create the function block required fields
		/// </summary>
		void CreateTerminals()
		{
			this.m_inputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
			RALROVO.EvaluationEngine.FBD.Variables.Int64Variable temp64 = new RALROVO.EvaluationEngine.FBD.Variables.Int64Variable("x", "", 0, this);

			this.m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "x",
				null,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(temp64, "x_default"),
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Secure, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Batchable,
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));

			this.m_outputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
			
			temp64 = new RALROVO.EvaluationEngine.FBD.Variables.Int64Variable("y", "", 0, this);
			this.m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "y",
				temp64,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(temp64, "y_man_val"),
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Secure, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Mandatory,
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));

			// The defaults (bs true, bsn false) match the flags Evaluate produces for the initial
			// product of 0.
			RALROVO.EvaluationEngine.FBD.Variables.BoolVariable tempb = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("bs", "", true, this);
			this.m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "bs",
				tempb,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(tempb, "bs_man_val"),
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Insecure, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Mandatory,
				typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable))));

			tempb = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("bsn", "", false, this);
			this.m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "bsn",
				tempb,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(tempb, "bsn_man_val"),
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Insecure, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Mandatory,
				typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable))));

			this.m_parameters = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();

			// A defaults to 1, so until it is configured, y simply passes x through.
			temp64 = new RALROVO.EvaluationEngine.FBD.Variables.Int64Variable("A", "", 1, this);
			this.m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "A",
				temp64,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(temp64, "A_default"),
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Secure, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Mandatory,
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));
		}

		#endregion Create function block requierd fields

		#region Constructors

		public B76_IntegerMultiplicationNode(Guid guid) 
			: base(guid)
		{
			this.CreateTerminals();
		}

		public B76_IntegerMultiplicationNode() : this(System.Guid.Empty)
		{
		}


		#endregion Construktörer

		#region Public Methods

		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, RALROVO.EvaluationEngine.FBD.InitializationReason reason) {}

		#endregion public Methods
		#region Public Accessors

		/// <summary>
		/// Get the input terminals of the function block
		/// </summary>
		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Inputs
		{
			get { return this.m_inputs; }
		}

		/// <summary>
		/// Get the output terminals of the function block
		/// </summary>
		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Outputs
		{
			get { return this.m_outputs; }
		}

		/// <summary>
		/// Get the process parameters of the function block
		/// </summary>
		public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Parameters
		{
			get { return this.m_parameters; }
		}


		#endregion Public Accessors

		#region Evaluate Function Block Output

		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			// The product uses the default unchecked context, so an overflow wraps around instead
			// of throwing. For example, long.MaxValue * 2 gives -2, and the flags then report a
			// negative value.
			long temp = this.Inputs["x"].Variable.GetInt64Value() * this.Parameters["A"].Variable.GetInt64Value();
			// y is written before the flags, and both flags are derived from the same temp value,
			// so all three outputs agree within one evaluation.
			this.Outputs["y"].Variable.SetInt64Value(temp, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
			// Zero counts as non-negative, so x = 0 or A = 0 sets bs true and bsn false.
			if (temp >= 0L)
			{
				// bs and bsn are always written as a pair with opposite values, so exactly one of
				// them is true after each evaluation.
				this.Outputs["bs"].Variable.SetBoolValue(true, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
				this.Outputs["bsn"].Variable.SetBoolValue(false, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
			}
			else
			{
				this.Outputs["bs"].Variable.SetBoolValue(false, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
				this.Outputs["bsn"].Variable.SetBoolValue(true, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
			}
		}


		#endregion Evaluate Function Block Output

 		#region *** Public and virtual methods ***

		/// <summary>
		/// Make a new function block object that is a clone of this one
		/// The Guid is also passed to the new object; if it is Guid.Empty, a
		/// new Guid is generated
		/// The caller can determine if the resulting function block is a new
		/// object or a reincarnation of this object as a reissue, by comparing
		/// the GUID of the cloned result to the input Guid ovject (new object)
		/// or Guid.Empty (same original guid).
		/// 
		/// The cloned results generated by this methos are generally used
		/// by the Designer to copy function Blocks and the XmlExportImport
		/// system to create node structures in the Evaluation Engine
		/// </summary>
		/// <param name="guid">The Guid for he new function node</param>
		/// <returns>A new FunctionNode</returns>
		public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid)
		{
			// The constructor recreates x, y, bs, bsn and A with their defaults, and CopyTerminals
			// then carries over this block's terminal state, including A.
			B76_IntegerMultiplicationNode newFunction = new B76_IntegerMultiplicationNode(guid);

			this.CopyTerminals(newFunction);
			return newFunction;
		}


		#endregion *** Public and virtual methods ***
	}
}
