/*
 * Computes a 64-bit integer sum of up to sixteen adding inputs and, in the all mode, subtracts up
 * to sixteen more inputs, then publishes the result on y along with two sign flags.
 * CreateTerminals builds every terminal once. The plus_only and all collections hold the same
 * terminal objects, so switching Mode only changes which collection Inputs, Outputs and Parameters
 * return, and no values are copied. ActivateSubfunction switches the mode and toggles x2+.
 * Evaluate reads whichever inputs are switched on, and SaveToXML/LoadFromXML persist only the
 * mode.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Xml;
using System.Collections;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;
using Terminals = RALROVO.EvaluationEngine.FBD.Terminals;
using Variables = RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDBoxes
{
	
 public class B74_to_B75_IntegerSummationSubtractionNode : RALROVO.EvaluationEngine.FBD.FunctionNode
  {
   /// <summary>
   /// Selects the terminal layout: plus_only exposes the sixteen x+ inputs, and all exposes them
   /// followed by the sixteen x- inputs.
   /// </summary>
   public enum ModeType
   {
    plus_only,
    all
   };

   /// <summary>
   /// The two input collections share the x+ terminal objects, so a status set through one is seen
   /// through the other.
   /// </summary>
   private TerminalCollection m_inputs_plus_only;
   private TerminalCollection m_inputs_all;

   private TerminalCollection m_outputs_plus_only;
   private TerminalCollection m_outputs_all;

   /// <summary>
   /// Both parameter collections stay empty, so Parameters returns an empty collection in either
   /// mode.
   /// </summary>
   private TerminalCollection m_parameters_plus_only;
   private TerminalCollection m_parameters_all;

   private ModeType m_mode;
   public ModeType Mode
    {
     get { return m_mode; }
     set { m_mode = value; }
    }

   /// <summary>
   /// Builds all terminals and fills every collection, then sets the starting mode; the constructor
   /// calls it exactly once.
   /// </summary>
   private void CreateTerminals()
    {
     TerminalStatus ter_status = TerminalStatus.TerminalOn;

     m_inputs_all = new TerminalCollection();
     m_inputs_plus_only = new TerminalCollection();

     ter_status = TerminalStatus.TerminalOn;
     // Creates x1+ to x16+, added in that order to both input collections, so index i-1 in either
     // collection is xi+.
     for (int i=1; i<=16; i++)
     {
      // Only x1+ starts switched on: ter_status turns off at i == 2 and stays off for x2+ through
      // x16+.
      if (i == 2) ter_status = TerminalStatus.TerminalOff;
      Int64Variable int_var_plus = new Int64Variable("x"+i.ToString()+"+", "", 0, this);
      Terminals.InputTerminal input_ter 
       = 
       new Terminals.InputTerminal
       (
        TerminalParameters.CreateParameters
        (
         this, // owner
         "x"+i.ToString()+"+",   // identifier
         null,      // value_var   
         Variables.IVariable.CreateVariable(int_var_plus, "x"+i.ToString()+"+_default"), // default_value
         ter_status, 
         TerminalPresence.Mandatory,
         new Type[] { typeof(Variables.Int64Variable)}));
      Terminals.Terminal ter = input_ter;
      m_inputs_all.AddTerminal(input_ter);
      m_inputs_plus_only.AddTerminal(ter);
     };



     ter_status = TerminalStatus.TerminalOn;
     // Creates x1- to x16- with the same on/off pattern, so only x1- starts on.
     for (int i=1; i<=16; i++)
     {
      if (i == 2) ter_status = TerminalStatus.TerminalOff;
      Int64Variable int_var_minus= new Int64Variable("x"+i.ToString()+"-", "", 0, this);
      Terminals.InputTerminal input_ter = new Terminals.InputTerminal
       (
        TerminalParameters.CreateParameters
        (
         this, // owner
         "x"+i.ToString()+"-",   // identifier
         null,      // value_var   
         Variables.IVariable.CreateVariable(int_var_minus, "x"+i.ToString()+"-_default"), // default_value 
         ter_status, 
         TerminalPresence.Mandatory,
         new Type[] {typeof(Variables.Int64Variable) }));

      // Minus terminals go only into m_inputs_all, after the sixteen plus terminals, at indices 16
      // to 31.
      m_inputs_all.AddTerminal(input_ter);

      // no m_inputs_plus_only
     };
   //=======================================================


    m_outputs_plus_only = new TerminalCollection();
    m_outputs_all = new TerminalCollection();

   // bs and bsn start switched off, while y below starts on; all three objects are shared by both
   // output collections.
   BoolVariable bool_var_s = new BoolVariable("bs", "", false, this);
    {
      Terminals.OutputTerminal output_ter = 
       new Terminals.OutputTerminal
        (
         TerminalParameters.CreateParameters
         (
          this, // owner
          "bs",   // identifier
          bool_var_s,      // value_var  
          Variables.IVariable.CreateVariable(bool_var_s,"bs_man_val"), // default_value 
          TerminalStatus.TerminalOff, 
          TerminalPresence.Mandatory,
          new Type[] {typeof(Variables.BoolVariable)}));

       Terminals.Terminal ter = output_ter;
       m_outputs_all.AddTerminal(output_ter);
       m_outputs_plus_only.AddTerminal(ter);
    };


   BoolVariable bool_var_sn = new BoolVariable("bsn", "", false, this);
    {
      Terminals.OutputTerminal output_ter = 
       new Terminals.OutputTerminal
        (
         TerminalParameters.CreateParameters
         (
          this, // owner
          "bsn",   // identifier
          bool_var_sn,      // value_var  
          Variables.IVariable.CreateVariable(bool_var_sn,"bsn_man_val"), // default_value 
          TerminalStatus.TerminalOff,           
          TerminalPresence.Mandatory,
          new Type[] {typeof(Variables.BoolVariable)}));

       Terminals.Terminal ter = output_ter;
       m_outputs_all.AddTerminal(output_ter);
       m_outputs_plus_only.AddTerminal(ter);
    };


   Int64Variable var_y= new Int64Variable("y", "", 0, this);
     Terminals.OutputTerminal y_ter = new Terminals.OutputTerminal
       (
        TerminalParameters.CreateParameters
        (
         this, // owner
         "y",   // identifier
         var_y,      // value_var   
         Variables.IVariable.CreateVariable(var_y, "y_man_val"), // default_value 
         TerminalStatus.TerminalOn, 
         TerminalPresence.Mandatory,
         new Type[] {typeof(Variables.Int64Variable) }));

      Terminals.Terminal y_ter_pair = y_ter;
      m_outputs_all.AddTerminal(y_ter);
      m_outputs_plus_only.AddTerminal(y_ter_pair);

     // fill parameters
     m_parameters_all          = new TerminalCollection();
     m_parameters_plus_only    = new TerminalCollection();

     // A new node starts in plus_only, with sixteen inputs visible.
     m_mode = ModeType.plus_only;
     
    }
  



   public B74_to_B75_IntegerSummationSubtractionNode(Guid guid) : base(guid) {  CreateTerminals();   }
   /// <summary>
   /// The parameterless form chains with Guid.Empty, so it still builds the full terminal set.
   /// </summary>
   public B74_to_B75_IntegerSummationSubtractionNode() : this(Guid.Empty) { }

   public override void Initialize(Environment environment, InitializationReason reason)
    {
    }

   /// <summary>
   /// Chooses the collection by the current mode. Evaluate and ActivateSubfunction depend on this
   /// to reach the right terminals.
   /// </summary>
   public override TerminalCollection Inputs
    {
     get 
      {  
       if (m_mode == ModeType.plus_only) return m_inputs_plus_only;
       else if (m_mode == ModeType.all) return m_inputs_all;
       else throw new Exception("B74_to_B75_IntegerSummationSubtractionNode.Inputs: This point in the source code should never be reached!");
      }
    }

   public override TerminalCollection Outputs
    {
     get 
      {  
       if (m_mode == ModeType.plus_only) return m_outputs_plus_only;
       else if (m_mode == ModeType.all) return m_outputs_all;
       else throw new Exception("B74_to_B75_IntegerSummationSubtractionNode.Outputs: This point in the source code should never be reached!");
      }
    }

   public override TerminalCollection Parameters
    {
     get 
      {  
       if (m_mode == ModeType.plus_only) return m_parameters_plus_only;
       else if (m_mode == ModeType.all) return m_parameters_all;
       else throw new Exception("B74_to_B75_IntegerSummationSubtractionNode.Parameters: This point in the source code should never be reached!");
      }
    }


   /// <summary>
   /// Adds every switched-on plus input and, in mode all, subtracts every switched-on minus input.
   /// It then writes y and the two sign flags, all marked NowAndGood.
   /// </summary>
   public override void Evaluate(Environment environment)
    {  
     Terminal t = null;
     
     Int64 val = 0; // sum
     
     // Inputs that are switched off add nothing, whatever value their variable holds.
     for (int i=1; i<=16; i++)
      {
       t = this.Inputs.TerminalsList[i-1] as Terminal;
       if (t.Status == TerminalStatus.TerminalOn)
        {
         val += t.Variable.GetInt64Value();
        }
      }

     if (this.m_mode == ModeType.all)      
      for (int i=1; i<=16; i++)
       {
        // 16+i-1 walks indices 16 to 31, the minus terminals. These exist only in m_inputs_all,
        // which Inputs returns because this loop runs only in mode all.
        t = this.Inputs.TerminalsList[16+i-1] as Terminal;
        if (t.Status == TerminalStatus.TerminalOn)
         {
          val -= t.Variable.GetInt64Value();          
         }
       }


     // Zero counts as non-negative. For example, in mode all with x1+ = 5 and x1- = 8 on and the
     // rest off, val is -3, so bs is false, bsn is true and y is -3. With x1+ = 8 the flags flip.
     if (val >= 0)
      {
       ((BoolVariable)this.Outputs["bs"].Variable).SetBoolValue(true, ValueAttributes.NowAndGood);
       ((BoolVariable)this.Outputs["bsn"].Variable).SetBoolValue(false, ValueAttributes.NowAndGood);
      }
      else
      {
       ((BoolVariable)this.Outputs["bs"].Variable).SetBoolValue(false, ValueAttributes.NowAndGood);
       ((BoolVariable)this.Outputs["bsn"].Variable).SetBoolValue(true, ValueAttributes.NowAndGood);
      }
     
     ((Int64Variable)this.Outputs["y"].Variable).SetInt64Value(val, ValueAttributes.NowAndGood);
    }






// Display Support
   public override IDictionary GetNodeStateProperties()
    {
     // Holds one entry, keyed "ModeType", whose value is the mode name.
     IDictionary props = new Hashtable();
     
     props.Add("ModeType", m_mode.ToString()   );

     return props;
    }



/// <summary>
/// Writes only the mode name. Terminal statuses, such as the state of x2+, are not part of this
/// element.
/// </summary>
public override void SaveToXML(XmlWriter writer)
    {
     writer.WriteElementString("ModeType",      m_mode.ToString()  );
    }

/// <summary>
/// Reads elements until the end of this node's properties. A non-empty ModeType element sets
/// m_mode, and any other element is skipped.
/// </summary>
public override void LoadFromXML(System.Xml.XmlReader node_reader, RALROVO.EvaluationEngine.FBD.Evaluation engine)
    {
     // Any exception while reading is swallowed, so m_mode keeps the last value it was given,
     // which is plus_only from the constructor if no element was parsed.
     try
      {
       while ( RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(node_reader) )
       {
        if ( node_reader.NodeType == System.Xml.XmlNodeType.Element   &&  node_reader.IsEmptyElement == false  )
        {
         // ReadString takes the element text, and EnumParse turns it into a ModeType by name, the
         // same form that SaveToXML writes.
         if      ( node_reader.LocalName == "ModeType"      )    m_mode =  (ModeType) (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(typeof (ModeType), node_reader.ReadString()));
        }

       // Leaves the loop when IsTerminatingTagOfProperties reports the closing tag of the
       // properties block.
       if (IsTerminatingTagOfProperties(node_reader)) break;
       } // while
       }
     catch
       {
       }

    }




    /// <summary>
    /// node_activation.Parameters must be an object array whose first element unboxes to ModeType.
    /// </summary>
    public override void ActivateSubfunction(NodeActivation node_activation)
   { 
     switch ( (ModeType)( ((object[])(node_activation.Parameters)))[0] )
     {
      case ModeType.plus_only:
       // x2+ is the same object in both input collections, so setting it before m_mode changes
       // affects the terminal in either layout.
       Inputs["x2+"].Status = TerminalStatus.TerminalOn;
       m_mode = ModeType.plus_only;
      break;

      case ModeType.all:
        Inputs["x2+"].Status = TerminalStatus.TerminalOff;
        m_mode = ModeType.all;
      break;
 
      // Any other value leaves the mode and the x2+ status unchanged.
      default:
      break;
     };
    }






   /// <summary>
   /// Two nodes match only if the base comparison succeeds, the other node is this class, and both
   /// are in the same mode.
   /// </summary>
   public override bool TypeEquals(RALROVO.EvaluationEngine.FBD.FunctionNode other)
    { 
     if (base.TypeEquals(other) == true)
      {
       B74_to_B75_IntegerSummationSubtractionNode mneq = other as B74_to_B75_IntegerSummationSubtractionNode;
       if (mneq != null)
        {
         return (mneq.Mode == this.Mode);
        }
      }
      return false;
    }

   public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid)
     {
       B74_to_B75_IntegerSummationSubtractionNode new_node = new B74_to_B75_IntegerSummationSubtractionNode(guid);
       // Mode is copied before CopyTerminals, so the clone's Inputs, Outputs and Parameters select
       // the same collections as this node's.
       new_node.Mode = this.Mode;
       base.CopyTerminals(new_node);
       return new_node;
     }
  }
}
