/*
 * Passes the input x to the output y, but limits how fast y can move toward x: Evaluate compares x
 * with the last y, picks the up or down time parameter, and moves y either all the way to x or by
 * a capped step per simulation interval. Every write to y goes through SetOutput, which also sets
 * the complementary flags bs and bsn from the sign of the value written. Initialize places y at
 * the current x, so the first evaluation starts without a ramp.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
  public class B82_SlowRateLimitNode : FunctionNode
  {
    private TerminalCollection m_inputs;
    private TerminalCollection m_outputs;
    private TerminalCollection m_parameters;
    private double m_abs_max_derivation;

    private void CreateTerminals()
    {
    m_inputs = new TerminalCollection();
    m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"), TerminalStatus.Essential, TerminalPresence.MustExist, typeof(DoubleVariable), typeof(Int64Variable))));
    m_outputs = new TerminalCollection();
    m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", new DoubleVariable("y", "", 0, this), IVariable.CreateVariable(new DoubleVariable("y", "", 0, this), "y_man_val"), TerminalStatus.Essential, TerminalPresence.Optional, typeof(DoubleVariable))));
    m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bs", new BoolVariable("bs", "", true, this), IVariable.CreateVariable(new BoolVariable("bs", "", true, this), "bs_man_val"), TerminalStatus.Normal, TerminalPresence.Optional, typeof(BoolVariable))));
    m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bsn", new BoolVariable("bsn", "", false, this), IVariable.CreateVariable(new BoolVariable("bsn", "", false, this), "bsn_man_val"), TerminalStatus.Normal, TerminalPresence.Optional, typeof(BoolVariable))));
    m_parameters = new TerminalCollection();
    // Tup and Tdn are times in seconds that set the up and down rate limits, with a default of
    // 300.
    m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tup", new DoubleVariable("Tup", "s", 300, this), IVariable.CreateVariable(new DoubleVariable("Tup", "s", 300, this), "Tup_default"), TerminalStatus.Normal, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
    m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tdn", new DoubleVariable("Tdn", "s", 300, this), IVariable.CreateVariable(new DoubleVariable("Tdn", "s", 300, this), "Tdn_default"), TerminalStatus.Normal, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
    m_abs_max_derivation = 0.0;
    (m_outputs["y"] as OutputTerminal).Essential = true;
    }

    /// <summary>
    /// Constructor. Automatically creates the required terminals.
    /// </summary>
    /// <param name="guid">Specified unique ID of the node.</param>
    public B82_SlowRateLimitNode(Guid guid) : base(guid)
    {
      CreateTerminals();
    }

    public B82_SlowRateLimitNode() : this(Guid.Empty)
    {
    }

   
    /// <summary>
    /// Setting y to the current input here means a ramp only starts from later changes of x.
    /// </summary>
    public override void Initialize(Environment environment, InitializationReason reason)
    {
      SetOutput(Inputs["x"].Variable.GetDoubleValue());
      Outputs["y"].Variable.CommitValue(true, true);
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
			double valueX = Inputs["x"].Variable.GetDoubleValue();
      // y still holds the value from the previous step, so it is the point the ramp moves away
      // from.
      double y=Outputs["y"].Variable.GetDoubleValue();
      double t=0;

      // Tup is used when x is at or above y, and Tdn when x is below y.
      if (valueX>=y)
      {
        t=Parameters["Tup"].Variable.GetDoubleValue();
      }

      if (valueX<y)
      {
        t=Parameters["Tdn"].Variable.GetDoubleValue();
			}

		  // When x already equals y, nothing is written, so y, bs and bsn keep their previous
		  // values.
		  if (valueX==y)
      {
			  return;
      }

      if (t>0)
      {
        // The limit is 100 units per t seconds: with Tup = 300 it is 100/300 ≈ 0.333 per second.
        double abs_max_derivation=100/t;

        // This is the slope needed to reach x within a single simulation step.
        double abs_current_derivation=Math.Abs((y-valueX)/environment.SimulationDeltaT);

        if (abs_current_derivation<abs_max_derivation) 
        {
          // If x can be reached within this step without exceeding the limit, y jumps straight to
          // it.
          SetOutput(valueX);
				}
				else
				{
	        // Otherwise y moves one capped step toward x: with y = 0, x = 10, Tup = 300 and a step
	        // of 1 s, the new y is 0 + 1 * 0.333 * 1 ≈ 0.333.
	        SetOutput(y+Math.Sign(valueX-y)*abs_max_derivation*environment.SimulationDeltaT);
        }
      }
			else
			{
        // A time of zero or less switches the limit off, so y follows x directly.
        SetOutput(valueX);
			}
    }

  	private void SetOutput(double m_y)
     {
      // Zero counts as non-negative, so bs is true and bsn is false for a value of 0.
      if (m_y>=0)
      {
        Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
        Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			}
      else
      {
        Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
        Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
      }
      Outputs["y"].Variable.SetDoubleValue(m_y, ValueAttributes.NowAndGood);
     }

    /// <summary>
    /// Produces a virtual clone of the function node by copying all states from the instance.
    /// </summary>
    /// <param name="guid">Prescribed node Guid. If set to Guid.Empty the clone will get a new Guid.</param>
    /// <returns>The virtual clone.</returns>
    public override FunctionNode VirtualClone(Guid guid)
    {
      B82_SlowRateLimitNode clone = new B82_SlowRateLimitNode(guid);

      // The new node has default terminals, so the terminal states are copied onto it from this
      // instance.
      base.CopyTerminals(clone);

      return clone;
    }
  }
}
