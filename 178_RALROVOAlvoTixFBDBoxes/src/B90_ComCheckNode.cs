/*
 * Reports the quality of whatever value is wired to input x: each evaluation reads x's attributes,
 * ignores the value itself, and sets bquality and bcommerror from two bits of the quality code.
 * Nothing is kept between evaluations, so Initialize has nothing to do.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B90_ComCheckNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

		private void CreateTerminals()
		{
			m_inputs = new TerminalCollection();

			
			DoubleVariable x = new DoubleVariable("x", "", 0, this);                        
			// x accepts double, integer, boolean, string, TPG and date-time variables, since only
			// its attributes are read.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(x, "x_default"), TerminalStatus.Required, TerminalPresence.Permitted, typeof(DoubleVariable), typeof(Int64Variable), typeof(BoolVariable), typeof(StringVariable), typeof(TPGVariable), typeof(DateTimeVariable))));


			m_outputs = new TerminalCollection();

			// Before the first evaluation bquality reads true and bcommerror false.
			BoolVariable bquality = new BoolVariable("bquality", "", true, this);                        
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bquality", bquality, IVariable.CreateVariable(bquality, "bquality_man_val"), TerminalStatus.Required, TerminalPresence.Defined, typeof(BoolVariable))));
			BoolVariable bcommerror = new BoolVariable("bcommerror", "", false, this);                        
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bcommerror", bcommerror, IVariable.CreateVariable(bcommerror, "bcommerror_man_val"), TerminalStatus.Required, TerminalPresence.Defined, typeof(BoolVariable))));
		
			m_parameters = new TerminalCollection();
		}

		public B90_ComCheckNode(Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}

		public B90_ComCheckNode()
			: this(Guid.Empty)
		{
		}

		public override void Initialize(Environment environment, InitializationReason reason)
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

		public override void Evaluate(Environment environment)
		{
			ValueAttributes attr;
			Inputs["x"].Variable.GetValue(out attr);
			// Quality is cast to int so its flags can be tested bitwise.
			int q = (int) attr.RuntimeAttributes.Quality;
			// Bit values 1 and 32 are tested independently; for example quality 33 sets both
			// outputs true and quality 0 sets both false.
			bool isGood = (q & 1) > 0;
			bool isBad = (q & 32) > 0;
			// Both flags are written with NowAndGood whatever quality bits x carries, so the
			// outputs' own attributes never follow the input's.
			Outputs["bquality"].Variable.SetBoolValue(isGood, ValueAttributes.NowAndGood);
			Outputs["bcommerror"].Variable.SetBoolValue(isBad, ValueAttributes.NowAndGood);
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
			B90_ComCheckNode newObj = new B90_ComCheckNode(guid);
			CopyTerminals(newObj);
			return newObj;
		}
	}
}
