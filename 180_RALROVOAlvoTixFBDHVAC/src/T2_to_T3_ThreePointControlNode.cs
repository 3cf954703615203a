/*
 * Turns a continuous position demand x, clamped to 0..100, into three-point actuator commands
 * (open, stop, close) plus their inverted outputs, for a function-block evaluation engine.
 * Evaluate clamps x, echoes it on y, then picks a status from an override input, the end stops, or
 * the change since the last move, and Set writes that status to the four bool outputs. A move is
 * timed: it lasts the change in percent times Trun / 100, and until m_t_nochange is reached the
 * previous status is kept. ModeType chooses which of two terminal sets Inputs, Outputs and
 * Parameters return; the mode is saved to XML and can be switched by ActivateSubfunction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Xml;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;


namespace RALROVO.AlvoTix.FBDHVAC
{
	public class T2_to_T3_ThreePointControlNode : FunctionNode
	{
		public enum ModeType
		{
			normal,
			synchronized
		}
		/// <summary>
		/// Changing Mode switches every later Inputs, Outputs and Parameters lookup to the other
		/// terminal set; terminals shared by both sets are the same objects, so their values carry
		/// over.
		/// </summary>
		public ModeType Mode
		{
			get { return m_mode; }
			set { m_mode = value;}
		}
		/// ============================= TERMINALS =============================
		// Inputs
		TerminalCollection m_inputs_normal;
		/// <summary>
		/// The synchronized sets hold the same terminal instances as the normal ones, plus the
		/// enable input and the T parameter.
		/// </summary>
		TerminalCollection m_inputs_synchronized;

		// Outputs
		TerminalCollection m_outputs_normal;
		TerminalCollection m_outputs_synchronized;
		
		// Parameters
		TerminalCollection m_parameters_normal;
		TerminalCollection m_parameters_synchronized;
		
		/// <summary>
		/// Position at which the last move, forced drive or end-stop drive started; the next move
		/// is measured from here.
		/// </summary>
		double mx_prev;

		// Variables
		double mx;
		/// <summary>
		/// Simulation time at which the current timed move ends; while the current time is still
		/// below it, Evaluate leaves m_status unchanged.
		/// </summary>
		double m_t_nochange;

		enum StatusType 
		{
			close,
			stop,
			open
		}

		StatusType m_status;
		ModeType m_mode;
		/// <summary>
		/// Each terminal is created once, and where both modes share it, the same instance is added
		/// to the second collection through the terminal variable.
		/// </summary>
		private void CreateTerminals()
		{
			m_inputs_normal = new TerminalCollection();
			m_inputs_synchronized = new TerminalCollection();

			// Inputs
			Terminal terminal;
			// The enable input exists only in the synchronized input set.
			m_inputs_synchronized.AddTerminal(terminal = new InputTerminal(TerminalParameters.CreateParameters(this, "enable", null, IVariable.CreateVariable(new BoolVariable("enable", "", false, this), "enable_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
			m_inputs_normal.AddTerminal(terminal = new InputTerminal(TerminalParameters.CreateParameters(this, "br", null, IVariable.CreateVariable(new BoolVariable("br", "", false, this), "br_default"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
			m_inputs_synchronized.AddTerminal(terminal);
			m_inputs_normal.AddTerminal(terminal = new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"), TerminalStatus.Mandatory, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			m_inputs_synchronized.AddTerminal(terminal);

			// Outputs
			m_outputs_normal = new TerminalCollection();
			m_outputs_synchronized = new TerminalCollection();

			BoolVariable boolVariable;
			boolVariable = new BoolVariable("close", "", false, this);
			m_outputs_normal.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "close", boolVariable, IVariable.CreateVariable(boolVariable, "close_man_val"), TerminalStatus.Mandatory, TerminalPresence.Mandatory, typeof(BoolVariable))));
			m_outputs_synchronized.AddTerminal(terminal);

			boolVariable = new BoolVariable("open", "", false, this);
			m_outputs_normal.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "open", boolVariable, IVariable.CreateVariable(boolVariable, "open_man_val"), TerminalStatus.Mandatory, TerminalPresence.Mandatory, typeof(BoolVariable))));
			m_outputs_synchronized.AddTerminal(terminal);

			// nclose and nopen start true, matching what Set writes for the stop state.
			boolVariable = new BoolVariable("nclose", "", true, this);
			m_outputs_normal.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "nclose", boolVariable, IVariable.CreateVariable(boolVariable, "nclose_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
			m_outputs_synchronized.AddTerminal(terminal);

			boolVariable = new BoolVariable("nopen", "", true, this);
			m_outputs_normal.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "nopen", boolVariable, IVariable.CreateVariable(boolVariable, "nopen_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(BoolVariable))));
			m_outputs_synchronized.AddTerminal(terminal);

			DoubleVariable doubleVariable;
			doubleVariable = new DoubleVariable("y", "", 0, this);
			m_outputs_normal.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "y", doubleVariable, IVariable.CreateVariable(doubleVariable, "y_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(DoubleVariable))));
			m_outputs_synchronized.AddTerminal(terminal);


			// Parameters
			m_parameters_normal = new TerminalCollection();
			m_parameters_synchronized = new TerminalCollection();

			boolVariable = new BoolVariable("bsp", "", false, this);
				m_parameters_normal.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "bsp", boolVariable, IVariable.CreateVariable(boolVariable, "bsp_default"), TerminalStatus.Optional, TerminalPresence.Optional, typeof(BoolVariable))));
			m_parameters_synchronized.AddTerminal(terminal);

			// Full travel time in seconds (default 65), used to convert a change in percent into a
			// run time.
			doubleVariable = new DoubleVariable("Trun", "s", 65, this);
				m_parameters_normal.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "Trun", doubleVariable, IVariable.CreateVariable(doubleVariable, "Trun_default"), TerminalStatus.Optional, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			m_parameters_synchronized.AddTerminal(terminal);

			doubleVariable = new DoubleVariable("Tover", "s", 3, this);
				m_parameters_normal.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tover", doubleVariable, IVariable.CreateVariable(doubleVariable, "Tover_default"), TerminalStatus.Optional, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			m_parameters_synchronized.AddTerminal(terminal);

			// T is added only to the synchronized parameter set.
			doubleVariable = new DoubleVariable("T", "s", 70000, this);
				m_parameters_synchronized.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "T", doubleVariable, IVariable.CreateVariable(doubleVariable, "T_default"), TerminalStatus.Optional, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

			// Minimum step time; together with Trun it sets the dead band d in Evaluate.
			doubleVariable = new DoubleVariable("dT", "s", 2, this);
			m_parameters_normal.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "dT", doubleVariable, IVariable.CreateVariable(doubleVariable, "dT_default"), TerminalStatus.Optional, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
			m_parameters_synchronized.AddTerminal(terminal);

			// A new node starts in normal mode until LoadFromXML or ActivateSubfunction changes
			// it.
			m_mode = ModeType.normal;
		}

		public T2_to_T3_ThreePointControlNode() : this(System.Guid.Empty) {}

		public T2_to_T3_ThreePointControlNode(System.Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		public override void Initialize(Environment environment, InitializationReason reason)
		{
			// Starting from the clamped current x, with status stop and the deadline at now, means
			// the first Evaluate starts no timed move unless x differs from this value by more
			// than the dead band.
			mx_prev = mx = Math.Max(0.0, Math.Min(100.0, Inputs["x"].Variable.GetDoubleValue()));
			m_status = StatusType.stop;
			m_t_nochange = environment.CurrentSimulationTime;
		}

		public override TerminalCollection Inputs
		{
			get
			{
				if (this.m_mode == ModeType.normal)
				{
					return m_inputs_normal;
				}
				else  if (this.m_mode == ModeType.synchronized)
				{
					return m_inputs_synchronized;
				}
				else
				{
					// Reached only if m_mode holds a value outside the two defined enum members.
					throw new Exception("T2_to_T3_ThreePointControlNode.Inputs: This point in the source code should never be reached!");
				}
			}
		}
		public override TerminalCollection Outputs
		{
			get
			{
				if (this.m_mode == ModeType.normal)
				{
					return m_outputs_normal;
				}
				else if (this.m_mode == ModeType.synchronized)
				{
					return m_outputs_synchronized;
				}
				else
				{
					throw new Exception("T2_to_T3_ThreePointControlNode.Outputs: This point in the source code should never be reached!");
				}
			}
		}
		public override TerminalCollection Parameters
		{
			get
			{
				if (this.m_mode == ModeType.normal)
				{
					return m_parameters_normal;
				}
				else if (this.m_mode == ModeType.synchronized)
				{
					return m_parameters_synchronized;
				}
				else
				{
					throw new Exception("T2_to_T3_ThreePointControlNode.Parameters: This point in the source code should never be reached!");
				}
			}
		}

		public override void Evaluate(Environment environment)
		{
			// Values outside the range are clamped, e.g. 120 becomes 100 and -5 becomes 0; y
			// carries the clamped value.
			mx = Math.Max(0.0, Math.Min(100.0, Inputs["x"].Variable.GetDoubleValue()));
			Outputs["y"].Variable.SetDoubleValue(this.mx, ValueAttributes.NowAndGood);

			// A negative dT is treated as 0, which makes d zero, so any change starts a move.
			double dt = Math.Max(0, Parameters["dT"].Variable.GetDoubleValue());
			double t_run = Parameters["Trun"].Variable.GetDoubleValue();

			// Trun is a divisor below; for a non-positive value the actuator is stopped and
			// nothing else runs, leaving mx_prev and m_t_nochange as they were.
			if (t_run <= 0)
			{
				this.m_status = StatusType.stop;
                this.Set();
				return;
			}

			bool enable = false;

			// br is read only when its terminal status is Mandatory; otherwise the override is
			// off.
			if (this.Inputs["br"].Status == TerminalStatus.Mandatory)
			{
				enable = this.Inputs["br"].Variable.GetBoolValue();
			}
			else
			{
				enable = false;
			}

			if (enable)
			{
				// With the override on, bsp chooses the direction: true drives open, false drives
				// close. The reference and deadline are reset to now, so once the override ends a
				// new move is measured from the current x.
				bool t_stop = Parameters["bsp"].Variable.GetBoolValue();
				if (t_stop)
					m_status = StatusType.open;
				else
					m_status = StatusType.close;

					mx_prev = mx;
					m_t_nochange = environment.CurrentSimulationTime;
				this.Set();
				return;
			}

			// At the end stops the actuator is driven continuously, ignoring any running timer:
			// below 0.1 it closes, above 99.9 it opens, and the reference is reset each time.
			if (mx < 0.1)
			{
				m_status = StatusType.close;
				
				mx_prev = mx;
				m_t_nochange = environment.CurrentSimulationTime;
				this.Set();
				return;
			}

			if (mx > 99.9)
			{
				m_status = StatusType.open;
				
				mx_prev = mx;
				m_t_nochange = environment.CurrentSimulationTime;
				this.Set();
				return;
			}

			// Dead band in percent: with the defaults dT = 2 and Trun = 65, d = 2 / 65 * 100 ≈
			// 3.08.
			double d = (dt / t_run) * 100;

			// Actuation has stopped
			if(m_t_nochange <= environment.CurrentSimulationTime)
			{
				// If the value drifted more than d since the last change
				if(Math.Abs(mx - mx_prev) > d)
				{
					// Run time is the share of full travel: from 40 to 50 with Trun = 65 gives 10
					// * 65 / 100 = 6.5 s, so open stays on until now + 6.5.
					double ttnc = Math.Abs(mx - mx_prev) * t_run / 100;
					m_t_nochange = environment.CurrentSimulationTime + ttnc;

					if (mx > mx_prev)
						m_status = StatusType.open;
					else
						m_status = StatusType.close;	

					// mx_prev advances only when a move starts, so small steps add up until their
					// total exceeds d.
					mx_prev = mx;
				}
				else
					m_status = StatusType.stop;
			}

			// If the deadline is still ahead, m_status is the move already in progress and Set
			// writes it again unchanged.
			this.Set();
		}

		public override IDictionary GetNodeStateProperties()
		{
			IDictionary result = new Hashtable();
			// Only the mode is exposed as node state.
			result.Add("ModeType", this.m_mode.ToString());
			return result;
		}

		public override void SaveToXML(XmlWriter writer)
		{
			// Only the mode is persisted, under the element name LoadFromXML looks for.
			writer.WriteElementString("ModeType", this.m_mode.ToString());
		}

		public override void LoadFromXML(XmlReader node_reader, RALROVO.EvaluationEngine.FBD.Evaluation engine)
		{
			try
			{
				// Reads until the closing tag of the properties block; only a non-empty ModeType
				// element is used and other elements are passed over. Any exception is caught and
				// ignored, so m_mode keeps its previous value.
				while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(node_reader))
				{
					if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement)
					{			
						switch(node_reader.LocalName)
						{
							case "ModeType":
								// The element text is parsed as a ModeType name, matching the
								// ToString output written by SaveToXML.
								m_mode = (ModeType) RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(typeof(ModeType), node_reader.ReadString());
								break;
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
		/// Writes one of three output patterns: open and close are never both true, and nclose and
		/// nopen are always the inverse of close and open.
		/// </summary>
		private void Set()
		{
			if (m_status == StatusType.open)
			{
			Outputs["close"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			Outputs["open"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			Outputs["nclose"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			Outputs["nopen"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			}

			if (m_status == StatusType.close)
			{
			Outputs["close"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			Outputs["open"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			Outputs["nclose"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			Outputs["nopen"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			}

			if (m_status == StatusType.stop)
			{
			Outputs["close"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			Outputs["open"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			Outputs["nclose"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			Outputs["nopen"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			}
		}

		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			// Parameters is cast to an object array whose first element is taken as a ModeType; a
			// value matching neither case leaves the mode unchanged.
			switch ((ModeType)((object[])node_activation.Parameters)[0])
			{
			case ModeType.normal:
				m_mode = ModeType.normal;
				break;
			case ModeType.synchronized:
				m_mode = ModeType.synchronized;
				break;
			}
		}

		public override bool TypeEquals(FunctionNode other)
		{
			if (base.TypeEquals(other))
			{
				T2_to_T3_ThreePointControlNode otherNode = other as T2_to_T3_ThreePointControlNode;
				if (otherNode != null)
				{
					// Two nodes of this class count as the same type only when their modes match,
					// since the modes expose different terminal sets.
					return otherNode.Mode == this.Mode;
				}
			}
			return false;
		}
		
		public override FunctionNode VirtualClone(Guid guid)
		{
			T2_to_T3_ThreePointControlNode result = new T2_to_T3_ThreePointControlNode(guid);
			// The mode is set before CopyTerminals runs, so the clone's Inputs, Outputs and
			// Parameters select the same collections as this node.
			result.Mode = this.m_mode;
			CopyTerminals(result);
			return result;
		}
	}
}
