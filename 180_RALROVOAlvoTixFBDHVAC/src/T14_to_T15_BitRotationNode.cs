/*
 * Drives up to sixteen boolean outputs by1..by16 as a rotating copy of the ini1..ini16 parameter
 * pattern. The rotation moves one step on each rising edge of bx, on each falling edge of bxf and,
 * in totalising mode, whenever a countdown of TL seconds runs out. Initialize collects the enabled
 * outputs into list_of_enabled. Evaluate relies on that list: it updates shift through
 * IncrementShift, then writes every enabled output from the parameter that Shifted selects. The
 * mode decides which terminal collections Inputs, Outputs and Parameters return, and many
 * terminals are added to both sets. In totalising mode the time of the last shift is kept in the
 * shiftime output, so Initialize can rebuild the remaining countdown Tres.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;


//INDEXES: 
//inputs: 0: bx , 1: enable, 2: bxf
//outputs: 0: by1, . . . , 15: by16 // already shifted
//parameters: 0: ini1, . . . , 15: ini 16

namespace RALROVO.AlvoTix.FBDHVAC
{
	public class T14_to_T15_BitRotationNode : FunctionNode
	{
		private TerminalCollection m_inputs_normal;
		private TerminalCollection m_inputs_totalising;
		private TerminalCollection m_outputs_normal;
		private TerminalCollection m_outputs_totalising;
		private TerminalCollection m_parameters_normal;
		private TerminalCollection m_parameters_totalising;
		public enum ModeType { normal, totalising };
		/// <summary>
		/// Selects which of the paired collections above the Inputs, Outputs and Parameters
		/// properties return.
		/// </summary>
		private ModeType m_mode;

		/// <summary>
		/// Input values from the previous Evaluate, kept to detect a rising edge of bx and a
		/// falling edge of bxf.
		/// </summary>
		private bool m_bx_previous;
		private bool m_bxf_previous;
        private int n_of_enabled_outputs;
        /// <summary>
        /// Rotation offset, kept in the range 0 to n_of_enabled_outputs - 1, or 0 when no output is
        /// enabled.
        /// </summary>
        private int shift;
        /// <summary>
        /// One-based list of the numbers of the enabled by outputs; index 0 is never used, and only
        /// entries 1..n_of_enabled_outputs are valid.
        /// </summary>
        private int[] list_of_enabled;
        private int periods;
        private int periods_previous;
        /// <summary>
        /// Seconds left until the next timed shift in totalising mode; 0 when TL is 0 or less.
        /// </summary>
        private double Tres;
        /// <summary>
        /// Whole seconds from RuntimeValueAttributes.m_epoch_start to the most recent shift, in
        /// totalising mode.
        /// </summary>
        private long shiftime;

        /// <summary>
        /// Changing the mode switches all three terminal collections at once.
        /// </summary>
        public ModeType Mode
        {
            set { m_mode = value; }
            get { return m_mode; }
        }

		private void CreateTerminals()
		{
			Terminal terminal;
			TerminalStatus Status = TerminalStatus.AVAILABLE;
			//inputs
			m_inputs_normal = new TerminalCollection();
            m_inputs_totalising = new TerminalCollection();
			//input_0
			BoolVariable bx = new BoolVariable("bx", "", false, this);
			m_inputs_normal.AddTerminal(terminal = new InputTerminal(TerminalParameters.CreateParameters(this, "bx", null, IVariable.CreateVariable(bx, "bx_default"), TerminalStatus.AVAILABLE, TerminalPresence.AVAILABLE, typeof(BoolVariable))));
            m_inputs_totalising.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bx", null, IVariable.CreateVariable(bx, "bx_default"), TerminalStatus.NOTUSED, TerminalPresence.AVAILABLE, typeof(BoolVariable))));
            //input_1
			BoolVariable enable = new BoolVariable("enable", "", false, this);
            m_inputs_totalising.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "enable", null, IVariable.CreateVariable(enable, "enable_default"), TerminalStatus.NOTUSED, TerminalPresence.AVAILABLE, typeof(BoolVariable))));
			//input_2
			BoolVariable bxf = new BoolVariable("bxf", "", false, this);
			// The same bxf terminal goes into both input collections, while bx gets a separate
			// terminal per mode with a different status.
			m_inputs_normal.AddTerminal(terminal = new InputTerminal(TerminalParameters.CreateParameters(this, "bxf", null, IVariable.CreateVariable(bxf, "bxf_default"), TerminalStatus.NOTUSED, TerminalPresence.AVAILABLE, typeof(BoolVariable))));
			m_inputs_totalising.AddTerminal(terminal);
            //outputs
			m_outputs_normal = new TerminalCollection();
			m_outputs_totalising = new TerminalCollection();
			Status = TerminalStatus.AVAILABLE;
			//outputs_0 - outputs_x
			BoolVariable[] by = new BoolVariable[16 + 1];
			for (int i = 1; i <= 16; i++) 
            {
                // Once set at i == 3 the status stays NOTUSED, so by default only by1 and by2 are
                // available.
                if (i == 3) Status = TerminalStatus.NOTUSED;
                by[i] = new BoolVariable("by" + i.ToString(), "", false, this);
                m_outputs_normal.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "by" + i.ToString(), by[i], IVariable.CreateVariable(by[i], "by" + i.ToString() + "_man_val"), Status, TerminalPresence.AVAILABLE, typeof(BoolVariable))));
                // Each by terminal is shared by both output collections, so by1..by16 are the
                // first 16 entries of both, in order, which Evaluate and GetNodeStateProperties
                // rely on.
                m_outputs_totalising.AddTerminal(terminal);
			}
			Int64Variable shift_ = new Int64Variable("shift", "", 0, this);
			m_outputs_normal.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "shift", shift_, IVariable.CreateVariable(shift_, "shift_man_val"), TerminalStatus.NOTUSED, TerminalPresence.AVAILABLE, typeof(Int64Variable))));
			m_outputs_totalising.AddTerminal(terminal);
			Int64Variable shiftime_ = new Int64Variable("shiftime", "", 0, this);
			m_outputs_totalising.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "shiftime", shiftime_, IVariable.CreateVariable(shiftime_, "shiftime_man_val"), TerminalStatus.NOTUSED, TerminalPresence.AVAILABLE, typeof(Int64Variable))));
            DoubleVariable Tres_ = new DoubleVariable("Tres", "s", 0, this);
			m_outputs_totalising.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "Tres", Tres_, IVariable.CreateVariable(Tres_, "Tres_man_val"), TerminalStatus.NOTUSED, TerminalPresence.AVAILABLE, typeof(DoubleVariable))));
            //parameters_normal and parameters_totalising
            m_parameters_normal = new TerminalCollection();
            m_parameters_totalising = new TerminalCollection();
            Status = TerminalStatus.NOTUSED;
            //parameters_0 - parameters_x
            BoolVariable[] ini = new BoolVariable[16 + 1];
            for (int i = 1; i <= 16; i++)
            {
                if (i == 1) ini[i] = new BoolVariable("ini" + i.ToString(), "", true, this);
                else ini[i] = new BoolVariable("ini" + i.ToString(), "", false, this);
                m_parameters_normal.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "ini" + i.ToString(), ini[i], IVariable.CreateVariable(ini[i], "ini" + i.ToString() + "_default"), Status, TerminalPresence.AVAILABLE, typeof(BoolVariable))));
                // ini1..ini16 are likewise the first 16 entries of both parameter collections, in
                // order, with TL added after them in totalising only.
                m_parameters_totalising.AddTerminal(terminal);
            }
            DoubleVariable TL = new DoubleVariable("TL", "s", 600, this);
            m_parameters_totalising.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "TL", TL, IVariable.CreateVariable(TL, "TL_default"), TerminalStatus.NOTUSED, TerminalPresence.AVAILABLE, typeof(DoubleVariable), typeof(Int64Variable))));
            //
			m_mode = ModeType.normal;

			// With ini1 true and every other ini false, the default pattern is a single true bit
			// that moves through the enabled outputs.
			Parameters["ini1"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			m_bxf_previous = m_bx_previous = false;
			n_of_enabled_outputs = 0;
			list_of_enabled = new int[16 + 1];
            shift = 0;
			periods = periods_previous = 0;
			shiftime = 0;
			(m_outputs_totalising["shiftime"] as OutputTerminal).Essential = true;
		}

		public T14_to_T15_BitRotationNode(Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}

		public T14_to_T15_BitRotationNode() : this(Guid.Empty)
		{
		}

		public override void Initialize(Environment environment, InitializationReason reason)
		{
            //Define list_of_enabled outputs:
            n_of_enabled_outputs = 0;
            // Enabled outputs are gathered in ascending order. For example, with by1, by2 and by5
            // available, list_of_enabled[1..3] is 1, 2, 5 and n_of_enabled_outputs is 3.
            for (int i = 1; i <= 16; i++)
            {
                if (Outputs["by" + i.ToString()].Status == TerminalStatus.AVAILABLE)
                {
                    n_of_enabled_outputs++;
                    list_of_enabled[n_of_enabled_outputs] = i;
                    // The enabled outputs start from their ini values. shift is kept (set back to 0
                    // below only when it no longer fits the enabled outputs), so the rotation resumes
                    // at the last offset.
                    Outputs["by" + i.ToString()].Variable.SetBoolValue(Parameters["ini" + i.ToString()].Variable.GetBoolValue(), ValueAttributes.NowAndGood);
                }
            }

            // Clamps shift when fewer outputs are enabled than before. With no enabled output, -1
            // is the bound, so shift becomes 0.
            if (shift > n_of_enabled_outputs - 1) shift = 0;

            // Taking the current inputs as the previous values prevents an edge from being seen on
            // the first Evaluate after initialization.
            m_bx_previous = Inputs["bx"].Variable.GetBoolValue();
			m_bxf_previous = Inputs["bxf"].Variable.GetBoolValue();

			if (m_mode == ModeType.totalising)
			{
				shiftime = Outputs["shiftime"].Variable.GetInt64Value();
                double TL = Parameters["TL"].Variable.GetDoubleValue();
				if (TL <= 0)// TL = 0 --> Infinite period
				{
					Tres = 0;
				}
				else
				{
					DateTime dtm_utc = environment.CurrentUtcTime;
					TimeSpan deltaT = dtm_utc - RuntimeValueAttributes.m_epoch_start;
					// Rebuilds the countdown from the stored shift time. Example: shiftime 1000,
					// TL 600 and 1300 s now give Tres 300.
					Tres = shiftime + TL - deltaT.TotalSeconds;
					// A stale shiftime (1700 s now gives -100) or a shift time in the future gives
					// Tres 0, so the first totalising step shifts at once.
					if (Tres < 0 || Tres > TL) Tres = 0;
				}
				Outputs["Tres"].Variable.SetDoubleValue(Tres, ValueAttributes.NowAndGood);
			}

		}

		public override TerminalCollection Inputs
		{
			get 
			{
				if (m_mode == ModeType.normal) return m_inputs_normal;
				else if (m_mode == ModeType.totalising) return m_inputs_totalising;
				else throw new Exception("T14_to_T15_BitRotationNode.Inputs: This point in the source code should never be reached!");
			}
		}

		public override TerminalCollection Outputs
		{
			get 
			{
				if (m_mode == ModeType.normal) return m_outputs_normal;
				else if (m_mode == ModeType.totalising) return m_outputs_totalising;
				else throw new Exception("T14_to_T15_BitRotationNode.Outputs: This point in the source code should never be reached!");
			}
		}

        public override TerminalCollection Parameters
        {
            get
            {
                if (m_mode == ModeType.normal) return m_parameters_normal;
                else if (m_mode == ModeType.totalising) return m_parameters_totalising;
                else throw new Exception("T14_to_T15_BitRotationNode.Parameters: This point in the source code should never be reached!");
            }
        }


		public override void Evaluate(Environment environment)
		{
		
			#region Initialization of variables

			bool bx = Inputs["bx"].Variable.GetBoolValue();
         bool bxf = Inputs["bxf"].Variable.GetBoolValue();

			#endregion

			#region Dt evaluation

			// The timed shift is evaluated before the edges, so one call can advance shift by up
			// to three steps.
			if (m_mode == ModeType.totalising)
			{
				Totalizing(environment);
				Outputs["Tres"].Variable.SetDoubleValue(Tres, ValueAttributes.NowAndGood);
			}

			#endregion

			#region Behavior: Shifting truth

			if (m_bx_previous == false && true == bx)
			{
                IncrementShift(environment);
			}
			if (m_bxf_previous == true && false == bxf)
            {
                IncrementShift(environment);
			}

			#endregion


            #region Outputs shifting

            // Each enabled output number i takes the ini value of the enabled number found shift
            // positions earlier in the list. With list 1, 2, 5 and shift 1, by1 gets ini5, by2
            // gets ini1 and by5 gets ini2.
            for (int k = 1; k <= n_of_enabled_outputs; k++)
            {
                int i = list_of_enabled[k];
                int j = list_of_enabled[Shifted(k)];
                // Indexing by position is valid only because ini1..ini16 and by1..by16 are the
                // first 16 terminals in their collections.
                Terminal ini_i = Parameters.TerminalsList[j - 1] as Terminal;
                Terminal output_i = Outputs.TerminalsList[i - 1] as Terminal;
                output_i.Variable.SetBoolValue(ini_i.Variable.GetBoolValue(), ValueAttributes.NowAndGood);
            }
            #endregion


			#region End of node evaluation stage

			// Stored after shifting, so each edge is counted once.
			m_bx_previous = bx;
			m_bxf_previous = bxf;

			// Writing shiftime to its output is what lets Initialize restore Tres later.
			if (m_mode == ModeType.totalising) Outputs["shiftime"].Variable.SetInt64Value(shiftime, ValueAttributes.NowAndGood);
			Outputs["shift"].Variable.SetInt64Value(shift, ValueAttributes.NowAndGood);

			#endregion

		}

		#region Node State Arguments

		public override IDictionary GetNodeStateProperties()
		{
			IDictionary properties = new Hashtable();
			properties.Add("ModeType", m_mode.ToString());
            string layout = "";
            // Builds one character per by output, for example "1100000000000000" for the default
            // configuration.
            for (int i = 0; i < 16; i++) //at most 16
            {
                if ((Outputs.TerminalsList[i] as Terminal).Status == TerminalStatus.AVAILABLE) layout += "1";
                else layout += "0";
            }
            properties.Add("OutputsConfig", layout);
			return properties;
		}
		public override void SaveToXML(XmlWriter writer)
		{
			// Only the mode is written; Evaluate and Initialize rebuild the other state from
			// terminal values.
			writer.WriteElementString("ModeType", m_mode.ToString());
		}
		public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
		{
			try
			{
				// Reads elements until the closing properties tag and takes the mode from a
				// non-empty ModeType element.
				while (Auxiliary.ReadAndMoveToContent(node_reader) == true)
				{
					if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement)
					{
						if (node_reader.LocalName == "ModeType")
						{
							m_mode = (ModeType)Auxiliary.EnumParse(typeof(ModeType), node_reader.ReadString());
						}
					}
					if (FunctionNode.IsTerminatingTagOfProperties(node_reader)) break;
				}
			}
			catch { }
		}
		#endregion


        /// <summary>
        /// Maps position i in list_of_enabled back by shift, wrapping through n_of_enabled_outputs.
        /// With 3 enabled and shift 2, position 1 gives -1 + 3 = 2 and position 3 gives 1.
        /// </summary>
        private int Shifted(int i)
        {
            int shifted_i = i - shift;
            if (shifted_i >= 1) return shifted_i;
            return shifted_i + n_of_enabled_outputs;
        }

        private void IncrementShift(Environment environment)
        {
            // Wraps to 0 after the last enabled position, so with 3 enabled outputs shift cycles
            // 0, 1, 2, 0. With one or no enabled output it stays 0.
            shift++;
            if (shift > n_of_enabled_outputs - 1) shift = 0;
            if (m_mode == ModeType.totalising)
            {
                DateTime dtm_utc = environment.CurrentUtcTime;
                TimeSpan deltaT = dtm_utc - RuntimeValueAttributes.m_epoch_start;
                // Records the shift time in rounded seconds since the runtime epoch.
                shiftime = (long)Math.Round(deltaT.TotalSeconds);
            }
            // Every shift asks the environment for a save after DefaultFunctionNodeSaveDelay.
            environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
        }


		#region Dt evaluation implementation

		private void Totalizing(Environment environment)
		{
			// When the enable input is in use and false, the countdown is frozen: Tres is neither
			// decreased nor reset.
			if (Inputs["enable"].Status == TerminalStatus.AVAILABLE && Inputs["enable"].Variable.GetBoolValue() == false) return;

         double TL = Parameters["TL"].Variable.GetDoubleValue();
			// TL <= 0 ---> "infinite" period --->
			if (TL <= 0)
			{
				Tres = 0;
				return;
			}

			// Counts down by the simulation step.
			Tres -= environment.SimulationDeltaT;

			// At most one shift happens per call, and TL is added once. For example, with TL 600,
			// Tres 0.5 and a step of 1, Tres becomes -0.5, shift advances and Tres becomes 599.5.
			if (Tres <= 0)
			{
                IncrementShift(environment);
				Tres += TL;
			}
		}
		#endregion

		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			// The activation parameters are expected to be an object array whose first element is
			// a ModeType. Any other mode value leaves m_mode unchanged.
			ModeType new_mode = (ModeType)((object[])node_activation.Parameters)[0];
			switch (new_mode)
			{
				case ModeType.normal: m_mode = ModeType.normal; break;
				case ModeType.totalising: m_mode = ModeType.totalising; break;
			}
		}

		public override bool TypeEquals(FunctionNode other)
		{
			// Two nodes count as the same type only if the base check passes and both are of this
			// class with the same mode.
			if (base.TypeEquals(other))
			{
				T14_to_T15_BitRotationNode other_reference = other as T14_to_T15_BitRotationNode;
				if (other_reference != null)
					return other_reference.Mode == Mode;
			}
			return false;
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
			T14_to_T15_BitRotationNode node = new T14_to_T15_BitRotationNode(guid);
			// The mode is set before CopyTerminals runs, so the clone is already in this node's
			// mode when its terminals are copied.
			node.Mode = m_mode;
			base.CopyTerminals(node);
			return node;
		}

	}
}
