/*
 * Implements a boolean timer function block with three modes (on-delay, off-delay, and combined
 * on/off delay) selected by the Timer value. CreateTerminals builds a terminal collection per
 * mode, and the Inputs, Outputs and Parameters properties return the set for the current mode.
 * Initialize sets the starting output state. Each Evaluate call then reads "bx", starts or cancels
 * the delay periods on edges, switches "by"/"byn" once a period has elapsed, and reports the
 * remaining time on "Tres". Only the mode is persisted, through XML and node-state properties.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{

	public class BD8_to_BD10_TimerNode : FunctionNode
	{
		/// <summary>
		/// Each terminal object is added to every collection that needs it, so a value written in
		/// one mode is the same object seen in the others.
		/// </summary>
		private TerminalCollection m_inputs_ondelay;
		private TerminalCollection m_inputs_offdelay;
		private TerminalCollection m_inputs_onoffdelay;

		private TerminalCollection m_outputs_ondelay;
		private TerminalCollection m_outputs_offdelay;
		private TerminalCollection m_outputs_onoffdelay;

		private TerminalCollection m_parameters_ondelay;
		private TerminalCollection m_parameters_offdelay;
		private TerminalCollection m_parameters_onoffdelay;

		/// <summary>
		/// Holds the last read "bx" value; Evaluate relies on its IsRisingEdge and IsFallingEdge to
		/// start the delay periods.
		/// </summary>
		private BoolVariableMemory bx_;
		/// <summary>
		/// Simulation time at which the current on-delay or off-delay period began; it is only
		/// meaningful while the matching period flag is true.
		/// </summary>
		private double t_onstart;
		private double t_offstart;
		/// <summary>
		/// True while a delay is counting. Evaluate clears the on flag whenever "bx" is low and the
		/// off flag whenever it is high, so after Evaluate at most one of them is set.
		/// </summary>
		private bool m_ondelay_period;
		private bool m_offdelay_period;

		private TimerType m_timer;

		public enum TimerType
		{
			ondelay,
			offdelay,
			onoffdelay,
			ONDELAY = ondelay, OFFDELAY = offdelay, ONOFFDELAY = onoffdelay, // 179's names
		}
		/// <summary>
		/// Changing the mode swaps which terminal collections Inputs, Outputs and Parameters
		/// return, but it does not reset the running timer state.
		/// </summary>
		public TimerType Timer
		{
			get { return m_timer; }
			set { m_timer = value; }
		}

		#region CreateTerminals
		/// <summary>
		/// Builds the terminals for all three modes once. "bx", "by", "byn", "Tres" and
		/// "BignoreStartEdge" are shared by every mode. "Ton" exists only in the on-delay and
		/// combined sets, and "Toff" only in the off-delay and combined sets.
		/// </summary>
		private void CreateTerminals()
		{
			// =======inputs for ondelay==========
			m_inputs_ondelay = new TerminalCollection();
			m_inputs_offdelay = new TerminalCollection();
			m_inputs_onoffdelay = new TerminalCollection();
			Terminal t;
			BoolVariable vbx = new BoolVariable("bx", "", false, this);

			m_inputs_ondelay.AddTerminal(t = new InputTerminal(TerminalParameters.CreateParameters(this, "bx",
				null,
				IVariable.CreateVariable(vbx, "bx_default"),
				TerminalStatus.required, TerminalPresence.none, typeof(BoolVariable))));

			// Adds the same input terminal instance, not a copy, to the other two collections.
			m_inputs_offdelay.AddTerminal(t);
			m_inputs_onoffdelay.AddTerminal(t);

			// ======outputs for ondelay===========
			m_outputs_ondelay = new TerminalCollection();
			m_outputs_offdelay = new TerminalCollection();
			m_outputs_onoffdelay = new TerminalCollection();

			BoolVariable vby = new BoolVariable("by", "", false, this);
			string by_varname = "by";

			m_outputs_ondelay.AddTerminal(t = new OutputTerminal(TerminalParameters.CreateParameters(this, by_varname,
				vby,
				IVariable.CreateVariable(vby, "by_man_val"),
				TerminalStatus.required, TerminalPresence.optional, typeof(BoolVariable))));

			m_outputs_offdelay.AddTerminal(t);
			m_outputs_onoffdelay.AddTerminal(t);

			// "byn" starts true so that it is the complement of "by", which starts false.
			BoolVariable vbyn = new BoolVariable("byn", "", true, this);
			string byn_varname = "byn";

			m_outputs_ondelay.AddTerminal(t = new OutputTerminal(TerminalParameters.CreateParameters(this, byn_varname,
				vbyn,
				IVariable.CreateVariable(vbyn, "byn_man_val"),
				TerminalStatus.none, TerminalPresence.optional, typeof(BoolVariable))));

			m_outputs_offdelay.AddTerminal(t);
			m_outputs_onoffdelay.AddTerminal(t);

			DoubleVariable vTres = new DoubleVariable("Tres", "s", 0, this);
			string Tres_varname = "Tres";

			m_outputs_ondelay.AddTerminal(t = new OutputTerminal(TerminalParameters.CreateParameters(this, Tres_varname,
				vTres,
				IVariable.CreateVariable(vTres, "Tres_man_val"),
				TerminalStatus.none, TerminalPresence.optional, typeof(DoubleVariable))));

			m_outputs_offdelay.AddTerminal(t);
			m_outputs_onoffdelay.AddTerminal(t);

			// ====== parameters for ondelay ======
			m_parameters_ondelay = new TerminalCollection();
			m_parameters_offdelay = new TerminalCollection();
			m_parameters_onoffdelay = new TerminalCollection();

			DoubleVariable vToff = new DoubleVariable("Toff", "s", 0, this);
			string Toff_varname = "Toff";

			// Besides DoubleVariable, this delay parameter also lists Int64Variable as a type, and
			// it is read back with GetDoubleValue.
			m_parameters_offdelay.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this,
				Toff_varname,
				vToff,
				IVariable.CreateVariable(vToff, "Toff_default"),
				TerminalStatus.none, TerminalPresence.optional, typeof(DoubleVariable),
				typeof(Int64Variable))));

			m_parameters_onoffdelay.AddTerminal(t);

			DoubleVariable vTon = new DoubleVariable("Ton", "s", 0, this);
			string Ton_varname = "Ton";

			m_parameters_ondelay.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this,
				Ton_varname,
				vTon,
				IVariable.CreateVariable(vTon, "Ton_default"),
				TerminalStatus.none, TerminalPresence.optional, typeof(DoubleVariable),
				typeof(Int64Variable))));

			m_parameters_onoffdelay.AddTerminal(t);

			BoolVariable vBignoreStartEdge = new BoolVariable("BignoreStartEdge", "", 0, this);
			string DBignoreStartEdge_varname = "BignoreStartEdge";


			m_parameters_ondelay.AddTerminal(t = new ParameterTerminal(TerminalParameters.CreateParameters(this,
				DBignoreStartEdge_varname,
				vBignoreStartEdge,
				IVariable.CreateVariable(vBignoreStartEdge, "BignoreStartEdge_default"),
				TerminalStatus.none, TerminalPresence.optional, typeof(BoolVariable), typeof(BoolVariable))));
			m_parameters_offdelay.AddTerminal(t);
			m_parameters_onoffdelay.AddTerminal(t);

			// The node defaults to on-delay until ActivateSubfunction, LoadFromXML or the Timer
			// setter chooses another mode.
			m_timer = TimerType.ondelay;
			bx_ = new BoolVariableMemory();
			t_onstart = t_offstart = 0;
			m_ondelay_period = m_offdelay_period = false;
		}
		#endregion CreateTerminals

		public BD8_to_BD10_TimerNode(Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}

		public BD8_to_BD10_TimerNode()
			: this(Guid.Empty)
		{
		}

		/// <summary>
		/// Clears both delay periods and sets "by"/"byn" from the current "bx" and the mode,
		/// without waiting for an edge.
		/// </summary>
		public override void Initialize(Environment environment, InitializationReason reason)
		{
			bx_.Val = Inputs["bx"].Variable.GetBoolValue();
			t_onstart = t_offstart = 0;
			m_ondelay_period = m_offdelay_period = false;

			// The 'BignoreStartEdge' option was introduced because the original TimerNode didn't reset its timer when "bx" transitions low->low,so
			// it had to be reactivated by a high-low-high transition of "bx". The high-low transition isn't ever noted in Templet
			// Evaluation mode, since during the very first cycle (i.e. during evaluation) the TimerNode isn't yet initialized.
			// This had the effect that some timer delays seemed to be much longer than what their
			// parameters state.
			// Now a 'BignoreStartEdge' switch exists for 'TOF', 'TON' and 'TONOF' to select the behavior.
			bool BignoreStartEdge = false;
			// If the parameter cannot be read, the exception is swallowed and the option stays
			// false.
			try
			{
				BignoreStartEdge = Parameters["BignoreStartEdge"].Variable.GetBoolValue();
			}
			catch
			{
			}

			// With the option set, the outputs simply copy "bx" and no delay period is started,
			// whatever the mode.
			if (BignoreStartEdge)
			{
				Outputs["by"].Variable.SetBoolValue(bx_.Val, ValueAttributes.NowAndGood);
				Outputs["byn"].Variable.SetBoolValue(!bx_.Val, ValueAttributes.NowAndGood);
				return;
			}

			// With "bx" already high, the on-delay modes start counting from now, as if a rising
			// edge had just occurred. Off-delay mode instead turns "by" on at once.
			if (bx_.Val)
			{
				if (m_timer == TimerType.ondelay || m_timer == TimerType.onoffdelay)
				{	// => ondelay
					t_onstart = environment.CurrentSimulationTime;
					m_ondelay_period = true;
					SetTres(environment);
				}
				else
				{
					Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
					Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					return;
				}
			}
			// Reached when "bx" is low, and also after an on-delay period has been started,
			// because the output stays off until Ton elapses.
			Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			return;
		}

		/// <summary>
		/// Throws for any mode value outside the three enum members; Outputs and Parameters do the
		/// same.
		/// </summary>
		public override TerminalCollection Inputs
		{
			get
			{
				if (m_timer == TimerType.ondelay)
				{
					return m_inputs_ondelay;
				}
				else
					if (m_timer == TimerType.offdelay)
					{
						return m_inputs_offdelay;
					}
					else
						if (m_timer == TimerType.onoffdelay)
						{
							return m_inputs_onoffdelay;
						}
						else
							throw new Exception("BD8_to_BD10_TimerNode.Inputs: This point in the source code should never be reached!");
			}
		}

		public override TerminalCollection Outputs
		{
			get
			{
				if (m_timer == TimerType.ondelay)
				{
					return m_outputs_ondelay;
				}
				else
					if (m_timer == TimerType.offdelay)
					{
						return m_outputs_offdelay;
					}
					else
						if (m_timer == TimerType.onoffdelay)
						{
							return m_outputs_onoffdelay;
						}
						else
							throw new Exception("BD8_to_BD10_TimerNode.Outputs: This point in the source code should never be reached!");
			}
		}

		public override TerminalCollection Parameters
		{
			get
			{
				if (m_timer == TimerType.ondelay)
				{
					return m_parameters_ondelay;
				}
				else
					if (m_timer == TimerType.offdelay)
					{
						return m_parameters_offdelay;
					}
					else
						if (m_timer == TimerType.onoffdelay)
						{
							return m_parameters_onoffdelay;
						}
						else
							throw new Exception("BD8_to_BD10_TimerNode.Parameters: This point in the source code should never be reached!");
			}
		}

		public override void Evaluate(Environment environment)
		{
			// The value read here feeds bx_, whose edge checks decide when periods start in the
			// steps below.
			bx_.Val = Inputs["bx"].Variable.GetBoolValue();

			if (m_timer == TimerType.ondelay || m_timer == TimerType.onoffdelay)
			{	// => ondelay
				if (bx_.IsRisingEdge)
				{
					t_onstart = environment.CurrentSimulationTime;
					m_ondelay_period = true;
				}
				// A low input cancels a pending on-delay. Example: with Ton = 5, "bx" rising at t
				// = 10 and falling at t = 13, "by" never turns on.
				if (!bx_.Val)
				{
					m_ondelay_period = false;
				}
				// Example: a rising edge at t = 10 with Ton = 5 turns "by" on at the first
				// evaluation where the time is at least 15.
				if (m_ondelay_period && environment.CurrentSimulationTime >= t_onstart + Parameters["Ton"].Variable.GetDoubleValue())
				{
					Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
					Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
				}
			}
			else
			{
				// Without an on-delay, a high input turns the output on immediately.
				if (bx_.Val)
				{
					Outputs["by"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
					Outputs["byn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
				}
			}

			// In combined mode this block runs after the on-delay block, so a falling edge keeps
			// "by" on until Toff has passed.
			if (m_timer == TimerType.offdelay || m_timer == TimerType.onoffdelay)
			{	// => offdelay
				if (bx_.IsFallingEdge)
				{
					t_offstart = environment.CurrentSimulationTime;
					m_offdelay_period = true;
				}
				if (bx_.Val)
				{
					m_offdelay_period = false;
				}
				// Example: "bx" falling at t = 20 with Toff = 3 turns "by" off at the first
				// evaluation at or after t = 23. A rising edge before then cancels the period.
				if (m_offdelay_period && environment.CurrentSimulationTime >= t_offstart + Parameters["Toff"].Variable.GetDoubleValue())
				{
					Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				}
			}
			else
			{
				// Without an off-delay, a low input turns the output off immediately. In pure
				// on-delay mode, this is what resets "by" after "bx" falls.
				if (!bx_.Val)
				{
					Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
					Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				}
			}
			// Updated on every cycle, so "Tres" drops to 0 once no period is active.
			SetTres(environment);
		}

		/// <summary>
		/// Only the mode is reported. Timer start times and period flags are not included.
		/// </summary>
		public override IDictionary GetNodeStateProperties()
		{
			IDictionary dictionary = new Hashtable();
			dictionary.Add("TimerType", m_timer.ToString());
			return dictionary;
		}

		public override void SaveToXML(XmlWriter writer)
		{
			writer.WriteElementString("TimerType", m_timer.ToString());
		}

		/// <summary>
		/// Reads elements until the properties' closing tag and takes only "TimerType". Any
		/// exception is swallowed, which leaves the mode as it was.
		/// </summary>
		public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
		{
			try
			{
				while (Auxiliary.ReadAndMoveToContent(node_reader))
				{
					if (node_reader.NodeType == XmlNodeType.Element & !node_reader.IsEmptyElement)
					{
						if (node_reader.LocalName == "TimerType")
						{
							// The upper-case enum aliases have the same values as the lower-case
							// names, so either spelling selects the same mode.
							m_timer = (TimerType)Auxiliary.EnumParse(typeof(TimerType), node_reader.ReadString());
						}
					}
					if (FunctionNode.IsTerminatingTagOfProperties(node_reader))
					{
						break;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Computes start + delay - now for the active period. Example: a start at 10, Ton = 5 and
		/// now = 12 give 3. If both flags were set, the off-delay would win because it is computed
		/// last.
		/// </summary>
		private void SetTres(Environment environment)
		{
			double Tres = 0;	// in the text page, the remaining sec shoud be 0
			if (m_ondelay_period)
			{
				Tres = t_onstart + Parameters["Ton"].Variable.GetDoubleValue() - environment.CurrentSimulationTime;
			}
			if (m_offdelay_period)
			{
				Tres = t_offstart + Parameters["Toff"].Variable.GetDoubleValue() - environment.CurrentSimulationTime;
			}
			// Clamped at 0, so an elapsed but not yet reset period never shows a negative
			// remaining time.
			Outputs["Tres"].Variable.SetDoubleValue(Math.Max(0, Tres), ValueAttributes.NowAndGood);
		}

		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			// Expects the first element of an object array to be a TimerType; any other value
			// falls through to default and leaves the mode unchanged.
			TimerType timertype = (TimerType)((object[])(node_activation.Parameters))[0];
			switch (timertype)
			{
				case TimerType.ondelay:
					m_timer = TimerType.ondelay;
					break;
				case TimerType.offdelay:
					m_timer = TimerType.offdelay;
					break;
				case TimerType.onoffdelay:
					m_timer = TimerType.onoffdelay;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Two timer nodes count as the same type only if the base check passes and their modes
		/// match.
		/// </summary>
		public override bool TypeEquals(FunctionNode other)
		{
			if (base.TypeEquals(other))
			{
				BD8_to_BD10_TimerNode other_timer_node = other as BD8_to_BD10_TimerNode;
				if (other_timer_node != null)
				{
					return other_timer_node.Timer == Timer;
				}
			}
			return false;
		}

		public override FunctionNode VirtualClone(System.Guid guid)
		{
			BD8_to_BD10_TimerNode timer_node_clone = new BD8_to_BD10_TimerNode(guid);
			// The mode is set before CopyTerminals because the clone's terminal collections depend
			// on it.
			timer_node_clone.Timer = m_timer;
			CopyTerminals(timer_node_clone);
			return timer_node_clone;
		}

	}
}
