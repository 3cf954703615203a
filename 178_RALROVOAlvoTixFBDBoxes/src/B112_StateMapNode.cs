/*
 * Maps a pair of integer inputs to one integer output through a flat 256-entry lookup table. The
 * constructor builds the x1 and x2 inputs, the y output, the dim_x and dim_y parameters, and a
 * zero-filled table. LoadFromXML fills the table from a space-separated MapDefinition text, and
 * SaveToXML writes all 256 entries back in the same order. Evaluate turns the inputs into a
 * row-major index with dim_x as the row width, clamps it into the table, and publishes that entry
 * on y.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
  /**
   * <summary>The B112 provides a two dimentional lookup table function with a default four by four mapping.</summary>
   */
	public class B112_StateMapNode : FunctionNode
	{
    /// <summary>
    /// Table side length; the table always holds 16 * 16 = 256 entries, whatever dim_x and dim_y
    /// are.
    /// </summary>
    public const int MapDimension = 16;
    
    #region private

    private TerminalCollection  m_inputs;
    private TerminalCollection  m_outputs;
    private TerminalCollection  m_parameters;

    private int[]               m_Map;

    public int[] StateMap
    {
      get{return m_Map;}
    }


    public int DimX
    { 
      // Reads the parameter's default value rather than its live variable, and falls back to 4
      // when no dim_x parameter exists.
      get { return Parameters["dim_x"]!=null ? (int)Parameters["dim_x"].DefaultValue.GetInt64Value() : 4; }
      // The write is committed at once; with no dim_x parameter the assignment is dropped.
      set { if(Parameters["dim_x"]!=null) { Parameters["dim_x"].DefaultValue.SetInt64Value(value, ValueAttributes.NowAndGood); Parameters["dim_x"].DefaultValue.CommitValue(true, true); } }
    }
    public int DimY
    { 
      get { return Parameters["dim_y"]!=null ? (int)Parameters["dim_y"].DefaultValue.GetInt64Value() : 4; }
      set { if(Parameters["dim_y"]!=null) { Parameters["dim_y"].DefaultValue.SetInt64Value(value, ValueAttributes.NowAndGood); Parameters["dim_y"].DefaultValue.CommitValue(true, true); } }
    }

    private void CreateTerminals()
    {
      m_inputs = new TerminalCollection();
      m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x1", null, IVariable.CreateVariable(new Int64Variable("x1", "", 0, this), "x1_default"), 
        TerminalStatus.Defined, TerminalPresence.Mandatory, new Type[] {typeof(Int64Variable)})));
      m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x2", null, IVariable.CreateVariable(new Int64Variable("x2", "", 0, this), "x2_default"), 
        TerminalStatus.Defined, TerminalPresence.Mandatory, new Type[] {typeof(Int64Variable)})));

      m_outputs = new TerminalCollection();
      Int64Variable y = new Int64Variable("y", "", 0, this);
      m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", y, IVariable.CreateVariable(y, "y_default"), 
        TerminalStatus.Defined, TerminalPresence.Mandatory, new Type[] {typeof(Int64Variable)})));


      m_parameters = new TerminalCollection();
      Int64Variable dim_x = new Int64Variable("dim_x", "", 4, this);
      m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "dim_x", dim_x, IVariable.CreateVariable(dim_x, "dim_x_default"), 
        TerminalStatus.UnDefined, TerminalPresence.Mandatory, new Type[] {typeof(Int64Variable)})));
      Int64Variable dim_y = new Int64Variable("dim_y", "", 4, this);
      m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "dim_y", dim_y, IVariable.CreateVariable(dim_y, "dim_y_default"), 
        TerminalStatus.UnDefined, TerminalPresence.Mandatory, new Type[] {typeof(Int64Variable)})));
    }

    #endregion
    public B112_StateMapNode(Guid guid) : base(guid)
    {
      CreateTerminals();
      CreateTestMap();
    }

    private void CreateTestMap()
    {
      // A fresh table is all zeros, so every lookup yields 0 until a definition is loaded.
      m_Map = new int[MapDimension * MapDimension];
    }

    public B112_StateMapNode() : this(Guid.Empty)
    {
    }

    public override void Initialize(Environment environment,
      InitializationReason reason)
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

    public override void Evaluate(Environment environment)
    {
      if(m_Map == null)
      {
        return;
      }
      int               x1        = (int)Inputs["x1"].Variable.GetInt64Value();
      int               x2        = (int)Inputs["x2"].Variable.GetInt64Value();
      int               dim_x     = (int)Parameters["dim_x"].Variable.GetInt64Value();
      int               dim_y     = (int)Parameters["dim_y"].Variable.GetInt64Value();
      // Row-major index with dim_x as the row width: x1=1, x2=2, dim_x=4 gives 2*4+1 = 9.
      int               index     = x2*dim_x + x1;
      // Caps the range at dim_x*dim_y entries but never past the 256-entry table; on 4 by 4 the
      // last index is 15.
      int               max_index = Math.Min(dim_x * dim_y, MapDimension*MapDimension) - 1;

      // Out-of-range inputs are clamped, not rejected: x1=5, x2=3 on 4 by 4 gives 17, clamped to
      // 15. Negative indexes become 0, and a zero dimension makes max_index -1, which also lands
      // on 0.
      index = Math.Max(0, Math.Min(index, max_index));
      Outputs["y"].Variable.SetInt64Value(m_Map[index], ValueAttributes.NowAndGood);
    }

    public override IDictionary  GetNodeStateProperties()
    {
      return base.GetNodeStateProperties();
    }

    public override void SaveToXML(XmlWriter writer)
    {
      StringBuilder def  = new StringBuilder();
      for(int y=0; y<MapDimension; y++)
      {
        for(int x=0; x<MapDimension; x++)
        {
          // Entry y*16+x walks entries 0..255 in plain array order, each followed by a space; the
          // invariant culture keeps the numbers free of locale formatting.
          def.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} ", m_Map[y*MapDimension + x]);
        }
      }
      writer.WriteElementString("MapDefinition", def.ToString()); 
    }

    public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
    {
      try
      {
        // Scans until the node's closing properties tag; any exception ends the load, keeping
        // whatever table state was reached.
        while(Auxiliary.ReadAndMoveToContent(node_reader))
        {
          if(node_reader.NodeType==XmlNodeType.Element && !node_reader.IsEmptyElement && node_reader.LocalName=="MapDefinition")
          {
            ParseTableDefinition(node_reader.ReadString());
          }
          if(IsTerminatingTagOfProperties(node_reader))
          {
            break;
          }
        }
      }
      catch{}
    }

    private void ParseTableDefinition(string definition)
    {
      // Clearing first means entries missing from the definition read as 0 instead of keeping
      // earlier values.
      Array.Clear(m_Map, 0, m_Map.Length);
      string[] steps = definition.Split(' ');
      if(steps != null)
      {
        for(int index=0; index<steps.Length; index++)
        {
          try
          {
            if(index >= m_Map.Length)
            {
              break;
            }
            // Each token keeps its position, so a token that is not an Int32, such as the empty
            // one after SaveToXML's trailing space, leaves a 0 in place rather than shifting later
            // values; tokens past 256 are ignored.
            m_Map[index]=XmlConvert.ToInt32(steps[index]);
          }
          catch
          {
          }
        }
      }
    }

    public override FunctionNode VirtualClone(Guid guid)
    {
      B112_StateMapNode newfbd = new B112_StateMapNode(guid);
      // The new node's constructor allocated its own zero table; replacing it with a copy keeps
      // the two tables independent.
      newfbd.m_Map = (int[])m_Map.Clone();
      CopyTerminals(newfbd);
      return newfbd;
    }

    public byte[] GetNodeSpecificData()
    {
      // Four bytes per entry, 1024 in all, in the byte order BitConverter uses on the running
      // machine.
      byte[]  data = new byte[m_Map.Length*4];
      for(int index=0; index<m_Map.Length; index++)
      {
        byte[]  hold = BitConverter.GetBytes(m_Map[index]);
        Array.Copy(hold, 0, data, index*4, 4);
      }

      return data;
    }
	}
}
