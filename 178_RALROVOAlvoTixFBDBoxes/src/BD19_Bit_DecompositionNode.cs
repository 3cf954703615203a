/*
 * Implements a bit decomposition block that splits the absolute value of a 64-bit integer input x
 * into bits on outputs by1–by64, with bs reporting whether x was non-negative. Evaluate depends
 * only on the current input. When x's terminal is not Good, it forces bs true and every bit output
 * false. The block has no settings of its own, so cloning only needs to copy the terminals.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class BD19_Bit_DecompositionNode : FunctionNode
	{

		#region Private members
		private void CreateTerminals()
		{
			TerminalStatus status = TerminalStatus.Good;

			//input terminals
			m_inputs = new TerminalCollection();
			status = TerminalStatus.Good;
			Int64Variable x = new Int64Variable("x", "", 0, this);
			m_inputs.AddTerminal(new InputTerminal(
				                     TerminalParameters.CreateParameters(this, x.Name,
					                                                         null, IVariable.CreateVariable(x, x.Name + "_default"),
					                                                         status, TerminalPresence.Optional, typeof(Int64Variable))));

			//output terminals
			m_outputs = new TerminalCollection();
			status = TerminalStatus.Good;
			// by1 and by2 are created with Good status and by3–by64 with Bad, because status
			// switches at i == 3 and stays there for the rest of the loop.
			for(int i = 1; i <= 64; i++)
			{
				if(i == 3)
				{
					status = TerminalStatus.Bad;
				}
				BoolVariable by = new BoolVariable("by" + i.ToString(), "", false, this);
				m_outputs.AddTerminal(new OutputTerminal(
					                      TerminalParameters.CreateParameters(this, by.Name, by, IVariable.CreateVariable(by, by.Name + "_man_val"), 
						                                                          status, TerminalPresence.Optional, typeof(BoolVariable))));
			}
			BoolVariable bs = new BoolVariable("bs", "", false, this);
			m_outputs.AddTerminal(new OutputTerminal(
				                      TerminalParameters.CreateParameters(this, bs.Name, bs, IVariable.CreateVariable(bs, bs.Name + "_man_val"), 
					                                                          TerminalStatus.Bad, TerminalPresence.Optional, typeof(BoolVariable))));

			//parameter terminals
			m_parameters = new TerminalCollection();

		}
		#endregion
		#region Constructors
		///<summary>
		///Initializes a new instance of the <see cref="BD19_Bit_DecompositionNode"/> class.
		///</summary>
		public BD19_Bit_DecompositionNode(Guid guid)
			:base(guid)
		{
			CreateTerminals();
		}
		#region Public members
		public BD19_Bit_DecompositionNode()
			:this(Guid.Empty)
		{
		}
		#endregion
		#endregion
		#region IFunctionNode methods
		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}
		#endregion
		#region IFunctionNodeInputsProvider and IFunctionNodeOutputsProvider implementation

		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;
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
		#endregion
		#region IFunctionNode methods
		public override void Evaluate(Environment environment)
		{
			if(Inputs["x"].Status == TerminalStatus.Good)
			{
				// Example: x = -5 gives bs = false and the bits of 5, so by1 and by3 are true and
				// all others false; x = 6 gives bs = true with by2 and by3 true.
				Int64 x = Inputs["x"].Variable.GetInt64Value();
				if (x < 0)
				{
					// Int64.MinValue has no positive counterpart and stays as it is.
					x = unchecked(-x);
					Outputs["bs"].Variable.SetBoolValue(false,
                        ValueAttributes.NowAndGood);
				}
				else
				{
					Outputs["bs"].Variable.SetBoolValue(true,
                        ValueAttributes.NowAndGood);
				}
				// Bit i-1 drives byi. A non-negative value never has the sign bit set, and for
				// Int64.MinValue the masked value is itself negative and fails the > 0 test. As a
				// result, by64 always ends up false, and Int64.MinValue leaves every bit output
				// false.
				for(int i = 1; i <= 64; i++)
				{
					Outputs["by" + i.ToString()].Variable.SetBoolValue(
						((((long)x & ((long)1 << (i - 1))) > 0)), 
                        ValueAttributes.NowAndGood);
				}
			}
			else
			{
				// A non-Good input is treated like zero, giving bs true and all 64 bit outputs
				// false.
				Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				for(int i = 1; i <= 64; i++)
				{
					Outputs["by" + i.ToString()].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
				}
			}
		}
		#endregion

		/// <summary>
		/// Copying terminals is enough here, since the block keeps no other state.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			BD19_Bit_DecompositionNode clone = new BD19_Bit_DecompositionNode(guid);
			CopyTerminals(clone);
			return clone;
		}
	}
}
