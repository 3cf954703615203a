/*
 * Drives output y toward input x along a ramp instead of jumping, using Tup seconds per captured
 * gap when rising and Tdn when falling. Initialize seeds the input memory and y with the current
 * input, so the first Evaluate starts with no gap. Each Evaluate compares the new input with the
 * previous output and picks the time constant. It then advances y by a rate times the simulation
 * step, and snaps to the input once the step would overshoot. The bs and bsn outputs follow the
 * sign of y on every write.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
  /**
   * <summary>The B85 provides variable slew rate limit function with separate rise and fall times.</summary>
   */
  public class B85_VariableSlewRateLimitNode : FunctionNode
  {
    #region private

    private TerminalCollection m_inputs;
    private TerminalCollection m_outputs;
    private TerminalCollection m_parameters;
    private double m_max_derivation;


    DoubleVariableMemory            m_memx;
    /// <summary>
    /// Gap between input and output, recaptured only when the input memory reports a change; the
    /// ramp rate is derived from it.
    /// </summary>
    private double m_difference;

    private void CreateTerminals()
    {
      m_inputs = new TerminalCollection();
      m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"),
        TerminalStatus.Defined, TerminalPresence.Optional, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

      m_outputs = new TerminalCollection();
      DoubleVariable y = new DoubleVariable("y", "", 0, this);
      m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", y, IVariable.CreateVariable(y, "y_man_val"),
        TerminalStatus.Defined, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable) })));
      BoolVariable bs = new BoolVariable("bs", "", true, this);
      m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bs", bs, IVariable.CreateVariable(bs, "bs_man_val"),
        TerminalStatus.UnDefined, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable) })));
      BoolVariable bsn = new BoolVariable("bsn", "", false, this);
	  m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bsn", bsn, IVariable.CreateVariable(bsn, "bsn_man_val"),
		TerminalStatus.UnDefined, TerminalPresence.Mandatory, new Type[] { typeof(BoolVariable) })));


      m_parameters = new TerminalCollection();
      // Tup and Tdn both default to 300 seconds.
      DoubleVariable tup = new DoubleVariable("Tup", "s", 300, this);
      m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tup", tup, IVariable.CreateVariable(tup, "Tup_default"),
        TerminalStatus.UnDefined, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));
      DoubleVariable tdn = new DoubleVariable("Tdn", "s", 300, this);
      m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tdn", tdn, IVariable.CreateVariable(tdn, "Tdn_default"), 
        TerminalStatus.UnDefined, TerminalPresence.Mandatory, new Type[] { typeof(DoubleVariable), typeof(Int64Variable) })));

      m_max_derivation = 0;
      m_difference = 0;

      m_memx = 
        new DoubleVariableMemory();

      ((OutputTerminal)m_outputs["y"]).Essential = true;
    }

    #endregion
    public B85_VariableSlewRateLimitNode(Guid guid) : base(guid)
    {
      CreateTerminals();
    }

    public B85_VariableSlewRateLimitNode() : this(Guid.Empty)
    {
   
    }

    public override void Initialize(Environment environment,
      InitializationReason reason)
    {      
      double in_value         = Inputs["x"].Variable.GetDoubleValue();
      
      m_memx.Initialize(in_value);

      SetOutput(in_value);
      Outputs["y"].Variable.CommitValue(true, true);

    }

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
      m_memx.Val       = Inputs["x"].Variable.GetDoubleValue();
      // The previous output is the starting point of this step's ramp.
      double out_val   = Outputs["y"].Variable.GetDoubleValue();
      double time       = 0;

      // Tup applies whenever the input is at or above the output, Tdn only when it is below.
      if (m_memx.Val >= out_val)
      {
        time = Parameters["Tup"].Variable.GetDoubleValue();
      }

      if (m_memx.Val < out_val)
      {
        time = Parameters["Tdn"].Variable.GetDoubleValue();
      }

      if(m_memx.Val == out_val)
      {
        return;
      }

      // A zero or negative time passes the input straight through and sets bs and bsn from its sign.
      if (time <= 0)  //if Tup == 0 -> immediate change - same as "no box".
      {
        SetOutput(m_memx.Val);
        return;
      }

      // Recapturing the gap only on a noticeable input change keeps the rate constant along a
      // ramp; recomputing it every step would shrink the slope as y nears x. While the input
      // holds, the gap from an earlier step is reused.
      if(Math.Abs(m_memx.Difference)> 0.001) // Limit refreshing.
      {
        m_difference = m_memx.Val - out_val;
      }
      
      // Rising from 0 toward 10 with Tup = 300 s gives 10/300, about 0.033 per second, so with a
      // one-second step y reaches 10 after about 300 steps. If no gap has been captured yet, the
      // rate is 0 and y holds.
      m_max_derivation = m_difference / time; 
      out_val = out_val + m_max_derivation * environment.SimulationDeltaT;

      // The sign of the rate picks the overshoot test: a falling ramp that reaches or passes below
      // x, or a rising one that reaches or passes above it, lands exactly on x.
      if ((m_max_derivation<0 && out_val <= m_memx.Val) || (m_max_derivation>0 && out_val >= m_memx.Val))
      {
        SetOutput(m_memx.Val);
        return;
      }

      SetOutput(out_val);
    }

    private void SetOutput(double m_y)
    {
      // bs is true for zero and positive y, and bsn is always its complement.
      if (m_y >= 0)
      {
        Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood); Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
      }
      else
      {
        Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood); Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
      }

      Outputs["y"].Variable.SetDoubleValue(m_y, ValueAttributes.NowAndGood);
    }

    public override FunctionNode VirtualClone(Guid guid)
    {
      // Only terminals are copied; the clone's input memory and captured gap start fresh from its
      // constructor.
      B85_VariableSlewRateLimitNode newfbd = new B85_VariableSlewRateLimitNode(guid);
      CopyTerminals(newfbd);
      return newfbd;
    }
  }
}
