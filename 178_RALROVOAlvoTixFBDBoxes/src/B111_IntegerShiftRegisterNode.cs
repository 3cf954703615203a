/*
 * Keeps a 24-slot history of the integer input x, pushing a new sample in at y1 whenever the bool
 * input br changes from false to true. CreateTerminals builds the terminals and the m_ymem buffer.
 * Initialize reloads that buffer from the current y outputs. Evaluate shifts the buffer on a br
 * rising edge, stamps shiftime and asks for a save. It then copies the buffer to y1..y24 on every
 * call, so the outputs hold their values between edges.
 */
using System;

using System.Runtime.InteropServices;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B111_IntegerShiftRegisterNode : FunctionNode
	{
		/// <summary>
		/// Sets both the number of yN outputs and the length of m_ymem; the shift loop in Evaluate
		/// hard-codes 23 as this value minus one.
		/// </summary>
		private const int max_n_of_outputs = 24;

        private TerminalCollection m_inputs, m_outputs, m_parameters;
		private BoolVariableMemory m_brmem;
		/// <summary>
		/// Slot i-1 backs output "y" + i, so index 0 holds the newest sample and index 23 the
		/// oldest.
		/// </summary>
		private long[] m_ymem;

        private void CreateTerminals()
		{
			TerminalStatus status = TerminalStatus.Required;
            m_inputs = new TerminalCollection();
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(new Int64Variable("x", "", 0, this), "x_default"), TerminalStatus.Required, TerminalPresence.Persistent, typeof(Int64Variable))));
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "br", null, IVariable.CreateVariable(new BoolVariable("br", "", false, this), "br_default"), TerminalStatus.Required, TerminalPresence.Persistent, typeof(BoolVariable))));

			m_outputs = new TerminalCollection();
			status = TerminalStatus.Required;
			for(int i = 1; i <= max_n_of_outputs; i++)
			{
				// Outputs y1 and y2 stay Required, and y3 through y24 become Optional.
				if (i == 3)
					status = TerminalStatus.Optional;
				Int64Variable y_variable = new Int64Variable("y"+i.ToString(), "", 0, this);
				m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y"+i.ToString(), y_variable, IVariable.CreateVariable(y_variable, "y"+i.ToString()+"_man_val"), status, TerminalPresence.Physical, typeof(Int64Variable))));
            }
			Int64Variable shiftime_variable = new Int64Variable("shiftime", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "shiftime", shiftime_variable, IVariable.CreateVariable(shiftime_variable, "shiftime_man_val"), TerminalStatus.Optional, TerminalPresence.Physical, typeof(Int64Variable))));

			m_parameters = new TerminalCollection();

            m_brmem = new BoolVariableMemory();
            m_ymem = new long[B111_IntegerShiftRegisterNode.max_n_of_outputs];
		}

		public B111_IntegerShiftRegisterNode(Guid guid) : base(guid)
		{
			CreateTerminals();
		}
		public B111_IntegerShiftRegisterNode() : this(Guid.Empty)
		{}


		public override void Initialize(Environment environment, InitializationReason reason)
		{
			// Seeds the edge memory with br's present value before any Evaluate runs.
			m_brmem.Initialize(Inputs["br"].Variable.GetBoolValue());
			for (int i = 1; i <= B111_IntegerShiftRegisterNode.max_n_of_outputs; i++)
			{
				OutputTerminal output = m_outputs["y" + i.ToString()] as OutputTerminal;
				// Skips any slot whose terminal lookup or variable is null, leaving that buffer
				// entry at its previous value.
				if (output != null && output.Variable != null)
					m_ymem[i - 1] = m_outputs["y" + i.ToString()].Variable.GetInt64Value();
			}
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
			m_brmem.Val = Inputs["br"].Variable.GetBoolValue();
			if (m_brmem.IsRisingEdge)
			{
				// Copies from the high end downward so each value is moved before it is
				// overwritten. For example, with [5, 7, ...] and x = 9 the buffer becomes [9, 5,
				// 7, ...], and the old y24 value is dropped.
				for (int i = 23; i >= 1; i--)
				{
					m_ymem[i] = m_ymem[i - 1];
				}
				m_ymem[0] = Inputs["x"].Variable.GetInt64Value();
                    
                TimeSpan span = environment.CurrentUtcTime - RuntimeValueAttributes.m_epoch_start;
				// Math.Round uses round-half-to-even by default, so 12.5 s elapsed gives 12 and
				// 13.5 gives 14.
				Outputs["shiftime"].Variable.SetInt64Value((long)Math.Round(span.TotalSeconds), ValueAttributes.NowAndGood);

				// Asks the environment to save the node after the register contents change.
				environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
			}

			// Runs on every evaluation, not only on edges, so the outputs are rewritten with the
			// buffered values each cycle.
			for (int i = 1; i <= B111_IntegerShiftRegisterNode.max_n_of_outputs; i++)
			{
				Outputs["y" + i.ToString()].Variable.SetInt64Value(m_ymem[i - 1], ValueAttributes.NowAndGood);
			}
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
            B111_IntegerShiftRegisterNode clone_node = new B111_IntegerShiftRegisterNode(guid);
			CopyTerminals(clone_node);
			return clone_node;
		}
    }
}
