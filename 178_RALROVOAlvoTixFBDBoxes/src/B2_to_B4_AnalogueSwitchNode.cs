/*
 * Implements an analogue switch block that picks one of two parameter values, H0 or H1, according
 * to the boolean input br. In plus or minus mode it then adds that value to, or subtracts it from,
 * the analogue input x. The mode held in m_sign decides which of three prebuilt terminal sets
 * Inputs, Outputs and Parameters return. The sets share terminal objects, so changing the mode
 * only changes which terminals are visible. The mode is set through Sign, ActivateSubfunction or
 * LoadFromXML, saved by SaveToXML, compared in TypeEquals and carried over by VirtualClone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Summary description for B2_to_B4_AnalogueSwitchNode.
	/// </summary>
	public class B2_to_B4_AnalogueSwitchNode : FunctionNode
	{

		public enum SignType
		{
			/// <summary>
			/// The capitalised members below have the same values as the lowercase ones, so Basic
			/// == basic and so on, and every comparison in this class treats them alike.
			/// </summary>
			basic = 0,
			plus = 1,
			minus = 2,
			// 179's names
			Basic = basic, Plus = plus, Minus = minus,
		};

		#region Input/Output/Parameter terminals

		/// <summary>
		/// Each mode has its own collection object, but the br, x, y, H0 and H1 terminals are
		/// single instances placed into several collections.
		/// </summary>
		private TerminalCollection m_inputs_basic;
		private TerminalCollection m_inputs_plus;
		private TerminalCollection m_inputs_minus;

		private TerminalCollection m_outputs_basic;
		private TerminalCollection m_outputs_plus;
		private TerminalCollection m_outputs_minus;

		private TerminalCollection m_parameters_basic;
		private TerminalCollection m_parameters_plus;
		private TerminalCollection m_parameters_minus;

		/// <summary>
		/// Selects the terminal set and the arithmetic in Evaluate; CreateTerminals sets it to
		/// basic.
		/// </summary>
		private SignType m_sign;

		/// <summary>
		/// Parameter: Sign type
		/// </summary>
		public SignType Sign
		{
			get
			{
				return m_sign;
			}
			set
			{
				// Only the stored mode changes; no terminals are rebuilt, and the next Inputs,
				// Outputs or Parameters call returns the other mode's collections.
				m_sign = value;
			}
		}

		/// <summary>
		/// Create all terminals
		/// </summary>
		private void CreateTerminals()
		{
			// inputs

			this.m_inputs_basic = new TerminalCollection();
			this.m_inputs_plus = new TerminalCollection();
			this.m_inputs_minus = new TerminalCollection();

			// Holds the terminal just created, so that the same instance can also be added to the
			// other modes' collections.
			Terminal terminal;
			this.m_inputs_basic.AddTerminal(
				terminal=new InputTerminal( TerminalParameters.CreateParameters(this, "br",
				null,
				IVariable.CreateVariable(new BoolVariable("br", "", false, this), "br_default"),
				TerminalStatus.VALID, TerminalPresence.ANY,
				new Type[]{typeof(BoolVariable)})));

			// br is present in all three modes, because every mode chooses between H0 and H1.
			m_inputs_plus.AddTerminal(terminal);
			m_inputs_minus.AddTerminal(terminal);

			this.m_inputs_plus.AddTerminal(
				terminal=new InputTerminal( TerminalParameters.CreateParameters(this, "x",
				null,
				IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"),
				TerminalStatus.VALID, TerminalPresence.ANY,
				new Type[]{typeof(DoubleVariable), typeof(Int64Variable)})));

			// x goes only into the plus and minus sets; basic mode has no analogue input.
			m_inputs_minus.AddTerminal(terminal);

			// outputs
			this.m_outputs_basic = new TerminalCollection();
			this.m_outputs_plus = new TerminalCollection();
			this.m_outputs_minus = new TerminalCollection();

			DoubleVariable y = new DoubleVariable("y", "", 0, this);
			this.m_outputs_basic.AddTerminal(
				terminal=new OutputTerminal( TerminalParameters.CreateParameters(this, "y",
				y,
				IVariable.CreateVariable(y, "y_man_val"),
				TerminalStatus.VALID, TerminalPresence.REQUIRED_IMMEDIATE_ACTIVATION,
				new Type[]{typeof(DoubleVariable)})));

			// The single y terminal is shared by every mode.
			m_outputs_plus.AddTerminal(terminal);
			m_outputs_minus.AddTerminal(terminal);

			// parameters
			this.m_parameters_basic = new TerminalCollection();
			this.m_parameters_plus = new TerminalCollection();
			this.m_parameters_minus = new TerminalCollection();

			DoubleVariable h0 = new DoubleVariable("H0", "", 0, this);
			this.m_parameters_basic.AddTerminal(
				terminal=new ParameterTerminal( TerminalParameters.CreateParameters(this, "H0",
				h0,
				IVariable.CreateVariable(h0, "H0_default"),
				TerminalStatus.UNDEFINED, TerminalPresence.REQUIRED_IMMEDIATE_ACTIVATION,
				new Type[]{typeof(DoubleVariable), typeof(Int64Variable)})));

			// H0 and H1 are each shared by all three parameter sets.
			m_parameters_plus.AddTerminal(terminal);
			m_parameters_minus.AddTerminal(terminal);


			DoubleVariable h1 = new DoubleVariable("H1", "", 0, this);
			this.m_parameters_basic.AddTerminal(
				terminal=new ParameterTerminal( TerminalParameters.CreateParameters(this, "H1",
				h1,
				IVariable.CreateVariable(h1, "H1_default"),
				TerminalStatus.UNDEFINED, TerminalPresence.REQUIRED_IMMEDIATE_ACTIVATION,
				new Type[]{typeof(DoubleVariable), typeof(Int64Variable)})));

			m_parameters_plus.AddTerminal(terminal);
			m_parameters_minus.AddTerminal(terminal);

			m_sign = SignType.basic;
		}

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="guid"></param>
		public B2_to_B4_AnalogueSwitchNode(Guid guid)
			: base(guid)
		{
			this.CreateTerminals();
		}

		/// <summary>
		/// Void constructor
		/// </summary>
		public B2_to_B4_AnalogueSwitchNode()
			: this(Guid.Empty)
		{
		}

		#region Evaluation engine interface implementation

		/// <summary>
		/// Nothing to initialize
		/// </summary>
		/// <param name="environment">Evaluation environment properties</param>
		/// <param name="reason">Reason of the initialization</param>
		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}

		/// <summary>
		/// Inputs
		/// </summary>
		public override TerminalCollection Inputs
		{
			get
			{
				if (m_sign == SignType.basic)
				{
					return this.m_inputs_basic;
				}
				else if (m_sign == SignType.plus)
				{
					return this.m_inputs_plus;
				}
				else if (m_sign == SignType.minus)
				{
					return this.m_inputs_minus;
				}

				// Reached only when m_sign holds an integer outside the three defined values, for
				// example through a cast.
				throw new Exception("B2_to_B4_AnalogueSwitchNode.Inputs: This point in the source code should never be reached!");
			}
		}

		/// <summary>
		/// Outputs
		/// </summary>
		public override TerminalCollection Outputs
		{
			get
			{
				if (m_sign == SignType.basic)
				{
					return this.m_outputs_basic;
				}
				else if (m_sign == SignType.plus)
				{
					return this.m_outputs_plus;
				}
				else if (m_sign == SignType.minus)
				{
					return this.m_outputs_minus;
				}

				throw new Exception("B2_to_B4_AnalogueSwitchNode.Outputs: This point in the source code should never be reached!");
			}
		}

		/// <summary>
		/// Parameters
		/// </summary>
		public override TerminalCollection Parameters
		{
			get
			{
				if (m_sign == SignType.basic)
				{
					return this.m_parameters_basic;
				}
				else if (m_sign == SignType.plus)
				{
					return this.m_parameters_plus;
				}
				else if (m_sign == SignType.minus)
				{
					return this.m_parameters_minus;
				}

				throw new Exception("B2_to_B4_AnalogueSwitchNode.Parameters: This point in the source code should never be reached!");
			}
		}

		/// <summary>
		/// Analogue 2-to-4 switch
		/// </summary>
		/// <param name="environment">Evaluation environment properties</param>
		public override void Evaluate(Environment environment)
		{
			double val = 0.0;

			// br true selects H1 and false selects H0. For example, with H0 = 2 and H1 = 5, br
			// true gives val = 5.
			if (this.Inputs["br"].Variable.GetBoolValue())
			{
				val = this.Parameters["H1"].Variable.GetDoubleValue();
			}
			else
			{
				val = this.Parameters["H0"].Variable.GetDoubleValue();
			}

			if (m_sign == SignType.minus || m_sign == SignType.plus)
			{
				if (m_sign == SignType.minus)
				{
					// Negating before adding x makes minus mode compute x − H. With val = 5 and x
					// = 10, plus gives 15 and minus gives 5, while basic outputs 5 unchanged.
					val *= -1.0;
				}

				val += this.Inputs["x"].Variable.GetDoubleValue();
			}

			this.Outputs["y"].Variable.SetDoubleValue(val, ValueAttributes.NowAndGood);
		}


		#endregion


		#region Node XML persistency members and other services

		/// <summary>
		/// Give all variables representing the internal state of the node to the user 
		/// </summary>
		/// <returns>Dictionary of state variable name and value expressed as string</returns>
		public override IDictionary GetNodeStateProperties()
		{
			IDictionary properties = (IDictionary)new Hashtable();

			// The mode is reported as its enum name, so a caller sees the text of the name rather
			// than its number.
			properties.Add("SignType", m_sign.ToString());


			return properties;
		}

		/// <summary>
		/// Writes the node internal properties to an XML stream.
		/// </summary>
		/// <param name="writer">XML writer</param>
		public override void SaveToXML(XmlWriter writer)
		{
			// Only the mode is written here; LoadFromXML reads it back from the SignType element.
			writer.WriteElementString("SignType", m_sign.ToString());

		}


		/// <summary>
		/// Reads the node properties from XML 
		/// </summary>
		/// <param name="node_reader">XML node reader</param>
		/// <param name="engine">Evaluation engine owner</param>
		public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
		{
			try
			{
				// The loop reads elements until the properties' closing tag; empty elements are
				// skipped. Because any exception is swallowed, a malformed value leaves m_sign as
				// it was before loading.
				while (Auxiliary.ReadAndMoveToContent(node_reader))
				{
					if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement)
					{
						if (node_reader.LocalName == "SignType")
						{
							this.m_sign = (SignType)Auxiliary.EnumParse(typeof(SignType), node_reader.ReadString());
						}

					}

					if (FunctionNode.IsTerminatingTagOfProperties(node_reader))
						break;
				}
			}
			catch {}
		}
		/// <summary>
		/// If this node represents an obsolete node, the function returns true
		/// triggering a node replacement procedure.
		/// </summary>
		/// <returns>True if the node is obsolete</returns>
		public override bool IsObsoleteNode()
		{
			// Only minus mode counts as obsolete; basic and plus return false.
			if (this.m_sign == SignType.minus)
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// Activate subnode
		/// </summary>
		/// <param name="node_activation">Subnode activation request</param>
		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			// Parameters must be an object array whose first element is a SignType; anything else
			// makes the cast throw. A value outside the three cases leaves m_sign unchanged.
			SignType sign = (SignType)((object[])node_activation.Parameters)[0];
			switch (sign)
			{
				case SignType.basic:
					this.m_sign = SignType.basic;
					break;

				case SignType.plus:
					this.m_sign = SignType.plus;
					break;

				case SignType.minus:
					this.m_sign = SignType.minus;
					break;
			}
		}

		#endregion


		/// <summary>
		/// Check whether two function nodes are identical
		/// </summary>
		/// <param name="other">Function node to be compared with</param>	
		/// <returns>True if nodes are equal</returns>
		public override bool TypeEquals(FunctionNode other)
		{
			// Nodes match only if the base check passes, the other node is this type and both have
			// the same Sign, since the mode changes the terminal set and the output.
			if (base.TypeEquals(other))
			{
				B2_to_B4_AnalogueSwitchNode other_properly_typed=other as B2_to_B4_AnalogueSwitchNode;

				if (other_properly_typed!=null)
				{
					return other_properly_typed.Sign==this.Sign;
				}
			}

			return false;
		}

		/// <summary>
		/// Make clone of the object;
		/// </summary>
		/// <returns>Cloned object</returns>
		public override FunctionNode VirtualClone(Guid guid)
		{
			B2_to_B4_AnalogueSwitchNode return_value=new B2_to_B4_AnalogueSwitchNode(guid);
			// The sign is set before CopyTerminals, so the clone's Inputs, Outputs and Parameters
			// already return the same mode's collections when the copy runs.
			return_value.Sign=this.m_sign;

			base.CopyTerminals(return_value);			
			return return_value;
		}

	}
}
