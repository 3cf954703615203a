/*
 * Boolean inverter with a complementary output: by receives the negation of bx and byn receives bx
 * unchanged. When bx's status is not Required, Evaluate writes by true and byn false, the same
 * result as a false input. No state is kept, so Initialize is empty.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class BD2_NOTNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

		private void CreateTerminals()
		{
			m_inputs = new TerminalCollection();

			BoolVariable bx = new BoolVariable("bx", "", false, this);                        
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bx", null, IVariable.CreateVariable(bx, "bx_default"), TerminalStatus.Required, TerminalPresence.Defined, typeof(BoolVariable))));


			m_outputs = new TerminalCollection();

			BoolVariable by = new BoolVariable("by", "", false, this);                        
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by", by, IVariable.CreateVariable(by, "by_man_val"), TerminalStatus.Required, TerminalPresence.Defined, typeof(BoolVariable))));
			// byn starts true and by false, the reverse of what Evaluate writes for a false or
			// absent bx, until the first evaluation overwrites both; by is Required while byn is
			// Optional.
			BoolVariable byn = new BoolVariable("byn", "", true, this);                        
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "byn", byn, IVariable.CreateVariable(byn, "byn_man_val"), TerminalStatus.Optional, TerminalPresence.Defined, typeof(BoolVariable))));

			m_parameters = new TerminalCollection();
		}

		public BD2_NOTNode(Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}

		public BD2_NOTNode()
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
			// bx is read only when its status is Required; otherwise its default is ignored and
			// fixed values are written.
			if (Inputs["bx"].Status == TerminalStatus.Required)
			{
				bool b = Inputs["bx"].Variable.GetBoolValue();
				// Example: bx true gives by false and byn true.
				Outputs["by"].Variable.SetBoolValue(!b, ValueAttributes.NowAndGood);
				Outputs["byn"].Variable.SetBoolValue(b, ValueAttributes.NowAndGood);
			}
			else
			{
				Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			}
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
			// A fresh node with its own terminals is built before CopyTerminals is applied to it.
			BD2_NOTNode newObj = new BD2_NOTNode(guid);
			CopyTerminals(newObj);
			return newObj;
		}
	}
}
