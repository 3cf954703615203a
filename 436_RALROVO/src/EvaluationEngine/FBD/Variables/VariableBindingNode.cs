/*
 * Copies one engine variable's value into another each time the node is evaluated. The constructor
 * builds one input terminal named "src" holding the source variable and one output terminal named
 * "dst" holding the destination. Evaluate copies between them, and SaveToXML and LoadFromXML
 * persist only the destination by its GUID, so the source must be attached some other way after
 * loading. Cloning is not supported.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// This type of function node should be used to transfer the value of one variable to another
	/// one. The source variable is the owner of this node object.
	/// </summary>
	public class VariableBindingNode : FunctionNode
	{
        #region Construction
        public VariableBindingNode(
            IVariable source_variable,
            IVariable destination_variable,
            Guid guid)
            : base(guid)
        {
			this.m_inputs = new TerminalCollection();
			TerminalParameters src_params;
			src_params.AllowedConnectionTypes = new Type[]
				{
					typeof(DoubleVariable),
					typeof(BoolVariable),
					typeof(Int64Variable),
					typeof(StringVariable),
					typeof(TPGVariable),
                    typeof(DateTimeVariable)
				};
			src_params.DefaultValue = null;
			src_params.Name = "src";
			src_params.ParentNode = this;
			src_params.Presence = TerminalPresence.OnlyDefault;
			src_params.Status = TerminalStatus.Enabled;
			// The two shorter constructors pass null here, so Evaluate does nothing until a source
			// variable is attached.
			src_params.Variable = source_variable;
			src_params.TerminalOrder = 0;
			this.m_inputs.AddTerminal(new InputTerminal(src_params));

			this.m_outputs = new TerminalCollection();
			TerminalParameters dst_params;
			dst_params.AllowedConnectionTypes = new Type[]
				{
					typeof(DoubleVariable),
					typeof(BoolVariable),
					typeof(Int64Variable),
					typeof(StringVariable),
					typeof(TPGVariable)
				};
			dst_params.DefaultValue = null;
			dst_params.Name = "dst";
			dst_params.ParentNode = this;
			dst_params.Presence = TerminalPresence.OnlyDefault;
			dst_params.Status = TerminalStatus.Enabled;
			// This may also be null; LoadFromXML can attach the destination later.
			dst_params.Variable = destination_variable;
			dst_params.TerminalOrder = 0;
			this.m_outputs.AddTerminal(new OutputTerminal(dst_params));
        }

        public VariableBindingNode(
            IVariable destination_variable,
            Guid guid)
            : this(null, destination_variable, guid)
        { }

        public VariableBindingNode(
            Guid guid)
            : this(null, null, guid)
        { }
        #endregion

        #region Overriden Properties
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
				// There are no parameter terminals; CopyTerminals still works because
				// CopyCollection returns early when the source collection is null.
				return null;
			}
		}
		#endregion

		#region Overrides and Overloads
		public override void Evaluate(Environment environment)
		{
			// The copy runs only when both ends are attached. For a TPGVariable destination,
			// CopyTo stores into the pending value, which becomes effective only after that
			// variable's CommitValue.
			if (Outputs["dst"].AttachedVariable != null &&
				Inputs["src"].AttachedVariable != null)
				Inputs["src"].AttachedVariable.CopyTo(Outputs["dst"].AttachedVariable);
		}
        public override void Initialize(Environment environment, InitializationReason reason)
		{
		}

		public override void SaveToXML(XmlWriter writer)
		{
			writer.WriteStartElement("ConnectedDestinationVariable");
			// The element is written even without a destination, but with no GUID attribute, so
			// LoadFromXML skips it because it checks HasAttributes.
			if (Outputs["dst"].AttachedVariable != null)
				writer.WriteAttributeString("GUID",XmlConvert.ToString(Outputs["dst"].AttachedVariable.GUID));
			writer.WriteEndElement();

		}

		public override void LoadFromXML(System.Xml.XmlReader node_reader, Evaluation engine)
		{
			while (Auxiliary.ReadAndMoveToContent(node_reader))
			{
				if(node_reader.NodeType == XmlNodeType.Element &&
					node_reader.HasAttributes &&
					node_reader.LocalName == "ConnectedDestinationVariable")  
				{
					// new Guid throws on a malformed attribute string; an unknown GUID yields null
					// and leaves the destination unchanged.
					VariableItem variableItem = engine.Variables.GetVariableItem(new Guid(Auxiliary.StringFromXMLAttribute(node_reader, "GUID")));

					if (variableItem != null)
						Outputs["dst"].AttachedVariable = variableItem.EngineVariable;
				}

				// Stops at the closing Properties tag so the reader does not consume content
				// beyond this node's properties.
				if (FunctionNode.IsTerminatingTagOfProperties(node_reader))
					break;
			}
		}

        public override FunctionNode VirtualClone(Guid guid)
        {
            throw new ArgumentException("Variable binding doesn't support cloning.");
        }
        #endregion

        #region Private Members
        private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
        #endregion
    }
}
