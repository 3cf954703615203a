/*
 * Turns an integer input into a threshold flag pair. Evaluate compares the magnitude of x with the
 * magnitude of the limit parameter and sets by when |x| reaches the limit, with byn set to its
 * negation. Initialize does nothing, so each evaluation depends only on the current input and
 * parameter.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B18_ID_TransferNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

      private void CreateTerminals()
      {
     		//-------------------- INPUSTS CREATION  --------------------
			m_inputs = new TerminalCollection();

			// Single input x, Used but created NotPresent, accepting only Int64Variable sources.
			Int64Variable x = new Int64Variable("x", "", 0, this);
			m_inputs.AddTerminal(
				new InputTerminal(
					TerminalParameters.CreateParameters(
						this,
						"x",
						null,
						IVariable.CreateVariable(x, "x_default"), 
						TerminalStatus.Used, 
						TerminalPresence.NotPresent,
						typeof(Int64Variable))));


			//-------------------- OUTPUTS CREATION  --------------------
			m_outputs = new TerminalCollection();

			// The initial outputs, by false and byn true, match the result for x = 0 under the
			// default limit of 1.
			BoolVariable bo = new BoolVariable("by", "", false, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"by",
				bo,
				IVariable.CreateVariable(bo, "by_man_val"), 
				TerminalStatus.Used, 
				TerminalPresence.Present,
				typeof(BoolVariable))));

			bo = new BoolVariable("byn", "", true, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"byn",
				bo,
				IVariable.CreateVariable(bo, "byn_man_val"), 
				TerminalStatus.NotUsed, 
				TerminalPresence.Present,
				typeof(BoolVariable))));
			
			//-------------------- PARAMETERS CREATION  --------------------
			m_parameters =  new TerminalCollection();

			// Defaults to 1, so by goes true for any nonzero x; only its absolute value is
			// compared, so -5 and 5 behave alike.
			Int64Variable l = new Int64Variable("limit", "", 1, this);
			m_parameters.AddTerminal(
				new ParameterTerminal(
				TerminalParameters.CreateParameters(
				this,
				"limit",
				l,
				IVariable.CreateVariable(l, "limit_default"),
				TerminalStatus.NotUsed,
				TerminalPresence.Present,
				typeof(DoubleVariable), typeof(Int64Variable))));

		} //createTerminals

		public B18_ID_TransferNode(Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		public B18_ID_TransferNode() : this(Guid.Empty)
		{
		}

		public override void Initialize(Environment environment,InitializationReason reason)
		{
			//not used
		}

		public override TerminalCollection Inputs
		{
			get { return m_inputs;}
		}

		public override TerminalCollection Outputs
		{
			get { return m_outputs;}
		}

		public override TerminalCollection Parameters
		{
			get { return m_parameters;}
		}

		public override void Evaluate(Environment environment)
		{
			bool state = false;
			// Example with limit 3: x = 2 gives 2 < 3 and by false; x = -3 gives 3 >= 3 and by
			// true. Math.Abs throws OverflowException for Int64.MinValue.
			if (System.Math.Abs(Inputs["x"].Variable.GetInt64Value()) < System.Math.Abs(Parameters["limit"].Variable.GetInt64Value())) 
			{
				state = false;
			}
			else
			{
				state = true;
			}
			Outputs["by"].Variable.SetBoolValue( state, ValueAttributes.NowAndGood);
			Outputs["byn"].Variable.SetBoolValue( !state, ValueAttributes.NowAndGood);
		}// Evaluate


		/// <summary>
		/// The new node starts with default terminals; base.CopyTerminals is then applied to it
		/// before it is returned.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			B18_ID_TransferNode clone = new B18_ID_TransferNode(guid);
			base.CopyTerminals(clone);			
			return clone;
		}
	}
}
