using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Obsolete block that builds a signed 64-bit value on y from the boolean inputs bx1..bx64,
	/// with sign choosing the result's sign.
	/// </summary>
	public class BD16_BitCompositionNode : RALROVO.EvaluationEngine.FBD.FunctionNode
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
			RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus status = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Secure;
			RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence presense = RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Batchable;
			status = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Secure;

			// Index 0 is never filled, so each array index matches its terminal number bx1..bx64.
			RALROVO.EvaluationEngine.FBD.Variables.BoolVariable[] temp_bx = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable[65];
			for (int i = 1; i <= 64; i++)
			{
				// Only bx1 and bx2 keep Secure status; every input from bx3 on is created
				// Insecure.
				if (i == 3)
				{
					status = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Insecure;
				}
				// Presence is switched before the first terminal is added, so every bx input ends
				// up Mandatory.
				if (i == 1)
				{
					presense = RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Mandatory;
				}
				temp_bx[i] = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("bx" + i.ToString(), "", false, this);
				this.m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(
					RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "bx" + i.ToString(), 
					null, 
					RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(temp_bx[i], "bx" + i.ToString() + "_default"), 
					status, presense, typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable))));
			}
			// Sign is added after all bit inputs, so it is the 65th input terminal.
			RALROVO.EvaluationEngine.FBD.Variables.BoolVariable tempsign = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("sign", "", false, this);
			this.m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "sign",
				null,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(tempsign, "sign_default"),
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Insecure, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Mandatory,
				typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable))));
			this.m_outputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
			RALROVO.EvaluationEngine.FBD.Variables.Int64Variable temp = new RALROVO.EvaluationEngine.FBD.Variables.Int64Variable("y", "", 0, this);
			this.m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "y",
				temp,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(temp, "y_man_val"),
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Secure, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Mandatory,
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable))));
			// This block has no parameters, but the collection is still created so that Parameters
			// never returns null.
			this.m_parameters = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
		}

		#endregion Create function block requierd fields

		#region Constructors

		public BD16_BitCompositionNode(Guid guid) 
			: base(guid)
		{
			this.CreateTerminals();
		}

		public BD16_BitCompositionNode() : this(System.Guid.Empty)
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

		/// <summary>
		/// Bit input bxN sets bit N-1, so bx1 is the least significant bit. For example, bx1 and
		/// bx3 true give 5, and with sign secure and false, y is -5.
		/// </summary>
		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			long out_val = 0;

			for (int i = 1; i <= 64; i++)
			{
				// An input whose status is not Secure counts as 0, whatever its value.
				if (this.Inputs["bx" + i.ToString()].Status == RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Secure 
					&& this.Inputs["bx" + i.ToString()].Variable.GetBoolValue())
				{
					// For bx64 this adds 1L << 63, which is long.MinValue, so the sum is already
					// negative before sign is applied.
					out_val += 1L << (i - 1);
				}
			}

			// Only a secure false sign negates the result. A true sign, or one that is not Secure,
			// leaves the value positive.
			if (this.Inputs["sign"].Status == RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Secure 
				&& !this.Inputs["sign"].Variable.GetBoolValue())
			{
				// Negation is unchecked, so long.MinValue stays long.MinValue instead of throwing.
				out_val = -out_val;
			}

			this.Outputs["y"].Variable.SetInt64Value(out_val, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
		}


		#endregion Evaluate Function Block Output

 		#region *** Public and virtual methods ***

		public override bool IsObsoleteNode()
		{
			return true;
		}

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
			// The constructor builds fresh terminals, and CopyTerminals then copies this block's
			// terminal state onto them.
			BD16_BitCompositionNode newFunction = new BD16_BitCompositionNode(guid);

			this.CopyTerminals(newFunction);
			return newFunction;
		}


		#endregion *** Public and virtual methods ***
	}
}
