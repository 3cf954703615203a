/*
 * Outputs one of two integer constants, H1 when the boolean input br is true and H0 otherwise, and
 * in its plus variant adds the integer input x. Two parallel sets of input, output and parameter
 * collections are built once. The Sign field picks which set the Inputs, Outputs and Parameters
 * properties return, and so which terminals Evaluate reads. Sign is changed through
 * ActivateSubfunction, LoadFromXML or the property, written out by SaveToXML and
 * GetNodeStateProperties, copied by VirtualClone and compared by TypeEquals.
 */
using System;
using System.Collections;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes 
{
  using RALROVO.EvaluationEngine.FBD;
	using RALROVO.EvaluationEngine.FBD.Variables;
  using RALROVO.JalmeDor.SCADA.Runtime.Shared;

  //----------------------------------------------------------------------------
	// B8_to_B9_IntegerSwitchNode
	//----------------------------------------------------------------------------

  public class B8_to_B9_IntegerSwitchNode : FunctionNode
  {
    //--------------------------------------------------------------------------
    #region Definitions and initializations
    //--------------------------------------------------------------------------

    private TerminalCollection m_inputs_basic;
    /// <summary>
    /// Where names overlap, the basic and plus collections hold the same terminal objects, so br,
    /// y, H0 and H1 keep their values when Sign switches; only x differs.
    /// </summary>
    private TerminalCollection m_inputs_plus;
    private TerminalCollection m_outputs_basic;
    private TerminalCollection m_outputs_plus;
    private TerminalCollection m_parameters_basic;
    private TerminalCollection m_parameters_plus;

    /// <summary>
    /// basic: y is H0 or H1; plus: that value plus x.
    /// </summary>
    public enum SignType {basic, plus};

    /// <summary>
    /// Set to basic in CreateTerminals; decides which collection set every terminal lookup goes
    /// through.
    /// </summary>
    private SignType m_sign;
    public  SignType Sign
    {
      get {return m_sign;}
      set {m_sign = value;}
    }

    private void CreateTerminals()
    {
      TerminalStatus ts1 = TerminalStatus.Required;
      TerminalPresence tp1 = TerminalPresence.Deletable;
      // One variable is reused so each shared terminal is created once and added to both
      // collections.
      Terminal terminal;

      // Inputs: "br" is shared, "x" exists only for plus
      m_inputs_basic = new TerminalCollection();
      m_inputs_plus = new TerminalCollection();
      BoolVariable var_br = new BoolVariable("br", "", false, this);
      terminal = new InputTerminal(
        TerminalParameters.CreateParameters(this, "br", null,
        IVariable.CreateVariable(var_br, "br_default"), 
        ts1, tp1, typeof(BoolVariable)));
      m_inputs_basic.AddTerminal(terminal);
      m_inputs_plus.AddTerminal(terminal);
      // x is only in the plus input set; Evaluate reads it only when Sign is plus.
      Int64Variable var_x = new Int64Variable("x", "", 0, this);
      m_inputs_plus.AddTerminal(new InputTerminal(
        TerminalParameters.CreateParameters(this, "x", null,
        IVariable.CreateVariable(var_x, "x_default"), 
        ts1, tp1, typeof(Int64Variable))));

      // Outputs
      m_outputs_basic = new TerminalCollection();
      m_outputs_plus = new TerminalCollection();
      Int64Variable var_y = new Int64Variable("y", "", 0, this);
      terminal = new OutputTerminal(
        TerminalParameters.CreateParameters(this, "y", var_y, 
        IVariable.CreateVariable(var_y, "y_man_val"), 
        ts1, TerminalPresence.Permanent, typeof(Int64Variable)));
      m_outputs_basic.AddTerminal(terminal);
      m_outputs_plus.AddTerminal(terminal);

      // Parameters
      m_parameters_basic = new TerminalCollection();
      m_parameters_plus = new TerminalCollection();
      // H0 and H1 are Optional, Permanent and default to 0, so an unchanged parameter yields 0, or
      // just x in plus mode.
      Int64Variable var_H0 = new Int64Variable("H0", "", 0, this);
      terminal = new ParameterTerminal(
        TerminalParameters.CreateParameters(this, "H0", var_H0, 
        IVariable.CreateVariable( var_H0, "H0_default"), 
        TerminalStatus.Optional, TerminalPresence.Permanent, 
        typeof(Int64Variable)));
      m_parameters_basic.AddTerminal(terminal);
      m_parameters_plus.AddTerminal(terminal);
      Int64Variable var_H1 = new Int64Variable("H1", "", 0, this);
      terminal = new ParameterTerminal(
        TerminalParameters.CreateParameters(this, "H1", var_H1, 
        IVariable.CreateVariable( var_H1, "H1_default"), 
        TerminalStatus.Optional, TerminalPresence.Permanent, 
        typeof(Int64Variable)));
      m_parameters_basic.AddTerminal(terminal);
      m_parameters_plus.AddTerminal(terminal);

      m_sign = SignType.basic;
    }

    #endregion Definitions and initializations
    //--------------------------------------------------------------------------
    #region Constructors
    //--------------------------------------------------------------------------

    public B8_to_B9_IntegerSwitchNode(Guid guid) : base(guid)
    {
      CreateTerminals();
    }

    //------------------------------------------------
    // Standard constructor

    public B8_to_B9_IntegerSwitchNode() : this(Guid.Empty)
    {
    }

    #endregion Constructors
    //--------------------------------------------------------------------------
    #region Evaluation methods

    //------------------------------------------------

    public override void Initialize
      (RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
    {
    }

    //------------------------------------------------

    public override TerminalCollection Inputs 
    {
      get 
      {
        // A Sign value outside the enum, such as a cast of an undefined number, reaches the
        // default branch and throws; Outputs and Parameters behave the same way.
        switch (m_sign)
        {
        case SignType.basic: 
          return (m_inputs_basic);
        case SignType.plus:
          return (m_inputs_plus);
        default:
          throw (new Exception("B8_to_B9_IntegerSwitchNode.Inputs: This point in the source code should never be reached!"));
        }
      }
    }

    //------------------------------------------------

    public override TerminalCollection Outputs 
    {
      get 
      {
        switch (m_sign)
        {
        case SignType.basic: 
          return (m_outputs_basic);
        case SignType.plus:
          return (m_outputs_plus);
        default:
          throw (new Exception("B8_to_B9_IntegerSwitchNode.Outputs: This point in the source code should never be reached!"));
        }
      }
    }

    //------------------------------------------------

    public override TerminalCollection Parameters 
    {
      get 
      {
        switch (m_sign)
        {
        case SignType.basic: 
          return (m_parameters_basic);
        case SignType.plus:
          return (m_parameters_plus);
        default:
          throw (new Exception("B8_to_B9_IntegerSwitchNode.Parameters: This point in the source code should never be reached!"));
        }
      }
    }

    //------------------------------------------------

    public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
    {
      // Example: br true, H1 = 10, H0 = 4, x = 3 gives y = 10 in basic and 13 in plus; br false
      // gives 4 or 7.
      long y = 0;
      if (this.Inputs["br"].Variable.GetBoolValue())
        y = this.Parameters["H1"].Variable.GetInt64Value();
      else
        y = this.Parameters["H0"].Variable.GetInt64Value();
      if (m_sign == SignType.plus)
        y += this.Inputs["x"].Variable.GetInt64Value();
      this.Outputs["y"].Variable.SetInt64Value(y, ValueAttributes.NowAndGood );
    }

    #endregion Evaluation methods
    //--------------------------------------------------------------------------
    #region State properties

    //------------------------------------------------

    public override IDictionary GetNodeStateProperties()
    {
  		// Reports the variant by its enum name, basic or plus.
  		Hashtable result = new Hashtable();
      result.Add("SignType", m_sign.ToString());
      return(result);
    }

    #endregion State properties
    //--------------------------------------------------------------------------
    #region Saving and loading

    //------------------------------------------------

    public override void SaveToXML(System.Xml.XmlWriter writer)
    {
      // Only the variant is written; LoadFromXML looks for this same SignType element name.
      writer.WriteElementString("SignType", m_sign.ToString());
    }

    //------------------------------------------------

    public override void LoadFromXML(System.Xml.XmlReader node_reader, Evaluation engine)
    {
      // Any exception ends loading without error, leaving m_sign at whatever it held, basic for a
      // newly built node.
      try
      {
        // Reads forward until the closing tag of the node's properties, taking SignType from
        // non-empty elements and passing over other elements.
        while(Auxiliary.ReadAndMoveToContent(node_reader))
        {
          if (node_reader.NodeType == System.Xml.XmlNodeType.Element && !node_reader.IsEmptyElement)
          {
						if (node_reader.LocalName == "SignType")
            {
							m_sign = (SignType) Auxiliary.EnumParse(typeof( SignType ), node_reader.ReadString());
            }
          }
          if (IsTerminatingTagOfProperties( node_reader ))
            break;
        }
      }
      catch
      {
      }
    }

    #endregion Saving and loading
    //--------------------------------------------------------------------------
    #region Subfunctions

    public override void ActivateSubfunction( NodeActivation node_activation )
    {
      // The first element of the activation parameters is expected to hold a SignType; a value
      // other than basic or plus falls through the switch and leaves m_sign unchanged.
      SignType sign = (SignType) (((object[]) node_activation.Parameters)[0]);
      switch (sign)
      {
      case SignType.basic: 
        {
          m_sign = SignType.basic;
        } break;
      case SignType.plus: 
        {
          m_sign = SignType.plus;
        } break;
      }
    }

    #endregion Subfunctions
    //--------------------------------------------------------------------------
    #region Auxiliary

    public override bool TypeEquals(FunctionNode other)
    {
      // Two nodes count as the same type only if the base check passes, the other is also this
      // class, and both have the same Sign.
      if (base.TypeEquals(other))
      {
        B8_to_B9_IntegerSwitchNode other_node = other as B8_to_B9_IntegerSwitchNode;
        if (other_node != null)
        {
          return(other_node.Sign == this.Sign);
        }
      }
      return (false);
    }

    //------------------------------------------------
    // VirtualClone

    public override FunctionNode VirtualClone(Guid guid)
    {
      B8_to_B9_IntegerSwitchNode clone = new B8_to_B9_IntegerSwitchNode(guid);
      // Sign is set before CopyTerminals so the clone already exposes the collections of the same
      // variant when terminals are copied.
      clone.Sign = m_sign;
      this.CopyTerminals(clone);
      return(clone);
    }         
    
    #endregion Auxiliary
    //--------------------------------------------------------------------------
  }  
}
