/*
 * Packs up to 64 boolean inputs into one signed 64-bit integer, with an optional sign input. Input
 * bxN stands for bit N-1. Evaluate sets that bit only when the terminal is enabled and its value
 * is true. If bs is enabled and false, the total is negated. Output y is written on every
 * evaluation.
 */
namespace RALROVO.AlvoTix.FBDBoxes
{
	using System;
	using RALROVO.EvaluationEngine.FBD;
	using RALROVO.EvaluationEngine.FBD.Terminals;
	using RALROVO.EvaluationEngine.FBD.Variables;
	using Environment = RALROVO.EvaluationEngine.FBD.Environment;

	public class BD18_Bit_CompositionNode : FunctionNode
	{
		// Collections of inputs and outputs
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

		#region --------- CreateTerminals ---------

		private void CreateTerminals()
		{
			TerminalStatus status = TerminalStatus.Enabled;
			TerminalPresence presence = TerminalPresence.Optional;
			//
			// Inputs
			//
			m_inputs = new TerminalCollection();
			//---#1---
			status = TerminalStatus.Enabled;
			// The array has 65 slots and slot 0 is never used, so bx[c] lines up with the terminal
			// named "bx"+c.
			BoolVariable[] bx = new BoolVariable[65];
			for (int c=1; c<=64; c++)
			{
				// Status switches to Disabled at c == 3 and never switches back, so only bx1 and
				// bx2 start enabled.
				if (c == 3)
				{
					status = TerminalStatus.Disabled;
				}
				// Presence is set to Present on the first pass and never reset, so all 64 inputs
				// are Present rather than Optional.
				if (c == 1)
				{
					presence = TerminalPresence.Present;
				}
				bx[c] = new BoolVariable("bx"+c.ToString(), "", false, this);
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bx"+c.ToString(), null, IVariable.CreateVariable(bx[c], "bx"+c.ToString()+"_default"), status, presence, typeof(BoolVariable))));
			}
			//---#2---
			BoolVariable bs = new BoolVariable("bs", "", false, this);
			// bs starts Disabled, so by default the result is never negated.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bs", null, IVariable.CreateVariable(bs, "bs_default"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(BoolVariable))));

			//
			// Outputs
			//
			m_outputs = new TerminalCollection();

			//---#3---
			Int64Variable y = new Int64Variable("y", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", y, IVariable.CreateVariable(y, "y_man_val"), TerminalStatus.Enabled, TerminalPresence.Present, typeof(Int64Variable))));

			//
			// Parameters
			//
			m_parameters = new TerminalCollection();
		}

		#endregion

		#region --------- Constructors ---------

		public BD18_Bit_CompositionNode(Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		public BD18_Bit_CompositionNode() : this(Guid.Empty)
		{
		}

		#endregion

		#region --------- Initialize ---------

		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}

		#endregion

		#region --------- Terminals ---------

		public override TerminalCollection Inputs
		{
			get {return m_inputs;}
		}

		public override TerminalCollection Outputs
		{
			get { return m_outputs;}
		}

		public override TerminalCollection Parameters
		{
			get { return m_parameters; }
		}

		#endregion

		#region --------- Evaluate ---------

		public override void Evaluate(Environment environment)
		{
			long y = 0;

			for (int c=1; c<=64; c++)
			{
				if ((Inputs["bx"+c.ToString()].Status == TerminalStatus.Enabled) &&
					 Inputs["bx"+c.ToString()].Variable.GetBoolValue())
				{
					// Bits are added from bx1 upward. For example, bx1 and bx3 true give 1 + 4 =
					// 5. A true bx64 adds 1L << 63, which is long.MinValue, so the sum comes out
					// negative.
					y = y + (1L << c-1);
				}
			}

			// With the example above, bs enabled and false turns 5 into -5. When bs is true, or
			// disabled, y stays positive.
			if ((Inputs["bs"].Status == TerminalStatus.Enabled) &&
				 !Inputs["bs"].Variable.GetBoolValue())
			{
				y = -y;
			}

			Outputs["y"].Variable.SetInt64Value(y, ValueAttributes.NowAndGood);
		}

		#endregion

		/// <summary>
		/// Creates a new node with its own terminals under the given guid, then passes it to
		/// CopyTerminals.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			BD18_Bit_CompositionNode clone = new BD18_Bit_CompositionNode(guid);
			CopyTerminals(clone);
			return clone;
		}
	}
}
