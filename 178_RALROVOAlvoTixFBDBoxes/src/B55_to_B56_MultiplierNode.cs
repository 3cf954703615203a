/*
 * Computes y = A·x in multiplier mode or y = A·x + B in linear_function mode, and sets the bs/bsn
 * flags from the sign of y. Both modes share the same x, y, bs, bsn and A terminal objects; only B
 * is added to the linear_function collection alone. The Inputs, Outputs and Parameters getters
 * return the collection for the current mode, so Evaluate reads and writes through whichever set
 * is active. The mode comes from ActivateSubfunction, LoadFromXML or cloning, and is saved to XML
 * and compared in TypeEquals.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Implementation of the functional block.
	/// </summary>
	public class B55_to_B56_MultiplierNode : FunctionNode
	{
		/// <summary>
		/// Selects which pair of terminal collections the node exposes and whether Evaluate adds B.
		/// </summary>
		public enum ModeType
		{
			multiplier,
			linear_function
		};


		// input and output terminals

		private TerminalCollection m_inputs_multiplier;
		private TerminalCollection m_inputs_linear_function;

		private TerminalCollection m_outputs_multiplier;
		private TerminalCollection m_outputs_linear_function;

		// parameter terminals

		private TerminalCollection m_parameters_multiplier;
		/// <summary>
		/// Holds A and B, whereas the multiplier parameter collection holds only A.
		/// </summary>
		private TerminalCollection m_parameters_linear_function;

		// state variables

		private ModeType m_mode;
		/// <summary>
		/// Setting Mode only switches which collections are exposed; the shared terminals keep
		/// their current values and connections.
		/// </summary>
		public ModeType Mode { get { return m_mode; } set { m_mode = value; } }

		
		// internal methods

		private void CreateTerminals()
		{
			m_inputs_multiplier= new TerminalCollection();
			m_inputs_linear_function = new TerminalCollection();
			{
				DoubleVariable x;
				Terminal terminal;
				x = new DoubleVariable("x", "", 0, this);
				// The same terminal instance goes into both input collections, so x keeps its
				// value and link when the mode changes; it accepts DoubleVariable or Int64Variable
				// sources.
				m_inputs_multiplier.AddTerminal(terminal = new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(x, "x_default"), TerminalStatus.goodnessVisible, TerminalPresence.uninitialized, typeof(DoubleVariable), typeof(Int64Variable))));
				m_inputs_linear_function.AddTerminal(terminal);
			}

			m_outputs_multiplier = new TerminalCollection();
			m_outputs_linear_function = new TerminalCollection();
			{
				DoubleVariable y;
				Terminal terminal;
				y = new DoubleVariable("y", "", 0, this);
				m_outputs_multiplier.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "y", y, IVariable.CreateVariable(y, "y_man_val"), TerminalStatus.goodnessVisible, TerminalPresence.visible, typeof(DoubleVariable)))
					);
				m_outputs_linear_function.AddTerminal(terminal);
			}
			{
				BoolVariable bs;
				Terminal terminal;
				// bs starts true and bsn false, which matches the initial y of 0 being treated as
				// non-negative in Evaluate.
				bs = new BoolVariable("bs", "", true, this);
				m_outputs_multiplier.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "bs", bs, IVariable.CreateVariable(bs, "bs_man_val"), TerminalStatus.uninitialized, TerminalPresence.visible, typeof(BoolVariable)))
					);
				m_outputs_linear_function.AddTerminal(terminal);
			}
			{
				BoolVariable bsn;
				Terminal terminal;
				bsn = new BoolVariable("bsn", "", false, this);
				m_outputs_multiplier.AddTerminal(terminal = new OutputTerminal(TerminalParameters.CreateParameters(this, "bsn", bsn, IVariable.CreateVariable(bsn, "bsn_man_val"), TerminalStatus.uninitialized, TerminalPresence.visible, typeof(BoolVariable)))
					);
				m_outputs_linear_function.AddTerminal(terminal);
			}

			m_parameters_multiplier = new TerminalCollection();
			m_parameters_linear_function = new TerminalCollection();
			{
				DoubleVariable A;
				Terminal terminal;
				// A defaults to 1, so an unconfigured multiplier passes x through unchanged.
				A = new DoubleVariable("A", "", 1, this);
				m_parameters_multiplier.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "A", A, IVariable.CreateVariable(A, "A_default"), TerminalStatus.uninitialized, TerminalPresence.visible, typeof(DoubleVariable), typeof(Int64Variable)))
					);
				m_parameters_linear_function.AddTerminal(terminal);
			}
			{
				DoubleVariable B;
				Terminal terminal;
				B = new DoubleVariable("B", "", 0, this);
				
				// B is added only to the linear_function collection, so a lookup of
				// Parameters["B"] is meant for linear_function mode only.
				m_parameters_linear_function.AddTerminal(terminal = new ParameterTerminal(TerminalParameters.CreateParameters(this, "B", B, IVariable.CreateVariable(B, "B_default"), TerminalStatus.uninitialized, TerminalPresence.visible, typeof(DoubleVariable), typeof(Int64Variable)))
					);
			}

			// New nodes start in multiplier mode until activation, loading or cloning changes it.
			m_mode = ModeType.multiplier;
		}

        /// <summary>
        /// Constructor with externally specified <c>guid</c> of the functional block instance.
        /// </summary>
        /// <param name="guid">
        /// The unique identification of the functional block instance as a <c>System.Guid</c>.
        /// </param>
        public B55_to_B56_MultiplierNode(Guid guid) : base(guid) { CreateTerminals(); }

        /// <summary>
        /// Default constructor - the <c>guid</c> of the functional block instance is generated automatically.
        /// </summary>
        public B55_to_B56_MultiplierNode() : this(Guid.Empty) { }


		// provided services
		
		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
		{
		}

		public override TerminalCollection Inputs
		{
			get
			{
				switch (m_mode)
				{
					case ModeType.multiplier:
						return m_inputs_multiplier;
					case ModeType.linear_function:
						return m_inputs_linear_function;
					default:
						// Reached only if m_mode holds a value outside the two enum members, for
						// example a cast from an integer.
						throw new Exception("B55_to_B56_MultiplierNode.Inputs: This point in the source code should never be reached!");
				}
			}
		}
		
		public override TerminalCollection Outputs
		{
			get
			{
				switch (m_mode)
				{
					case ModeType.multiplier:
						return m_outputs_multiplier;
					case ModeType.linear_function:
						return m_outputs_linear_function;
					default:
						throw new Exception("B55_to_B56_MultiplierNode.Outputs: This point in the source code should never be reached!");
				}
			}
		}
		
		public override TerminalCollection Parameters
		{
			get
			{
				switch (m_mode)
				{
					case ModeType.multiplier:
						return m_parameters_multiplier;
					case ModeType.linear_function:
						return m_parameters_linear_function;
					default:
						throw new Exception("B55_to_B56_MultiplierNode.Parameters: This point in the source code should never be reached!");
				}
			}
		}
		
		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			// Example in linear_function mode: A = 2, x = -3, B = 5 gives -6 + 5 = -1, so bs
			// becomes false, bsn becomes true and y becomes -1. In multiplier mode B is never
			// read.
			double y_temp = Parameters["A"].Variable.GetDoubleValue() * Inputs["x"].Variable.GetDoubleValue();
			if (m_mode == ModeType.linear_function)
				y_temp += Parameters["B"].Variable.GetDoubleValue();
            // Zero counts as non-negative, so y = 0 sets bs true and bsn false.
            if (y_temp >= 0)
            {
                Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            else
            {
                Outputs["bs"].Variable.SetBoolValue( false, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
       
			// Every output is written with NowAndGood on each evaluation, whatever the quality of
			// x, A or B.
			Outputs["y"].Variable.SetDoubleValue(y_temp, ValueAttributes.NowAndGood);		
		}

		public override IDictionary GetNodeStateProperties()
		{
			IDictionary node_state = new Hashtable();
			// Reports the mode by its enum name, the same text SaveToXML writes.
			node_state.Add("ModeType", m_mode.ToString());
			return node_state;
		}

		public override void SaveToXML(XmlWriter writer)
		{
			// Only the mode is serialized here, so LoadFromXML restores the mode and nothing else
			// from this element.
			writer.WriteElementString("ModeType", m_mode.ToString());
		}

		public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
		{
			// Any exception during loading is swallowed, leaving m_mode at whatever it held last:
			// the default multiplier or the last value parsed.
			try
			{
				// Only a non-empty ModeType element changes the mode; every other element is
				// skipped.
				while (Auxiliary.ReadAndMoveToContent(node_reader))
				{
					// entering an XML mixed property node
					if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement)
					{
						// mode node encountered
						if (node_reader.LocalName == "ModeType")
							m_mode = (ModeType)Auxiliary.EnumParse(typeof(ModeType), node_reader.ReadString());
					}
					// Stops at the closing tag of the properties block so the reader is not
					// advanced past this node's content.
					if (FunctionNode.IsTerminatingTagOfProperties(node_reader))
						break;
				}
			}
			catch
			{
				// something went wrong; however, it's probably only some graphical propertis, therefore no exception should be thrown
			}
		}

		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			// Expects Parameters to be an object array whose first element unboxes to ModeType;
			// any other value leaves the mode unchanged.
			switch ((ModeType)((object[])node_activation.Parameters)[0])
			{
				case ModeType.multiplier:
					m_mode = ModeType.multiplier;
					break;
				case ModeType.linear_function:
					m_mode = ModeType.linear_function;
					break;
			}
		}

		public override bool TypeEquals(FunctionNode other)
		{
			if (base.TypeEquals(other))
			{
				B55_to_B56_MultiplierNode temp;
				if ((temp = other as B55_to_B56_MultiplierNode) != null)
				{
					// Two nodes of this type count as the same type only when their modes match,
					// because the modes expose different parameter sets.
					return temp.Mode == this.Mode;
				}
			}
			return false;
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
			B55_to_B56_MultiplierNode temp =
				new B55_to_B56_MultiplierNode(guid);
			// Mode is set before CopyTerminals, so any use of the clone's Inputs, Outputs or
			// Parameters during the copy sees the same mode-specific collections as this node.
			temp.Mode = m_mode;
			base.CopyTerminals(temp);
			return temp;
		}
		
	}
}
