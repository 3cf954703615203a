/*
 * Generates setpoints from a schedule: the block has no inputs, a hidden TPG parameter, a numeric
 * output y, a boolean output by and a hidden boolean byn that is the inverse of by. When the UTC
 * second has changed since the last Evaluate call, the local time is pushed into the TPG variable,
 * and its double and bool values are copied to the outputs, marked NowAndGood.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
	/// <summary>
	/// Block that uses schedules to generate setpoints.
	/// </summary>
	public class T10_TPGNode : FunctionNode
	{
		#region Constructors

		/// <summary>
		/// Create Node with a specific ID.
		/// </summary>
		/// <param name="guid"></param>
		public T10_TPGNode(Guid guid)
			: base(guid)
		{
			// Builds the terminal collections here because the Inputs, Outputs and Parameters
			// properties only return the fields set by CreateTerminals.
			CreateTerminals();
		}

		/// <summary>
		/// Create Node.
		/// </summary>
		public T10_TPGNode()
			: this(Guid.Empty)
		{
		}

		void CreateTerminals()
		{
			m_inputs = new TerminalCollection();
			m_outputs = new TerminalCollection();

			DoubleVariable vbphase = new DoubleVariable("y", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", vbphase, IVariable.CreateVariable(vbphase, "y_man_val"), TerminalStatus.Visible, TerminalPresence.Optional, typeof(DoubleVariable))));

			BoolVariable boil_enable = new BoolVariable("by", "", false, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by", boil_enable, IVariable.CreateVariable(boil_enable, "by_man_val"), TerminalStatus.Visible, TerminalPresence.Optional, typeof(BoolVariable))));

			// byn starts true while by starts false, so the pair already matches the inversion
			// that Evaluate applies.
			BoolVariable sol_enable = new BoolVariable("byn", "", true, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "byn", sol_enable, IVariable.CreateVariable(sol_enable, "byn_man_val"), TerminalStatus.Hidden, TerminalPresence.Optional, typeof(BoolVariable))));

			m_parameters = new TerminalCollection();
			// 100 is outside the 0 to 59 range of DateTime.Second, so the first Evaluate call
			// never matches and always refreshes the outputs.
			m_last_second = 100;
			TPGVariable tpg = new TPGVariable("TPG", "", null, this);
			Parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "TPG", tpg, IVariable.CreateVariable(tpg, "TPG_default"), TerminalStatus.Hidden, TerminalPresence.Simple, typeof(TPGVariable))));
		}

		#endregion

		#region Block Behavior

		int m_last_second = 100;
		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}

		public override TerminalCollection Inputs
		{
			get { return m_inputs; }
		}
		private TerminalCollection m_inputs;

		public override TerminalCollection Outputs
		{
			get { return m_outputs; }
		}
		private TerminalCollection m_outputs;

		public override TerminalCollection Parameters
		{
			get { return m_parameters; }
		}
		private TerminalCollection m_parameters;

		public override void Evaluate(Environment environment)
		{
			DateTime now = DateTime.UtcNow;
			// Repeated calls within the same UTC second leave the outputs unchanged.
			if (m_last_second != now.Second)
			{
				bool is_daylight_saving;
				m_last_second = now.Second;
				((TPGVariable)Parameters["TPG"].Variable).SetCurrentValues(environment.TimeTransformations.GetLocalTime(now, out is_daylight_saving));
				Outputs["y"].Variable.SetDoubleValue(Parameters["TPG"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
				bool sptValue = Parameters["TPG"].Variable.GetBoolValue();
				Outputs["by"].Variable.SetBoolValue(sptValue, ValueAttributes.NowAndGood);
				Outputs["byn"].Variable.SetBoolValue(!sptValue, ValueAttributes.NowAndGood);
			}
		}

		#endregion

		/// <summary>
		/// Do not permit the block to be placed in new KS.
		/// </summary>
		/// <returns></returns>
		public override bool IsObsoleteNode()
		{
			return true;
		}

		/// <summary>
		/// The clone gets its own terminals from its constructor before CopyTerminals is applied to
		/// it.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			T10_TPGNode cloned = new T10_TPGNode(guid);
			CopyTerminals(cloned);
			return cloned;
		}

	}
}
