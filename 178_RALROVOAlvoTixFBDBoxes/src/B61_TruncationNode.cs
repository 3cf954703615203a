/*
 * Splits a number into its integer and fractional parts by truncating toward zero, and reports the
 * sign. The single compulsory input x accepts a double or a 64-bit integer and is read as a
 * double. Evaluate writes four outputs: ytrunc, yrest, and the complementary flags bs and bsn. The
 * node has no parameters and holds no state beyond its terminals, so Initialize does nothing and
 * each evaluation depends only on the current x.
 */
using System;

using RALROVO.AlvoTix.FBDBoxes;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;


namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B61_TruncationNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;



		private void CreateTerminals()
		{
			//////////
			// INPUTS
			m_inputs = new TerminalCollection();
			// The terminal is Compulsory and lists both DoubleVariable and Int64Variable as
			// accepted types. Evaluate always reads it through GetDoubleValue.
			DoubleVariable var_x = new DoubleVariable("x", "", 0, this);
			m_inputs.AddTerminal( new InputTerminal( TerminalParameters.CreateParameters(
				this, "x", null,
				IVariable.CreateVariable(var_x, "x_default"),
				TerminalStatus.Connected,
				TerminalPresence.Compulsory,
				typeof (DoubleVariable), typeof (Int64Variable)
				)));

			///////////
			// OUTPUTS
			m_outputs = new TerminalCollection();
			DoubleVariable var_yrest = new DoubleVariable("yrest", "", 0, this);
			m_outputs.AddTerminal( new OutputTerminal( TerminalParameters.CreateParameters(
				this, "yrest", var_yrest,
				IVariable.CreateVariable(var_yrest, "yrest_man_val"),
				TerminalStatus.NotConnected,
				TerminalPresence.Optional,
				typeof (DoubleVariable)
				)));

			DoubleVariable var_ytrunc = new DoubleVariable("ytrunc", "", 0, this);
			m_outputs.AddTerminal( new OutputTerminal( TerminalParameters.CreateParameters(
				this, "ytrunc", var_ytrunc,
				IVariable.CreateVariable(var_ytrunc, "ytrunc_man_val"),
				TerminalStatus.Connected,
				TerminalPresence.Optional,
				typeof (DoubleVariable)
				)));

			// bs starts true and bsn starts false, which matches what Evaluate produces for x = 0.
			BoolVariable var_bs = new BoolVariable("bs", "", true, this);
			m_outputs.AddTerminal( new OutputTerminal( TerminalParameters.CreateParameters(
				this, "bs", var_bs,
				IVariable.CreateVariable(var_bs, "bs_man_val"),
				TerminalStatus.NotConnected,
				TerminalPresence.Optional,
				typeof (BoolVariable)
				)));

			BoolVariable var_bsn = new BoolVariable("bsn", "", false, this);
			m_outputs.AddTerminal( new OutputTerminal( TerminalParameters.CreateParameters(
				this, "bsn", var_bsn,
				IVariable.CreateVariable(var_bsn, "bsn_man_val"),
				TerminalStatus.NotConnected,
				TerminalPresence.Optional,
				typeof (BoolVariable)
				)));

			/////////////
			// PARAMETERS

			m_parameters = new TerminalCollection();
		}
		public B61_TruncationNode( Guid guid ) : base ( guid )
		{
			CreateTerminals();
		}
		public B61_TruncationNode() : this( Guid.Empty )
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
			double x = Inputs["x"].Variable.GetDoubleValue();
			// Floor for non-negative values and Ceiling for negative ones both round toward zero,
			// so yrest keeps the sign of x and its magnitude stays below 1. Example: x = 3.25
			// gives ytrunc 3, yrest 0.25 and bs true. x = -2.7 gives ytrunc -2, yrest about -0.7,
			// bs false and bsn true.
			if(x>=0)
			{
				Outputs["ytrunc"].Variable.SetDoubleValue(Math.Floor(x), ValueAttributes.NowAndGood);
				Outputs["yrest"].Variable.SetDoubleValue(x-Math.Floor(x), ValueAttributes.NowAndGood);
				Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			}
			else
			{
				// A NaN input fails the x>=0 test and lands here. Ceiling of NaN is NaN, so both
				// numeric outputs become NaN and bsn is set true.
				Outputs["ytrunc"].Variable.SetDoubleValue(Math.Ceiling(x), ValueAttributes.NowAndGood);
				Outputs["yrest"].Variable.SetDoubleValue(x-Math.Ceiling(x), ValueAttributes.NowAndGood);
				Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
				Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			}
		}



		public override FunctionNode VirtualClone( Guid guid )
		{
			// The constructor creates fresh terminals for the clone before CopyTerminals is
			// applied to it.
			B61_TruncationNode clone = new B61_TruncationNode(guid);
			CopyTerminals( clone );

			return clone;
		}
	}

}
