using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
  /// <summary>
  /// Function block that reports the sign of input x on two complementary boolean outputs, bs and
  /// bsn.
  /// </summary>
  public class B60_SgnNode : FunctionNode
  {
    private TerminalCollection m_inputs;
    private TerminalCollection m_outputs;
    private TerminalCollection m_parameters;

    private void CreateTerminals()
    {
    m_inputs = new TerminalCollection();
    // Input x accepts a double or an Int64 variable and is read as a double in Evaluate.
    m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"), TerminalStatus.Essential, TerminalPresence.MustExist, typeof(DoubleVariable), typeof(Int64Variable))));
    m_outputs = new TerminalCollection();
    // The default of bs is true and of bsn is false, which matches the result for the x default of
    // 0.
    m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bs", new BoolVariable("bs", "", true, this), IVariable.CreateVariable(new BoolVariable("bs", "", true, this), "bs_man_val"), TerminalStatus.Essential, TerminalPresence.Optional, typeof(BoolVariable))));
    m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bsn", new BoolVariable("bsn", "", false, this), IVariable.CreateVariable(new BoolVariable("bsn", "", false, this), "bsn_man_val"), TerminalStatus.Normal, TerminalPresence.Optional, typeof(BoolVariable))));
    m_parameters = new TerminalCollection();
    }

    /// <summary>
    /// Constructor. Automatically creates the required terminals.
    /// </summary>
    /// <param name="guid">Specified unique ID of the node.</param>
    public B60_SgnNode(Guid guid) : base(guid)
    {
      CreateTerminals();
    }

    public B60_SgnNode() : this(Guid.Empty)
    {
    }

   
    /// <summary>
    /// Nothing to prepare here; the outputs depend only on the current input.
    /// </summary>
    public override void Initialize(Environment environment, InitializationReason reason)
    {
    }

    /// <summary>
    /// Customized box inputs.
    /// </summary>
    public override TerminalCollection Inputs
    {
      get
      {
        return m_inputs;
      }
    }

    /// <summary>
    /// Current box outputs.
    /// </summary>
    public override TerminalCollection Outputs
    {
      get
      {
        return m_outputs;
      }
    }

    /// <summary>
    /// Current box parameters.
    /// </summary>
    public override TerminalCollection Parameters
    {
      get
      {
        return m_parameters;
      }
    }

    /// <summary>
    /// Customized box evaluation under the specified environment.
    /// </summary>
    /// <param name="environment">Specified environment. </param>
    public override void Evaluate(Environment environment)
    {
      double valueX=Inputs["x"].Variable.GetDoubleValue();
      
      // Zero counts as non-negative, so x = 0 gives bs true and bsn false. A NaN input fails this
      // test and takes the negative branch.
      if (valueX>=0)
      {
	      // Both outputs are written on every evaluation, so bs and bsn always hold opposite
	      // values.
	      Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
	      Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
      }
      else
      {
	      Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
	      Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
      }
    }

    /// <summary>
    /// Produces a virtual clone of the function node by copying all states from the instance.
    /// </summary>
    /// <param name="guid">Prescribed node Guid. If set to Guid.Empty the clone will get a new Guid.</param>
    /// <returns>The virtual clone.</returns>
    public override FunctionNode VirtualClone(Guid guid)
    {
      B60_SgnNode clone = new B60_SgnNode(guid);

      base.CopyTerminals(clone);

      return clone;
    }

  }
}
