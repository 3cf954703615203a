/*
 * Splits a signed 64-bit integer into up to four bit fields. The sign goes to bs (false for
 * negative, true for zero or positive), and the fields are cut from the absolute value, each one
 * bounded by a one-based pair of parameters outNlo and outNhi. Each field is written to both yN
 * and dyN. When x is unconnected, bs is true and every field output is 0. The node keeps no state
 * between evaluations, so its Initialize is empty.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;


namespace RALROVO.AlvoTix.FBDBoxes
{
  //======================================================================================
  public class BD54_Int_DecompositionNode : FunctionNode 
  {
    //====================================================================================
    //variable definition
    private const int m_MaxOutputs = 4;
    TerminalCollection m_inputs;
    TerminalCollection m_outputs;
    TerminalCollection m_parameters;

    
    //====================================================================================
    void CreateTerminals()
    {
      int MaxOutputs = m_MaxOutputs;
      
      //====================== inputs ======================================================

      TerminalStatus ts = TerminalStatus.Connected;
      m_inputs = new TerminalCollection();

      Int64Variable x = new Int64Variable("x", "", 0, this);     
      m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x",null, IVariable.CreateVariable(x, "x_default"), TerminalStatus.Connected, TerminalPresence.Quasistatic, typeof(Int64Variable)))); 

      

      //======================outputs======================================================
      ts = TerminalStatus.Connected;
      m_outputs = new TerminalCollection();

      // Arrays are one longer than the field count so that indices 1 to m_MaxOutputs match the
      // terminal names.
      Int64Variable[] y = new Int64Variable[MaxOutputs+1];
      DoubleVariable[] dy = new DoubleVariable[MaxOutputs + 1];

        
        // Outputs are added interleaved as y1, dy1, y2, dy2 and so on; from field 3 onward ts
        // stays Mandatory, so only fields 1 and 2 are plain Connected.
        for (int i = 1; i <= MaxOutputs; i++)
        {
          if (i == 3)
          {
            ts = TerminalStatus.Mandatory;
          }

          y[i] = new Int64Variable("y" + i.ToString(), "", 0, this);
          dy[i] = new DoubleVariable("dy" + i.ToString(), "", 0, this);
          m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y" + i.ToString(), y[i], IVariable.CreateVariable(y[i], "y" + i.ToString() + "_man_val"), ts, TerminalPresence.Static, typeof(Int64Variable))));
          m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "dy" + i.ToString(), dy[i], IVariable.CreateVariable(dy[i], "dy" + i.ToString() + "_man_val"), ts, TerminalPresence.Static, typeof(DoubleVariable))));
        }       

        BoolVariable bs=new BoolVariable("bs", "", false, this);
        // bs is added last, after all field outputs, and is always Mandatory.
        m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bs", bs, IVariable.CreateVariable(bs, "bs_man_val"), TerminalStatus.Mandatory, TerminalPresence.Static, typeof(BoolVariable)))); 
       

      //======================== parameters ===========================================
      m_parameters = new TerminalCollection();
        
      // Each field gets its lo and hi bounds as separate parameters, named out1lo, out1hi, out2lo
      // and so on, which Evaluate rebuilds by string.
      for (int i = 1; i <= MaxOutputs; i++)
      {

        Int64Variable out_lo=null;
        // A default of 1 for both bounds selects bit 1, the least significant bit, as a one-bit
        // field.
        out_lo = new Int64Variable("out" + i.ToString()+"lo", "", 1, this);
        m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "out" + i.ToString() + "lo", out_lo, IVariable.CreateVariable(out_lo,"out" + i.ToString()+"lo" + "_default"), TerminalStatus.Mandatory, TerminalPresence.Static, typeof(Int64Variable) )));
        
        Int64Variable out_hi=null;
        out_hi = new Int64Variable("out" + i.ToString()+"hi", "", 1, this);
        m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "out" + i.ToString() + "hi", out_hi, IVariable.CreateVariable(out_hi, "out" + i.ToString() + "hi" + "_default"), TerminalStatus.Mandatory, TerminalPresence.Static, typeof(Int64Variable))));

      }

    }


    //====================================================================================
    public BD54_Int_DecompositionNode(Guid guid) : base(guid) 
    { 
      CreateTerminals(); 
    }
    public BD54_Int_DecompositionNode() : this(Guid.Empty) { }

    //=========================================================================
    // Called after the extended attributes are set, and before any of the
    // other FunctionNode's methods are invoked.
    //==========================================================================
    public override void Initialize(Environment environment, InitializationReason reason)
    {
    }

   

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

      //=============================================
      //data type calculations
      if (this.Inputs["x"].Status == TerminalStatus.Connected)
      {
        
        //decomposes int to individual bits 
        long x_value = this.Inputs["x"].Variable.GetInt64Value();

         // The sign is reported separately on bs; the fields below are taken from the magnitude,
         // not from the two's-complement bits.
         if (x_value < 0)
          {
            x_value = unchecked(-x_value);
            this.Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
          }
          else
          {
            this.Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
          }

        for (int i = 1; i <= m_MaxOutputs; i++)
        {
          // Parameters count bits from 1; subtracting 1 gives a zero-based bit index.
          long lo = Parameters["out" + i.ToString() + "lo"].Variable.GetInt64Value() - 1;          
          long hi = Parameters["out" + i.ToString() + "hi"].Variable.GetInt64Value() - 1;

            // Clamping keeps each index within 0 to 63; for example, a hi parameter of 100 becomes
            // 99 and then 63, and a lo parameter of 0 becomes -1 and then 0.
            lo = (lo > 63) ? 63 : ((lo < 0) ? 0 : lo);
            hi = (hi > 63) ? 63 : ((hi < 0) ? 0 : hi);            
            
            // A reversed range, with hi below lo after clamping, gives an empty field.
            if (hi >= lo)
            {
              // Shift the field down to bit 0, then mask hi - lo + 1 bits: for x = 54 (110110), lo
              // = 1 and hi = 3, 54 >> 1 = 27 and 27 & 7 = 3.
              long outputs_val = (x_value >> (int)lo) & ((long)(Math.Pow(2, (int)(hi - lo+1))) - 1);
              this.Outputs["y" + i.ToString()].Variable.SetInt64Value(outputs_val, ValueAttributes.NowAndGood);
              // dy receives the same integer value as y.
              this.Outputs["dy" + i.ToString()].Variable.SetInt64Value(outputs_val, ValueAttributes.NowAndGood);
            }
            else
            {
              // A reversed range writes 0 to both outputs instead of leaving them unchanged.
              this.Outputs["y" + i.ToString()].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
              this.Outputs["dy" + i.ToString()].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
            }
        }
      }     
      else
      {
        // With no input the node reports zero: bs true and every field 0.
        this.Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
        for (int i = 1; i <= m_MaxOutputs; i++)
        {
          this.Outputs["y" + i.ToString()].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
          this.Outputs["dy" + i.ToString()].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
        }       
      }      


    }// Evaluate
    public override FunctionNode VirtualClone(Guid guid)
    {
      BD54_Int_DecompositionNode clonedNode = new BD54_Int_DecompositionNode(guid);
      CopyTerminals(clonedNode);
      return clonedNode;
    }

  }//END OF CLASS
}//NAMESPACE
