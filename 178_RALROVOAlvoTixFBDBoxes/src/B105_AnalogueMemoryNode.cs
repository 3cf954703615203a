/*
 * Stores sixteen analogue values and releases them on a trigger condition. When neither trigger
 * input br nor bf is connected, each connected channel works as a two-step delay line through
 * help_array, so y follows x two evaluations late. Otherwise a rising edge on br or a falling edge
 * on bf copies every connected x to its y and asks the environment for a save. Initialize should
 * run before Evaluate: it sets or keeps the outputs according to binit, seeds the delay buffer,
 * and records the trigger levels so that a level already present is not taken as an edge. Evaluate
 * reaches channels by list position, so the sixteen x and y terminals must stay first in their
 * collections.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;


namespace RALROVO.AlvoTix.FBDBoxes
{
  //======================================================================================
  public class B105_AnalogueMemoryNode : FunctionNode 
  {
    //====================================================================================
    //variable definition
    TerminalCollection m_inputs;
    TerminalCollection m_outputs;
    TerminalCollection m_parameters;
    bool m_br_previous;             //previous state of rising trigger
    bool m_bf_previous;             //previous state of falling trigger
    bool m_br;                      //rising trigger 
    bool m_bf;                      //falling trigger 
    /// <summary>
    /// One row per channel: column 0 holds the newest input sample, column 1 the sample due to be
    /// written to the output on the next short-state evaluation.
    /// </summary>
    double[,] help_array;

    //====================================================================================
    void CreateTerminals()
    {
      int i;
      

      //====================== inputs ======================================================            
    TerminalStatus ts = TerminalStatus.Connected;
      TerminalPresence tp = TerminalPresence.Static;     // normal
      m_inputs = new TerminalCollection();

      ts = TerminalStatus.Connected;
      // Seventeen slots so that indices 1 to 16 match the terminal names; slot 0 stays null.
      DoubleVariable[] x = new DoubleVariable[17];     
      
      // ts switches to Mandatory at x2 and stays there, so x1 is Connected and x2 to x16 are
      // Mandatory; tp switches on the very first pass, so all sixteen inputs end up Quasistatic.
      for (i = 1; i <= 16; i++)      
      {       
        if (i == 2)         
        {
          ts = TerminalStatus.Mandatory;          
        }
        if (i == 1)         
        {
          tp = TerminalPresence.Quasistatic;
        }
        x[i] = new DoubleVariable("x" + i.ToString(), "",0,this); 
        // Added first, at list positions 0 to 15, which Evaluate and Initialize rely on when they
        // read TerminalsList[i - 1].
        m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x" + i.ToString(), null, IVariable.CreateVariable(x[i], "x" + i.ToString() + "_default"), ts, tp, typeof(DoubleVariable), typeof(Int64Variable)))); 
      }

      // The trigger inputs come after the sixteen data inputs, at positions 16 and 17.
      BoolVariable br = new BoolVariable("br", "", false, this);
      m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "br", null, IVariable.CreateVariable(br, "br_default"), TerminalStatus.Connected, TerminalPresence.Quasistatic, typeof(BoolVariable)))); 
      
      BoolVariable bf = new BoolVariable("bf","", false, this);
      m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bf", null, IVariable.CreateVariable(bf,"bf_default" ), TerminalStatus.Mandatory, TerminalPresence.Quasistatic, typeof(BoolVariable)))); 


      //======================outputs======================================================
      ts = TerminalStatus.Connected;
      m_outputs = new TerminalCollection();

      DoubleVariable[] y = new DoubleVariable[17];
      // Same status pattern as the inputs: y1 Connected, y2 to y16 Mandatory, all Static.
      for (i = 1; i <= 16; i++)
      {
        if (i == 2)
        {
          ts = TerminalStatus.Mandatory;
        }
        y[i] = new DoubleVariable("y" + i.ToString(), "", 0, this);
        m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y" + i.ToString(), y[i], IVariable.CreateVariable(y[i], "y" + i.ToString() + "_man_val"), ts, TerminalPresence.Static, typeof(DoubleVariable), typeof(Int64Variable))));
      }

      
      //======================== parameters ===========================================
      m_parameters = new TerminalCollection();
      BoolVariable binit;
        
      // With binit at its default of true, Initialize keeps the outputs' present values; false
      // loads initval into all sixteen.
      binit = new BoolVariable("binit", "", true, this);
      m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "binit", binit, IVariable.CreateVariable(binit,"binit_default"), TerminalStatus.Mandatory, TerminalPresence.Static, typeof(BoolVariable) )));        
      
      DoubleVariable initval;
      initval = new DoubleVariable("initval", "", 0, this);
      m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "initval", initval, IVariable.CreateVariable(initval, "initval_default"),TerminalStatus.Mandatory, TerminalPresence.Static, typeof(DoubleVariable), typeof(Int64Variable))));        

      m_br_previous = m_bf_previous = false;

      // Sixteen channels by two delay stages.
      help_array = new double[16, 2];

    }    

    //====================================================================================
    public B105_AnalogueMemoryNode(Guid guid) : base(guid) 
    { 
      CreateTerminals(); 
    }
    /// <summary>
    /// A node built without an id gets Guid.Empty.
    /// </summary>
    public B105_AnalogueMemoryNode() : this(Guid.Empty) { }

    //=========================================================================
    public override void Initialize(Environment environment, InitializationReason reason)
    {
      
        bool binit = Parameters["binit"].Variable.GetBoolValue();
        double initval = Parameters["initval"].Variable.GetDoubleValue();

        for (int i = 1; i <= 16; i++)
        {
          Terminal output_terminal = this.Outputs.TerminalsList[i - 1] as Terminal;
          // binit false forces every output to initval with NowAndGood quality.
          if (binit == false)
          {
            output_terminal.Variable.SetDoubleValue(initval, ValueAttributes.NowAndGood);
          }
          else
          {
            ValueAttributes quality;
            // Rewrites each output with its own value and quality, so a held value keeps whatever
            // quality it already had.
            initval = output_terminal.Variable.GetDoubleValue(out quality);
            output_terminal.Variable.SetDoubleValue(initval, quality);
          }
        }

        // Only the short-state mode uses the buffer: both columns are filled with the current
        // output, so the first two delayed evaluations repeat that value before real input
        // arrives.
        if ((Inputs["bf"].Status == TerminalStatus.NotConnected) && (Inputs["br"].Status == TerminalStatus.NotConnected))
        {
          for (int i = 1; i <= 16; i++)
          {
            Terminal output_terminal = this.Outputs.TerminalsList[i - 1] as Terminal;
            help_array[i - 1, 1] = help_array[i - 1, 0] = output_terminal.Variable.GetDoubleValue();        
          }
        }

        // Capturing the present trigger levels means a br already true or a bf already false at
        // start-up is not counted as an edge on the first Evaluate.
        m_br_previous = Inputs["br"].Variable.GetBoolValue();
        m_bf_previous = Inputs["bf"].Variable.GetBoolValue();

    }//Initialize

   

    //=========================================================================================
    public override TerminalCollection Inputs
    {
      get
      {
        return m_inputs;
      }
    }

    //=========================================================================================
    public override TerminalCollection Outputs
    {
      get
      {
        return m_outputs;
      }
    }

    //=========================================================================================
    public override TerminalCollection Parameters
    {
      get
      {
        return m_parameters;
      }
    }

    //=========================================================================================
    public override void Evaluate(Environment environment)
    {
        // The mode is chosen on every evaluation from the trigger terminals' connection status,
        // not stored.
        if ((Inputs["bf"].Status == TerminalStatus.NotConnected) && (Inputs["br"].Status == TerminalStatus.NotConnected))
        {
          //short state
          for (int i = 1; i <= 16; i++)
          {
            Terminal input_terminal = this.Inputs.TerminalsList[i - 1] as Terminal;
            Terminal output_terminal = this.Outputs.TerminalsList[i - 1] as Terminal;
            // Outputs of unconnected channels are left untouched and their buffer rows do not
            // move.
            if (input_terminal.Status == TerminalStatus.Connected)
            {
              // Output first, then shift, then store: with buffer (v, v) and inputs a, b, c the
              // outputs are v, v, a, so each output lags its input by two evaluations.
              output_terminal.Variable.SetDoubleValue(help_array[i - 1,1], ValueAttributes.NowAndGood);
              help_array[i - 1, 1] = help_array[i - 1, 0];
              help_array[i-1,0]=input_terminal.Variable.GetDoubleValue();

            }
          }
          return;
        }
        else
        {
          bool changed = false;
          // An unconnected trigger is ignored entirely, so either trigger alone can cause a copy.
          if (Inputs["br"].Status == TerminalStatus.Connected)
          {
            m_br =Inputs["br"].Variable.GetBoolValue();
            if (!m_br_previous && m_br)
            {
              //rising edge detected
              changed = true;
            }
            // The previous level is updated on every evaluation while connected, so a trigger that
            // stays high fires only once.
            m_br_previous = m_br;
          }
          if (Inputs["bf"].Status == TerminalStatus.Connected)
          {
            m_bf = Inputs["bf"].Variable.GetBoolValue();
            if (m_bf_previous && !m_bf)
            {
              //falling edge detected
              changed = true;
            }
            m_bf_previous = m_bf;
          }

          if (changed == true)
          {
            
            // A save is requested only when values are about to change, with the node's default
            // delay.
            environment.SetSaveRequest(FunctionNode.DefaultFunctionNodeSaveDelay);
            for (int i = 1; i <= 16; i++)
            {
              Terminal input_terminal = this.Inputs.TerminalsList[i - 1] as Terminal;
              Terminal output_terminal = this.Outputs.TerminalsList[i - 1] as Terminal;
              // Only connected channels are copied; the other outputs keep their held values.
              if (input_terminal.Status == TerminalStatus.Connected)
              {
                output_terminal.Variable.SetDoubleValue(input_terminal.Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
              }
            }
          }
        }
    }// Evaluate
    public override FunctionNode VirtualClone(Guid guid)
    {
      // The constructor builds fresh terminals, trigger flags and buffer before CopyTerminals is
      // applied.
      B105_AnalogueMemoryNode clonedNode = new B105_AnalogueMemoryNode(guid);
      CopyTerminals(clonedNode);
      return clonedNode;
    }

  }//END OF CLASS
}//NAMESPACE
