using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.EvaluationEngine.FBD
{
  /// <summary>
  /// Ordered collection of expression groups; evaluation, initialisation, code generation and
  /// saving all walk the groups in list order, so position decides execution order.
  /// </summary>
  public class ExpressionsGroups: IEnumerable
  {
    #region Private members.
    // Expressions groups, in order by rank.
    private ArrayList m_groups;
    #endregion

    //
    // A private hashtable maps node guids to the tags that were registered
    //  for them while saving. It is filled and queried with the assistance
    //  of the static methods below, which are public because we need them
    //  in other classes. The HashTable itself should never be accessed by
    //  other classes.
    //
    #region Variables used for saving/loading of the groups.
    // Stores the nodes, based on their GUID's
    // This is private so that only we can access it.
    // If we want to check if something is loaded, we should
    // check it via the appropriate static methods.
    private static Hashtable m_load_saved_nodes = new Hashtable();
    #endregion
    #region Static methods for the loaded nodes.
    /// <summary>
    /// Called at the start of every save so tags registered by an earlier save cannot clash with
    /// this one.
    /// </summary>
    public static void ClearSavedNodesTags()
    {
      m_load_saved_nodes.Clear();
    }

    public static void RegisterSavedNode(Guid guid, object tag)
    {
      // Hashtable.Add throws on a duplicate key, so registering the same guid twice within one
      // save fails instead of replacing the tag.
      m_load_saved_nodes.Add(guid, tag);
    }

    public static bool SavedNodeRegistered(Guid guid)
    {
      return m_load_saved_nodes.Contains(guid);
    }
    #endregion

    //
    // This class (ExpressionsGroups) represents a collection of expression
    //  groups (i.e. instances of ExpressionGroup class).
    //
    #region Indexers.
    /// <summary>
    /// Provides numeric index access to the expressions groups. Note that index
    /// values start with zero (0).
    /// </summary>
    public ExpressionGroup this[int index]
    {
      get { return m_groups[index] as ExpressionGroup; }
    }

    /// <summary>
    /// Linear search returning the first group with a matching name; duplicates after it are
    /// unreachable here, and an unknown name gives null rather than throwing.
    /// </summary>
    public ExpressionGroup this[string p_name]
    {
      get
      {
        foreach(ExpressionGroup pGroup in m_groups)
        {
          if(pGroup.Name == p_name)
            return pGroup;
        }
        return null;
      }
    }
    #endregion

    #region Public properties.
    public int Count
    {
      get { return m_groups.Count; }
    }
    #endregion

    #region Public methods.
    public ExpressionsGroups()
    {
      m_groups = new ArrayList();
    }

    public void AddGroup(ExpressionGroup group)
    {
      m_groups.Add(group);
    }

    public void InitializeGroups(Evaluation evaluation, InitializationReason reason)
    {
      foreach(ExpressionGroup group in m_groups)
        group.InitializeGroup(evaluation, reason);
    }

    public void EvaluateGroups(Evaluation evaluation)
    {
      foreach(ExpressionGroup group in m_groups)
        group.EvaluateGroup(evaluation);
    }

    //
    // Used to generate the control's code, with the given code generator.
    // INPUT: ICodeGenerator code_generator - the platform's (i.e. the
    //           ControlCodeGenerator) code generator; the engine doesn't know
    //           anything about it.
    //        CodeGeneration code_type - the type of code that should be
    //          generated (initialization or semi-cyclic execution)
    // OUTPUT: None.
    //
    public void GenerateCode(Evaluation evaluation, ICodeGenerator code_generator,
      CodeGeneration code_type)
    {
      // Each group is wrapped in GroupStarted and GroupEnded so the generator can open and close
      // per-group code around the group's own output.
      foreach(ExpressionGroup group in m_groups)
      {
        // Call all of the code generation "start" functions here, where
        //  appropriate (i.e. hardware and software and handling start)
        code_generator.GroupStarted(group);

        // Generate the code...
        group.GenerateCode(evaluation, code_generator, code_type);

        // ... and cal all of the "ending" functions, where appropriate.
        code_generator.GroupEnded(group);
      }
    }

    public void ClearAllExpressions()
    {
      foreach(ExpressionGroup group in m_groups)
        group.ClearAllExpressions();
    }
    #endregion

    #region Serialization methods.
    public void SaveToXML(XmlWriter text_writer, NodeCreationParameters node_creation_params)
    {
      // Clearing first keeps the guid-to-tag registry scoped to this single save.
      ClearSavedNodesTags();
      text_writer.WriteStartElement("Groups");
      foreach(ExpressionGroup group in m_groups)
        group.SaveToXML(text_writer, node_creation_params);
      text_writer.WriteEndElement();
    }

    /// <summary>
    /// Runs only after every group is loaded, because terminals hold only a variable guid until
    /// then and the variable storage must already be populated.
    /// </summary>
    private void ConnectInputsAndParameters(VariablesStorage variables_storage,
      Hashtable loaded_nodes)
    {
      try
      {
        foreach(DictionaryEntry de in loaded_nodes)
        {
          FunctionNode pNode = de.Value as FunctionNode;
          if(pNode != null)
          {
            // Pass 0 handles Inputs and pass 1 handles Parameters, so both terminal collections
            // get the same reconnection rule.
            for(int counter = 0; counter < 2; counter++)
            {
              Terminals.TerminalCollection pCollection = counter == 0 ? pNode.Inputs : pNode.Parameters;
              if(pCollection != null)
                foreach(DictionaryEntry pEntry in pCollection)
                {
                  Terminals.Terminal terminal = Terminals.Terminal.SafeTypeCastToBasicTerminal(pEntry.Value as Terminals.Terminal);
                  if(terminal != null)
                  {
                    // An empty guid means the terminal is not bound to a variable, so any previous
                    // attachment is cleared.
                    if(terminal.VariableAccessGUID != Guid.Empty)
                    {
                      // A lookup failure for one terminal leaves only that terminal detached; the
                      // other terminals still get connected.
                      try
                      {
                        // Get the appropriate variable.
                        terminal.AttachedVariable = variables_storage[terminal.VariableAccessGUID].EngineVariable;
                      }
                      catch(Exception) { terminal.AttachedVariable = null; }
                    }
                    else
                      terminal.AttachedVariable = null;
                  }
                }
            }
          }
        }
      }
      catch(Exception)
      {
      }
    }

    /// <summary>
    /// Replaces all existing groups with those read from XML. Nodes loaded by every group are
    /// collected into one table so inputs are reconnected in a single pass at the end.
    /// </summary>
    public void LoadFromXML(NodeCreationParameters node_creation_parameters,
      XmlReader expressions_reader, ImportMappings import_mappings)
    {
      Hashtable loaded_nodes = new Hashtable();
      m_groups.Clear();
      while(Auxiliary.ReadAndMoveToContent(expressions_reader))
      {
        // Empty Group elements are skipped, so a group with no content is not recreated on load.
        if(expressions_reader.NodeType == XmlNodeType.Element &&
          !expressions_reader.IsEmptyElement)
        {
          if(expressions_reader.LocalName == "Group")
          {
            string group_name = Auxiliary.StringFromXMLAttribute(expressions_reader, "Name");
            ExpressionGroup local_group;
            AddGroup(local_group = new ExpressionGroup(group_name));
            // Okay, we have it, so far so good, let the
            // group load its things.
            local_group.LoadFromXML(loaded_nodes, node_creation_parameters,
              expressions_reader, import_mappings);
          }
        }
        // Stops at the closing Groups element, so the reader ends positioned there and the caller
        // can continue with the rest of the document.
        if(expressions_reader.LocalName == "Groups" &&
          expressions_reader.NodeType == XmlNodeType.EndElement)
          break;
      }
      ConnectInputsAndParameters(node_creation_parameters.Engine.Variables, loaded_nodes);
    }
    #endregion

    #region IEnumerable Members
    public IEnumerator GetEnumerator()
    {
      return m_groups.GetEnumerator();
    }
    #endregion
  }
}
