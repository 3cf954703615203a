/*
 * Picks one of sixteen numeric inputs by an integer selector and copies it to output y,
 * remembering the last accepted selection in the validsel output. CreateTerminals builds the
 * selector, x1 to x16, y and validsel once per instance, and the Inputs, Outputs and Parameters
 * properties hand these collections to the engine. Initialize resets validsel to 1 unless it names
 * an input whose status is Required. Evaluate then either accepts the new selector or falls back
 * to the remembered validsel, so that value must stay a position between 1 and 16.
 */
using System;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes 
{
  using RALROVO.EvaluationEngine.FBD;
	using RALROVO.EvaluationEngine.FBD.Variables;

  //----------------------------------------------------------------------------
	// B8_MultiplexerNode
	//----------------------------------------------------------------------------

  public class B8_MultiplexerNode : FunctionNode
  {
    //--------------------------------------------------------------------------
    #region Definitions and initializations
    //--------------------------------------------------------------------------

    private TerminalCollection m_inputs;
    private TerminalCollection m_outputs;
    private TerminalCollection m_parameters;

    private void CreateTerminals()
    {
      // ts1 and tp1 are reused as running settings for the terminals below; sel itself is Required
      // and Deletable.
      TerminalStatus ts1 = TerminalStatus.Required;
      TerminalPresence tp1 = TerminalPresence.Deletable;
      m_inputs = new TerminalCollection();
      Int64Variable var_sel = new Int64Variable("sel", "", 1,this);
      m_inputs.AddTerminal(new InputTerminal(
        TerminalParameters.CreateParameters(this, "sel", null,
        IVariable.CreateVariable(var_sel, "sel_default"), 
        ts1, tp1, typeof(Int64Variable))));
      // 1 ~ 16 
      ts1 = TerminalStatus.Required;
      // Sized 17 so that array index i matches the terminal number of xi.
      DoubleVariable[] var_x = new DoubleVariable[17];
      for(int i=1; i<=16; i++)
      {
        // Settings change just before creating the terminal that needs them: x1 is Required and
        // Deletable, x2 is Required and Permanent, and x3 to x16 are Optional and Permanent.
        if (i == 3) ts1 = TerminalStatus.Optional;
        if (i == 2) tp1 = TerminalPresence.Permanent;
        var_x[i] = new DoubleVariable("x" + i, "", 0,this);
        // Because sel was added first, xi lands at list position i, which the
        // TerminalsList[(int)sel] lookups in Initialize and Evaluate rely on; each x accepts
        // Double and Int64 variables.
        m_inputs.AddTerminal(new InputTerminal(
          TerminalParameters.CreateParameters(this, "x" + i, null,
          IVariable.CreateVariable(var_x[i], "x" + i + "_default"), 
          ts1, tp1, typeof(DoubleVariable), typeof(Int64Variable))));
      }

      m_outputs = new TerminalCollection();
      DoubleVariable var_y = new DoubleVariable("y", "", 0, this);
      m_outputs.AddTerminal(new OutputTerminal(
        TerminalParameters.CreateParameters(this, "y", var_y, 
        IVariable.CreateVariable(var_y, "y_man_val"), 
        TerminalStatus.Required, TerminalPresence.Permanent, typeof(DoubleVariable))));
      // validsel starts at 1 so that Evaluate's fallback branch reads x1 before any selector has
      // been accepted.
      Int64Variable var_valid = new Int64Variable("validsel", "", 1,this);
      m_outputs.AddTerminal(new OutputTerminal(
        TerminalParameters.CreateParameters(this, "validsel", var_valid, 
        IVariable.CreateVariable(var_valid, "validsel_man_val"), 
        TerminalStatus.Required, TerminalPresence.Permanent, typeof(Int64Variable))));

      m_parameters = new TerminalCollection();
      (this.m_outputs["validsel"] as OutputTerminal).Essential = true;
    }

    #endregion Definitions and initializations
    //--------------------------------------------------------------------------
    #region Constructors
    //--------------------------------------------------------------------------

    public B8_MultiplexerNode(Guid guid) : base(guid)
    {
      CreateTerminals();
    }

    //------------------------------------------------
    // Standard constructor

    public B8_MultiplexerNode() : this(Guid.Empty)
    {
    }

    #endregion Constructors
    //--------------------------------------------------------------------------
    #region Evaluation methods

    //------------------------------------------------

    public override void Initialize
      (RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
    {
      // Re-checks the remembered selection: validsel 2 with x2 Required stays 2, while validsel 7
      // with x7 Optional, or validsel 0, becomes 1; with the statuses as created only 1 or 2
      // survive.
      long sel_valid = this.Outputs["validsel"].Variable.GetInt64Value();
      if( 1 <= sel_valid && sel_valid <= 16 && 
        (this.Inputs.TerminalsList[(int)sel_valid] as Terminal ).Status == TerminalStatus.Required)
        // if valid input terminal of selected number exists, 
        // make output terminal status to valid and a value of selected input terminal 
        this.Outputs["validsel"].Variable.SetInt64Value(sel_valid, ValueAttributes.NowAndGood );
      else
        // if no valid input terminal of selected number, output terminal status to valid and value to 1.
        this.Outputs["validsel"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood );
    }

    //------------------------------------------------

    public override TerminalCollection Inputs 
    {
      get 
      {
        return (m_inputs);
      }
    }

    //------------------------------------------------

    public override TerminalCollection Outputs 
    {
      get 
      {
        return (m_outputs);
      }
    }

    //------------------------------------------------

    public override TerminalCollection Parameters 
    {
      get 
      {
        return (m_parameters);
      }
    }

    //------------------------------------------------

    public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
    {
      // The range test comes before the list lookup so an out-of-range selector never indexes
      // TerminalsList.
      long sel= Inputs["sel"].Variable.GetInt64Value();
      // Count exists in input terminals
      if (1 <= sel && sel <= 16 && 
        (this.Inputs.TerminalsList[(int)sel] as Terminal).Status == TerminalStatus.Required)
      {
        // An accepted selector is stored in validsel so later invalid selectors fall back to it.
        this.Outputs["validsel"].Variable.SetInt64Value(sel, ValueAttributes.NowAndGood );
        this.Outputs["y"].Variable.SetDoubleValue(
          (this.Inputs.TerminalsList[(int)sel] as Terminal).Variable.GetDoubleValue(),
          ValueAttributes.NowAndGood);
      }
      else
      {
        // Invalid selector: if sel 2 was accepted earlier and sel 20 now arrives, validsel stays 2
        // and y keeps following x2's current value.
        long validsel = this.Outputs["validsel"].Variable.GetInt64Value();
        this.Outputs["y"].Variable.SetDoubleValue(
          (this.Inputs.TerminalsList[(int)validsel] as Terminal).Variable.GetDoubleValue(),
          ValueAttributes.NowAndGood);
      }
    }

    #endregion Evaluation methods
    //--------------------------------------------------------------------------
    #region Auxiliary

    //------------------------------------------------
    // VirtualClone

    public override FunctionNode VirtualClone(Guid guid)
    {
      // The constructor gives the clone fresh terminals; CopyTerminals then transfers this node's
      // terminal data onto them.
      B8_MultiplexerNode clone = new B8_MultiplexerNode (guid);
      this.CopyTerminals(clone);
      return(clone);
    }     
    #endregion Auxiliary
    //--------------------------------------------------------------------------
  }  
}
