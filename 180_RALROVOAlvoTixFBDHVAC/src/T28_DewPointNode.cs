/*
 * Computes a dew point in °C from a temperature and a relative humidity held as parameters, using
 * the Magnus form with constants A and B. The node has no inputs, and its terminals are built once
 * in the constructor. Every Evaluate recomputes the value and writes it as Good to the single
 * dewpoint output.
 */
using System;
using RALROVO.JalmeDor.SCADA;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
  public class T28_DewPointNode : FunctionNode
  {
    TerminalCollection m_inputs;
    TerminalCollection m_outputs;
    TerminalCollection m_parameters;

    void CreateTerminals()
    {
      m_inputs = new TerminalCollection();

      m_outputs = new TerminalCollection();
      {
        DoubleVariable dv = new DoubleVariable ("dewpoint", "°C", 0, this);
        m_outputs.AddTerminal (new OutputTerminal (TerminalParameters.CreateParameters (this, "dewpoint", dv, IVariable.CreateVariable            (dv, "dewpoint_man_val"), TerminalStatus.Optional, TerminalPresence.Fixed, typeof (DoubleVariable))));
      }

      m_parameters = new TerminalCollection();
      {
        DoubleVariable dv = new DoubleVariable ("temp", "°C", 22, this);
        // Int64Variable is listed beside DoubleVariable for this terminal, and the value is always
        // read back through GetDoubleValue.
        m_parameters.AddTerminal (new ParameterTerminal (TerminalParameters.CreateParameters (this, "temp", dv, IVariable.CreateVariable (dv, "temp_default"), TerminalStatus.Optional, TerminalPresence.Fixed, typeof (DoubleVariable), typeof(Int64Variable))));
      }

      {
        DoubleVariable dv = new DoubleVariable ("RH", "%", 70, this);
        m_parameters.AddTerminal (new ParameterTerminal (TerminalParameters.CreateParameters (this, "RH", dv, IVariable.CreateVariable (dv, "RH_default"), TerminalStatus.Optional, TerminalPresence.Fixed, typeof (DoubleVariable), typeof(Int64Variable))));
      }
    }

    public T28_DewPointNode (Guid guid)
      : base (guid)
    {
      CreateTerminals();
    }

    public T28_DewPointNode()
      : this (Guid.Empty)
    {
    }

    public override void Initialize (Environment environment, InitializationReason reason)
    {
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

    public override void Evaluate (Environment environment)
    {
      const double A = 17.2694;
      const double B = 238.3;

      // RH is clamped to 0..100 %.
      double RH = Math.Min(100, Math.Max (0, Parameters["RH"].Variable.GetDoubleValue()));
      double temp = Parameters["temp"].Variable.GetDoubleValue();

      double Dp  = 0;

      // Log(0) is negative infinity. As aux falls without bound, B*aux/(A-aux) tends to -B, so RH
      // = 0 gives -238.3 directly.
      if (RH == 0)
      {
        Dp = -B;
      }
      else
      {
        // With the defaults temp = 22 and RH = 70: aux = 17.2694*22/260.3 + ln(0.7) ≈ 1.4596 -
        // 0.3567 = 1.1029. Then Dp = 238.3*1.1029/(17.2694 - 1.1029) ≈ 16.26 °C.
        double aux = A*temp/(B + temp) + Math.Log(RH*0.01);
        Dp = (B*aux) / (A - aux);
      }

      Outputs["dewpoint"].Variable.SetDoubleValue (Dp, ValueAttributes.NowAndGood);
    }

    public override FunctionNode VirtualClone (Guid guid)
    {
      T28_DewPointNode result = new T28_DewPointNode (guid);
      CopyTerminals (result);

      return result;
    }
  }
}
