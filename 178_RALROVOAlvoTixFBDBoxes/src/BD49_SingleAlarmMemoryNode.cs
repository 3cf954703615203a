/*
 * Implements a single-alarm memory function block. The alarm input bx sets a latched memory, a
 * rising edge on brst clears it, and a rising edge on backn marks it acknowledged. Evaluate reads
 * the alr_status word first, because its bits 1 and 2 act as acknowledge and reset requests
 * alongside the edge inputs. It then rewrites bits 256, 512 and 1024 with the alarm, acknowledge
 * and memory states. The latch and edge fields persist between Evaluate calls, and Initialize
 * clears the latches and seeds the previous-edge fields before evaluation starts.
 */
using System;
using System.Xml.Serialization;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class BD49_SingleAlarmMemoryNode : FunctionNode
	{
		#region BD49_SingleAlarmMemoryNode
		TerminalCollection m_inputs;
		TerminalCollection m_outputs;
		TerminalCollection m_parameters;

		/// <summary>
		/// Current and previous-cycle reset and acknowledge levels; Evaluate compares each pair to
		/// detect a false-to-true edge.
		/// </summary>
		bool mrst;
		bool mrst_prev;
		bool mackn;
		bool mackn_prev;

		/// <summary>
		/// Latched memory and acknowledge states that survive across Evaluate calls until a reset
		/// clears them.
		/// </summary>
		bool mbmem;
		bool mbac;

		void CreateTerminals()
		{
			m_inputs = new TerminalCollection();

			m_inputs.AddTerminal(
				new InputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"bx",
				null,
				IVariable.CreateVariable(new BoolVariable("bx", "", false, this), "bx_default"),
				TerminalStatus.CanConnect,
				TerminalPresence.AlwaysVisible,
				new Type[] { typeof(BoolVariable) })));

			m_inputs.AddTerminal(
				new InputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"brst",
				null,
				IVariable.CreateVariable(new BoolVariable("brst", "", false, this), "brst_default"),
				TerminalStatus.CanConnect,
				TerminalPresence.AutoVisible,
				new Type[] { typeof(BoolVariable) })));

			m_inputs.AddTerminal(
				new InputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"backn",
				null,
				IVariable.CreateVariable(new BoolVariable("backn", "", false, this), "backn_default"),
				TerminalStatus.CanConnect,
				TerminalPresence.AutoVisible,
				new Type[] { typeof(BoolVariable) })));

			m_outputs = new TerminalCollection();

			BoolVariable bac = new BoolVariable("bac", "", false, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"bac",
				bac,
				IVariable.CreateVariable(bac, "bac_man_val"),
				TerminalStatus.CanEdit,
				TerminalPresence.AutoVisible,
				new Type[] { typeof(BoolVariable) })));

			BoolVariable bmem = new BoolVariable("bmem", "", false, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"bmem",
				bmem,
				IVariable.CreateVariable(bmem, "bmem_man_val"),
				TerminalStatus.CanConnect,
				TerminalPresence.AutoVisible,
				new Type[] { typeof(BoolVariable) })));

			// Starts true so it matches the complement of bmem, which starts false; Evaluate keeps
			// it equal to !mbmem.
			BoolVariable bmemn = new BoolVariable("bmemn", "", true, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"bmemn",
				bmemn,
				IVariable.CreateVariable(bmemn, "bmemn_man_val"),
				TerminalStatus.CanEdit,
				TerminalPresence.AutoVisible,
				new Type[] { typeof(BoolVariable) })));

			m_parameters = new TerminalCollection();

			Terminal ter;
			ter = new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"alr_status",
				new AlarmStateVariable("alr_status", Guid.Empty, 0, this),
				IVariable.CreateVariable("alr_status_man_val", "", Guid.Empty, typeof(Int64), 0),
				TerminalStatus.CanEdit,
				TerminalPresence.AutoVisible,
				new Type[] { typeof(AlarmStateVariable) }));
			// Added to the outputs, where Evaluate looks it up by name; the parameters collection
			// stays empty.
			m_outputs.AddTerminal(ter);
			(ter as OutputTerminal).Essential = true;

			mrst = mrst_prev = false;
			mackn = mackn_prev = false;
			mbmem = mbac = false;
		}

		public BD49_SingleAlarmMemoryNode(Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}

		public BD49_SingleAlarmMemoryNode()
			: this(Guid.Empty)
		{
		}

		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
		{
			mbmem = mbac = false;
			// Seeding the previous value from the current input means a reset or acknowledge that
			// is already high at start is not taken as a rising edge.
			mrst_prev = mrst = Inputs["brst"].Variable.GetBoolValue();
			mackn_prev = mackn = Inputs["backn"].Variable.GetBoolValue();
		}

		/// <summary>
		/// Input terminals of this function node.
		/// </summary>
		/// <seealso cref="RALROVO.EvaluationEngine.FBD.FunctionNode.Inputs" />
		public override TerminalCollection Inputs
		{
			get { return m_inputs; }
		}

		/// <summary>
		/// Output terminals of this function node
		/// </summary>
		/// <seealso cref="RALROVO.EvaluationEngine.FBD.FunctionNode.Outputs" />
		public override TerminalCollection Outputs
		{
			get { return m_outputs; }
		}

		/// <summary>
		/// Parameters terminals of this function node.
		/// </summary>
		/// <seealso cref="RALROVO.EvaluationEngine.FBD.FunctionNode.Parameters" />
		public override TerminalCollection Parameters
		{
			get { return m_parameters; }
		}

		/// <summary>
		/// Do some processing, and set output value(s).
		/// This is the heart of a function block, since it's what does the actual work.
		/// </summary>
		/// <param name="environment">The environment for this object instance.</param>
		/// <seealso cref="RALROVO.EvaluationEngine.FBD.FunctionNode.Evaluate" />
		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			AlarmStateVariable alr_status =
				Outputs["alr_status"].Variable as AlarmStateVariable;

			// Read before any update because bits 1 and 2 of this word are acted on as acknowledge
			// and reset requests.
			Int64 ltemp = alr_status.GetInt64Value();

			bool bx = Inputs["bx"].Variable.GetBoolValue();
			if (bx == true)
			{
				mbmem = true;
			}

			mrst = Inputs["brst"].Variable.GetBoolValue();
			mackn = Inputs["backn"].Variable.GetBoolValue();

			// Reset clears memory and acknowledge only while bx is false, so an alarm that is
			// still present stays latched. The bit-2 test checks a level, not an edge, so it
			// clears on every cycle the bit is set and bx is false.
			if ((!mrst_prev && mrst) || ((ltemp & 2) == 2))
			{
				if (bx == false)
				{
					mbmem = false;
					mbac = false;
				}
			}

			// Acknowledge only sets while the alarm is active; an edge that arrives after bx has
			// dropped is ignored.
			if ((!mackn_prev && mackn) || ((ltemp & 1) == 1))
			{
				if (bx == true)
				{
					mbac = true;
				}
			}

			// Only the three state bits are replaced; other bits, including 1 and 2, are written
			// back as read. Example: ltemp 1 with bx true makes mbmem and mbac true, so
			// 1|256|512|1024 gives 1793.
			ltemp &= ~(256 | 512 | 1024);
			if (bx)
				ltemp |= 256;
			if (mbac)
				ltemp |= 512;
			if (mbmem)
				ltemp |= 1024;

			alr_status.ForceValue(ltemp, ValueAttributes.NowAndGood);

			// Updated after the edge tests; setting these earlier would make each edge test
			// compare equal values, so it would never fire.
			mrst_prev = mrst;
			mackn_prev = mackn;

			Outputs["bac"].Variable.SetBoolValue(mbac, ValueAttributes.NowAndGood);
			Outputs["bmem"].Variable.SetBoolValue(mbmem, ValueAttributes.NowAndGood);
			Outputs["bmemn"].Variable.SetBoolValue((!mbmem), ValueAttributes.NowAndGood);
		}

		/// <summary>
		/// Used to make copies of this function node.
		/// Overriden by classes derived from BuildingBlock.
		/// </summary>
		/// <param name="guid">The guid of the new instance</param>
		/// <returns>A new instance of this building block</returns>
		/// <seealso cref="BuildingBlock.Clone" />
		public override FunctionNode VirtualClone(Guid guid)
		{
			// The new node gets fresh terminals from its constructor and its latch fields start
			// false; CopyTerminals is then applied from this node to it.
			BD49_SingleAlarmMemoryNode newnode = new BD49_SingleAlarmMemoryNode(guid);
			CopyTerminals(newnode);
			return newnode;
		}
		#endregion
	}
}
