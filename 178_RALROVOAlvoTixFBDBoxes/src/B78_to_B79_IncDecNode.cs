/*
 * Implements a counting block that reads one 64-bit integer input x, adds or subtracts one
 * according to the selected operation, and publishes the result on y together with a complementary
 * sign pair bs/bsn. The operation lives in m_operation, which starts as inc and can be changed
 * through the Operation property, ActivateSubfunction or LoadFromXML. SaveToXML and
 * GetNodeStateProperties write it out by name, and VirtualClone and TypeEquals copy or compare it.
 * Evaluate keeps nothing between calls, so each result depends only on the current x and the
 * operation.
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
	/// <summary>
	/// B78, B79, B239. Блок счета в режиме +- от входа до выхода.
	/// </summary>
	public class B78_to_B79_IncDecNode : FunctionNode
	{
		/// <summary>
		/// INC and DEC have the same values as inc and dec, so either spelling, whether parsed from
		/// XML or passed to ActivateSubfunction, selects the same behaviour.
		/// </summary>
		public enum OperationType {inc, dec, INC = inc, DEC = dec /* 179's names */};
		#region Constructors
		///<summary>
		///Initializes a new instance of the <see cref="B78_to_B79_IncDecNode"/> class.
		///</summary>
		public B78_to_B79_IncDecNode(Guid guid)
			:base(guid)
		{
			// The terminals must exist before any evaluation, because Evaluate looks them up by
			// the names "x", "y", "bs" and "bsn".
			CreateTerminals();

			m_operation = OperationType.inc;
		}


		#region Private members
		private OperationType m_operation;
		public OperationType Operation
		{
			get
			{
				return m_operation;
			}
			set
			{
				m_operation = value;
			}
		}


		private void CreateTerminals()
		{
			//input terminals
			m_inputs = new TerminalCollection();
			// x is the only input and is mandatory; its variable is declared with initial value 0.
			Int64Variable x = new Int64Variable("x", "", 0, this);		//number
			m_inputs.AddTerminal(new InputTerminal(
				                     TerminalParameters.CreateParameters(this, x.Name,
					                                                         null, IVariable.CreateVariable(x, x.Name + "_default"),
					                                                         TerminalStatus.Good, TerminalPresence.Mandatory, typeof(Int64Variable))));

			//output terminals
			m_outputs = new TerminalCollection();
			RALROVO.EvaluationEngine.FBD.Variables.Int64Variable y = new Int64Variable("y", "", 0, this); //number
			m_outputs.AddTerminal(new OutputTerminal(
				                      TerminalParameters.CreateParameters(this, y.Name, y, IVariable.CreateVariable(y, y.Name + "_man_val"), 
					                                                          TerminalStatus.Good, TerminalPresence.Optional, typeof(Int64Variable))));
			// bs starts true and bsn false, which is the pair Evaluate writes for a non-negative
			// result; both terminals are created with Bad status.
			BoolVariable bs = new BoolVariable("bs", "", true, this);			//normal
			m_outputs.AddTerminal(new OutputTerminal(
				                      TerminalParameters.CreateParameters(this, bs.Name, bs, IVariable.CreateVariable(bs, bs.Name + "_man_val"), 
					                                                          TerminalStatus.Bad, TerminalPresence.Optional, typeof(BoolVariable))));
			BoolVariable bsn = new BoolVariable("bsn", "", false, this);	//inverted normal
			m_outputs.AddTerminal(new OutputTerminal(
				                      TerminalParameters.CreateParameters(this, bsn.Name, bsn, IVariable.CreateVariable(bsn, bsn.Name + "_man_val"), 
					                                                          TerminalStatus.Bad, TerminalPresence.Optional, typeof(BoolVariable))));

			//parameter terminals
			m_parameters = new TerminalCollection();

		}
		#endregion
		#region Public members
		public B78_to_B79_IncDecNode()
			:this(Guid.Empty)
		{
		}
		#endregion
		#endregion
		#region IFunctionNode methods
		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}
		#endregion
		#region IFunctionNodeInputsProvider and IFunctionNodeOutputsProvider implementation

		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;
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
		#endregion
		#region IFunctionNode methods
		/// <summary>
		/// Example: with dec and x = 0 the result is -1, giving y = -1, bs = false and bsn = true;
		/// with inc and x = -1 the result is 0, which counts as non-negative and gives bs = true
		/// and bsn = false.
		/// </summary>
		public override void Evaluate(Environment environment)
		{
			long outValue = Inputs["x"].Variable.GetInt64Value();
			if(m_operation == OperationType.inc)
			{
				outValue++;
			}
			if(m_operation == OperationType.dec)
			{
				outValue--;
			}
			// bs and bsn are always written as opposite values, and both are set before y.
			if (outValue >= 0)
			{
                Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			}
			else
			{
				Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			}
			Outputs["y"].Variable.SetInt64Value(outValue, ValueAttributes.NowAndGood);
		}

		/// <summary>
		/// Exposes the operation by its enum name under the key OperationType.
		/// </summary>
		public override IDictionary GetNodeStateProperties()
		{
			IDictionary rslt = new Hashtable();
			rslt.Add("OperationType", m_operation.ToString());
			return rslt;
		}

		public override void SaveToXML(XmlWriter writer)
		{
			writer.WriteElementString("OperationType", m_operation.ToString());
		}

		/// <summary>
		/// Reads child elements until the closing Properties tag, using only a non-empty
		/// OperationType element and skipping all others. Any exception ends the load silently, so
		/// m_operation keeps the value it had before the failure.
		/// </summary>
		public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
		{
			try
			{
				while (Auxiliary.ReadAndMoveToContent(node_reader))
				{
					if (node_reader.NodeType == XmlNodeType.Element &&
						!node_reader.IsEmptyElement)
					{
						if (node_reader.LocalName == "OperationType")
						{
							m_operation = (OperationType)Auxiliary.EnumParse(typeof(OperationType), node_reader.ReadString());
						}
					}
					// Все свойства должны быть загружены, если
					// обнаружен закрывающийся тег Properties
					if (IsTerminatingTagOfProperties(node_reader))
						break;
				}
			}
			catch
			{
			}
		}
		#endregion

		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			// Parameters must be an object array whose first element is an OperationType; a value
			// other than inc or dec matches no case and leaves the current operation unchanged.
			switch ((OperationType)((object[])node_activation.Parameters)[0])
			{
				case OperationType.inc:
					this.m_operation = OperationType.inc;
					break;
				case OperationType.dec:
					this.m_operation = OperationType.dec;
					break;
			}
		}

		/// <summary>
		/// Two nodes are type-equal only when the base comparison succeeds and the other node is
		/// this class with the same operation.
		/// </summary>
		public override bool TypeEquals(FunctionNode other)
		{
			if (base.TypeEquals(other))
			{
				B78_to_B79_IncDecNode o = other as B78_to_B79_IncDecNode;
				if (o != null)
				{
					return o.Operation == this.Operation;
				}
			}
			return false;
		}

		#region ICloneable Members

		/// <summary>
		/// The clone's constructor sets inc, so the operation has to be copied explicitly before
		/// CopyTerminals transfers the terminal state.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			B78_to_B79_IncDecNode clone = new B78_to_B79_IncDecNode(guid);
			clone.Operation = this.m_operation;
			CopyTerminals(clone);
			return clone;
		}

		#endregion

	}
}
