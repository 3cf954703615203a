/*
 * Computes OR, NOR, XOR, AND or NAND over up to sixteen boolean inputs, taking the operation from
 * a mode field that can be set through the Operation property, ActivateSubfunction, XML loading or
 * cloning. CreateTerminals registers inputs bx1 to bx16 in that order, and Evaluate reads them by
 * list position, so that order is what maps index i-1 to bx i. Only visible inputs take part;
 * hidden ones are ignored. Each evaluation writes by and its inverse byn. The mode is stored in
 * XML and state properties by enum name and read back by that name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// BD3_to_BD7_LogicalOperationsNode implements FBD Functinal Block
    /// </summary>
    /// <remarks>
    /// </remarks>
	public class BD3_to_BD7_LogicalOperationsNode : FunctionNode
	{
        //  /------------------------------------
        //  -----Data---------------------------
        //  \---------------------------------
        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;

        /// <summary>
        /// SaveToXML writes and LoadFromXML parses these member names, so renaming a member changes
        /// the stored text.
        /// </summary>
        public enum OperationType {OR,NOR,XOR,AND,NAND}

        /// <summary>
        /// New nodes start as OR until a mode is applied.
        /// </summary>
        private OperationType m_operation = OperationType.OR;
        public OperationType Operation
        {
            get { return m_operation; }
            set { m_operation = value; }
        }

        //  /------------------------------------
        //  -----Methods-------------------------
        //  \---------------------------------
        void CreateTerminals()
		{
            //  --- Create def. values
            //      (to allow terminals turn into variables)
            TerminalStatus status = TerminalStatus.Visible;
            // presence starts Optional but is switched to Required on the first iteration and
            // never reset, so all sixteen inputs end up Required.
            TerminalPresence presence = TerminalPresence.Optional;
            //  --- Input
            m_inputs = new TerminalCollection();
            status = TerminalStatus.Visible;
            // Size 17 lets the array be indexed by the 1-based input number; slot 0 stays unused.
            BoolVariable[] def_bx = new BoolVariable[16 + 1];
            for (int i = 1; i <= (16); i++)
            {
                // bx1 and bx2 stay visible; from bx3 on the status is Hidden for the rest of the
                // loop, so bx3 to bx16 start hidden.
                if (i == 3)
                    status = TerminalStatus.Hidden;
                if (i == 1)
                    presence = TerminalPresence.Required;
                def_bx[i] = new BoolVariable("bx" + i.ToString(), "", false, this);
                // Input terminals carry no own variable (null), only a false default variable.
                m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bx" + i.ToString(), null, IVariable.CreateVariable(def_bx[i], "bx" + i.ToString() + "_default"), status, presence, typeof(BoolVariable))));
            }

            // create output terminal
            m_outputs = new TerminalCollection();
            BoolVariable by = new BoolVariable("by", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by", by, IVariable.CreateVariable(by, "by_man_val"), TerminalStatus.Visible, TerminalPresence.Required, typeof(BoolVariable))));
            BoolVariable byn = new BoolVariable("byn", "", true, this);
            // byn starts true as the complement of by and is hidden by default.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "byn", byn, IVariable.CreateVariable(byn, "byn_man_val"), TerminalStatus.Hidden, TerminalPresence.Required, typeof(BoolVariable))));
            
            // The collection stays empty: the mode lives in m_operation, not in a terminal.
            m_parameters = new TerminalCollection();
		}

        #region IBaseNode interface Methods

		public BD3_to_BD7_LogicalOperationsNode( Guid guid ) : base( guid )
		{
			CreateTerminals();
		}
        
        public BD3_to_BD7_LogicalOperationsNode() : this(Guid.Empty)
		{
		}

        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // Nothing to do here
        }

        #endregion

        #region IFunctionNode interface implementation

        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }
        
        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }
        
        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }
        
		public override void Evaluate(Environment environment)
		{
            // undefined stays true only when none of the sixteen inputs is visible.
            bool undefined = true;
            for (int i = 1; i <= 16; i++)
            {
                // Terminals are taken by position, relying on the bx1 to bx16 order used in
                // CreateTerminals.
                Terminal t = Inputs.TerminalsList[(i - 1)] as Terminal;

                if (t.Status == TerminalStatus.Visible)
                {
                    undefined = false;
                    break; // Emulates Exit For
                }
            }

            bool out_val = false;

            if (undefined)
            {
                // With no visible input each mode gives a fixed value: NOR and NAND give true,
                // while OR, XOR and AND give false.
                switch (m_operation)
                {
                    case OperationType.OR:
                        out_val = false;
                        break;

                    case OperationType.NOR:
                        out_val = true;
                        break;

                    case OperationType.XOR:
                        out_val = false;
                        break;

                    case OperationType.AND:
                        out_val = false;
                        break;

                    case OperationType.NAND:
                        out_val = true;
                        break;
                }

                // set the outputs
                Outputs["by"].Variable.SetBoolValue(out_val, ValueAttributes.NowAndGood);
                Outputs["byn"].Variable.SetBoolValue(!out_val, ValueAttributes.NowAndGood);

                // We are done here...
                return;
            }
            else
            {
                // oneinputtrue ends true only when no visible input is true; any visible true
                // input clears it.
                bool oneinputtrue = true;
                for (int i = 1; i <= 16; i++)
                {
                    Terminal t = Inputs.TerminalsList[(i - 1)] as Terminal;

                    if (t.Status == TerminalStatus.Visible && (t.Variable.GetBoolValue()))
                    {
                        oneinputtrue = false;
                        break; // Emulates Exit For
                    }
                }

                // allinputsfalse ends true only when no visible input is false, that is when every
                // visible input is true.
                bool allinputsfalse = true;
                for (int i = 1; i <= 16; i++)
                {
                    Terminal t = Inputs.TerminalsList[(i - 1)] as Terminal;

                    if (t.Status == TerminalStatus.Visible && (!t.Variable.GetBoolValue()))
                    {
                        allinputsfalse = false;
                        break; // Emulates Exit For
                    }
                }

                switch (m_operation)
                {
                    case OperationType.OR:

                        // OR is false only when no visible input is true.
                        if (oneinputtrue)
                            out_val = false;
                        else
                            out_val = true;
                        break;

                    case OperationType.NOR:

                        // NOR is the inverse of the OR branch.
                        if (oneinputtrue)
                            out_val = true;
                        else
                            out_val = false;
                        break;

                    case OperationType.XOR:
                        // XOR is true only when the visible inputs are mixed. Example: bx1 true,
                        // bx2 true and bx3 false, all visible, give true, while all true or all
                        // false give false.
                        if ((oneinputtrue || allinputsfalse))
                            out_val = false;
                        else
                            out_val = true;
                        break;

                    case OperationType.AND:

                        // AND is true only when every visible input is true.
                        if (allinputsfalse)
                            out_val = true;
                        else
                            out_val = false;
                        break;

                    case OperationType.NAND:

                        // NAND is the inverse of the AND branch.
                        if (allinputsfalse)
                            out_val = false;
                        else
                            out_val = true;
                        break;
                }
            }

            // set the outputs
            Outputs["by"].Variable.SetBoolValue(out_val, ValueAttributes.NowAndGood);
            // byn is always written as the inverse of by.
            Outputs["byn"].Variable.SetBoolValue(!out_val, ValueAttributes.NowAndGood);
        }

        #endregion

        #region IStatePropertiesProvider

        public override IDictionary GetNodeStateProperties()
        {
            Hashtable properties = new Hashtable();

            // The key and text match the element that SaveToXML writes.
            properties.Add("OperationType", m_operation.ToString());

            return properties;
        }

        public override void SaveToXML(XmlWriter writer)
        {
            writer.WriteElementString("OperationType", m_operation.ToString());
        }

        public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
        {
            try
            {
                // Reads forward element by element. Only a non-empty OperationType element changes
                // the mode; other elements are skipped. Any exception ends loading quietly,
                // keeping whatever mode was set before it.
                while (Auxiliary.ReadAndMoveToContent(node_reader))
                {
                    if (node_reader.NodeType == XmlNodeType.Element)
                    {
                        if (!node_reader.IsEmptyElement)
                        {
                            switch (node_reader.LocalName)
                            {
                                case "OperationType":
                                    // The element text is parsed as an enum member name.
                                    m_operation = (OperationType)Auxiliary.EnumParse(typeof(OperationType), node_reader.ReadString());
                                    break;

                                default:
                                    break;
                            }
                        }
                    }

                    // End the loop once we run into the terminating tag of the properties.
                    if (IsTerminatingTagOfProperties(node_reader))
                        break;
                }
            }
            catch { }
        }

        #endregion // IStatePropertiesProvider

        #region IFunctionNode interface methods

        public override void ActivateSubfunction(NodeActivation node_activation)
        {
            // Parameters is cast to an object array and its first element is unboxed to
            // OperationType. A value outside the five named members matches no case and leaves the
            // current mode unchanged.
            OperationType opt = (OperationType)((System.Object[])node_activation.Parameters)[0];
            switch (opt)
            {
                case OperationType.OR:
                    m_operation = OperationType.OR;
                    break;
                case OperationType.NOR:
                    m_operation = OperationType.NOR;
                    break;
                case OperationType.XOR:
                    m_operation = OperationType.XOR;
                    break;
                case OperationType.AND:
                    m_operation = OperationType.AND;
                    break;
                case OperationType.NAND:
                    m_operation = OperationType.NAND;
                    break;
            }
        }

        public override bool TypeEquals(FunctionNode other)
        {
            if (base.TypeEquals(other))
            {
                BD3_to_BD7_LogicalOperationsNode another = other as BD3_to_BD7_LogicalOperationsNode;
                if (another != null)
                {
                    // Two nodes count as the same type only when the base check passes and both
                    // use the same operation.
                    return another.Operation == Operation;
                }
            }

            // Also reached for a node of another class that passes the base check.
            return false;
        }

        public override FunctionNode VirtualClone( Guid guid )
		{
			BD3_to_BD7_LogicalOperationsNode clone = new BD3_to_BD7_LogicalOperationsNode(guid);
			// The mode has to be copied explicitly because the constructor always starts the clone
			// at OR.
			clone.Operation = m_operation;
			
            // CopyTerminals is applied after the clone has built its own sixteen inputs and two
            // outputs.
            CopyTerminals(clone);

			return clone;
		}

        #endregion
	}
}
