/*
 * Publishes a double value read from a TPG parameter variable, after refreshing that variable with
 * a local time. The time comes from a Unix-seconds input when that input is Good, and from the
 * current UTC clock otherwise. The constructor builds fixed input, output and parameter terminals
 * once. Evaluate converts the moment through the environment's time transformations into the TPG
 * variable, then copies the variable's double value to output y. A tick stamp kept across Evaluate
 * calls skips this work when the clock has not moved since the previous run.
 */
using System;
using RALROVO.JalmeDor.SCADA;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
  public class T18_DoubleTPGNode : FunctionNode
  {
    TerminalCollection m_inputs;
    TerminalCollection m_outputs;
    TerminalCollection m_parameters;

    void CreateTerminals()
    {
      m_inputs = new TerminalCollection();
      {
        Int64Variable iv = new Int64Variable ("f_time", "s", 0, this);
        m_inputs.AddTerminal (new InputTerminal (TerminalParameters.CreateParameters (this, "f_time", null, IVariable.CreateVariable (iv, "f_time_default"), TerminalStatus.Stuck, TerminalPresence.Fixed, typeof (Int64Variable))));
      }

      m_outputs = new TerminalCollection();
      {
        DoubleVariable dv = new DoubleVariable ("y", BSPLCResources.str_T18_Onode_y, 0, this);
        m_outputs.AddTerminal (new OutputTerminal (TerminalParameters.CreateParameters (this, "y", dv, IVariable.CreateVariable (dv, "y_man_val"), TerminalStatus.Optional, TerminalPresence.Fixed, typeof (DoubleVariable))));
      }

      m_parameters = new TerminalCollection();
      {
        StringVariable sv = new StringVariable ("inner_string", BSPLCResources.str_T18_Pnode_inner_string, @"<X><TP>DOUBLE</TP><MINA>FALSE</MINA><MAXA>FALSE</MAXA></X>", this);
        m_parameters.AddTerminal (new ParameterTerminal (TerminalParameters.CreateParameters (this, "inner_string", sv, IVariable.CreateVariable (sv, "inner_string_default"), TerminalStatus.Stuck, TerminalPresence.Fixed, typeof (StringVariable))));
      }

      // Also resets the evaluation stamp. A current UtcNow tick count is far above 100, so the
      // first Evaluate always does its work.
      m_last_evaluation_time = 100;

      {
        TPGVariable tv = new TPGVariable ("TPG", BSPLCResources.str_T18_Pnode_TPG, null, this);
        // Goes in through the Parameters property, which returns m_parameters, so it must come
        // after m_parameters is assigned above. Unlike the other terminals, it is marked
        // NotPresent.
        Parameters.AddTerminal (new ParameterTerminal (TerminalParameters.CreateParameters (this, "TPG", tv, IVariable.CreateVariable (tv, "TPG_default"), TerminalStatus.Stuck, TerminalPresence.NotPresent, typeof (TPGVariable))));
      }
    }

    long m_last_evaluation_time = 100;
    static DateTime m_unix_time_begin = new DateTime( 1970,1,1 );

    public T18_DoubleTPGNode (Guid guid)
      : base (guid)
    {
      CreateTerminals();
    }

    public T18_DoubleTPGNode()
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
      // We must account for the case when a chain of linked nodes is evaluated multiple times during the same millisecond

      DateTime dt = DateTime.UtcNow;

      // Ticks count 100 ns units. When UtcNow.Ticks equals the stamp from the previous run, the
      // call leaves TPG and y as they were. The stamp always follows the wall clock, even when
      // f_time supplies the time.
      if (m_last_evaluation_time != dt.Ticks)
      {
        m_last_evaluation_time = dt.Ticks;

        // Only a Good input replaces the clock reading. For example, f_time = 86400 gives
        // 1970-01-02 00:00.
        if (m_inputs["f_time"].Status == TerminalStatus.Good)
        {
          // We receive a time in UNIX format (i.e. in seconds).

          dt = m_unix_time_begin.AddSeconds (m_inputs["f_time"].Variable.GetInt64Value());
        }

        // The daylight-saving flag returned by GetLocalTime is not read afterwards.
        bool dst;

        ((TPGVariable)Parameters["TPG"].Variable).SetCurrentValues (environment.TimeTransformations.GetLocalTime (dt, out dst));

        Outputs["y"].Variable.SetDoubleValue (Parameters["TPG"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
      }
    }

    public override FunctionNode VirtualClone (Guid guid)
    {
      // Building the clone through the guid constructor gives it its own terminal collections
      // before the base CopyTerminals is applied to it.
      T18_DoubleTPGNode result = new T18_DoubleTPGNode (guid);
      CopyTerminals (result);

      return result;
    }
  }
}
