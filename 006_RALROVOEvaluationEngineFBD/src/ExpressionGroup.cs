/*
 * Holds a named, ordered collection of ExpressionItemsList objects and passes each operation
 * (initialization, evaluation, clearing, code generation, XML save and load) to the lists in
 * collection order. That order is the execution order, so the removal methods and
 * SetExpressionListOrder change which list runs first. Loading rebuilds the collection from the
 * reader and fills a node table that the caller supplies.
 */
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.EvaluationEngine.FBD
{
  public class ExpressionGroup: IEnumerable
  {
    #region Private members.
    private string m_name;
    // ExpressionsLists are sorted in this ArrayList
    // You can access them like in an array.
    private ArrayList m_expressions_lists;
    #endregion

    #region Indexers.
    /// <summary>
    /// Positional access in execution order; an index outside 0..Count-1 makes the ArrayList throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public ExpressionItemsList this[int index]
    {
      get { return m_expressions_lists[index] as ExpressionItemsList; }
    }

    /// <summary>
    /// Linear search; with duplicate names the earliest list wins, and null is returned when no
    /// name matches.
    /// </summary>
    public ExpressionItemsList this[string p_name]
    {
      get
      {
        foreach(ExpressionItemsList pItem in m_expressions_lists)
        {
          if(pItem.Name == p_name)
            return pItem;
        }
        return null;
      }
    }
    #endregion

    #region Public properties.
    public int Count
    {
      get { return m_expressions_lists.Count; }
    }

    public string Name
    {
      get { return m_name; }
    }

    #endregion

    #region Public methods.
    public ExpressionGroup(string name)
    {
      m_expressions_lists = new ArrayList();
      m_name = name;
    }

    public void AddExpressionsList(ExpressionItemsList expression_list)
    {
      m_expressions_lists.Add(expression_list);
    }

    public void EvaluateGroup(Evaluation evaluation)
    {
      foreach(ExpressionItemsList list in m_expressions_lists)
        list.EvaluateList(evaluation);
    }

    /// <summary>
    /// For each list in order, the generator receives ExpressionListStarted, then the list's own
    /// code, then ExpressionListEnded, so each list's output sits between its own start and end
    /// calls.
    /// </summary>
    public void GenerateCode(Evaluation evaluation, ICodeGenerator code_generator,
      CodeGeneration code_type)
    {
      foreach(ExpressionItemsList list in m_expressions_lists)
      {
        // Generation "start" function.
        code_generator.ExpressionListStarted(list);

        // Generate code...
        list.GenerateCode(evaluation, code_generator, code_type);
        
        // ..."end" functions.
        code_generator.ExpressionListEnded(list);
      }
    }
    
    public void InitializeGroup(Evaluation evaluation, InitializationReason reason)
    {
      foreach(ExpressionItemsList list in m_expressions_lists)
        list.InitializeList(evaluation, reason);
    }

    public void ClearAllExpressions()
    {
      foreach(ExpressionItemsList list in m_expressions_lists)
        list.ClearAllExpressions();
    }
    #endregion

    #region Expressions storage management.
    public void RemoveExpressionList(int index)
    {
      m_expressions_lists.RemoveAt(index);
    }

    public void RemoveExpressionList(ExpressionItemsList list)
    {
      m_expressions_lists.Remove(list);
    }

    /// <summary>
    /// The clamp uses the count before removal: with 3 lists, order 7 becomes 2, Remove leaves 2
    /// items and Insert(2) appends at the end, while order -1 becomes 0. If the list is not in the
    /// group, Remove does nothing and Insert adds it. A null list or an empty group leaves the
    /// collection unchanged.
    /// </summary>
    public void SetExpressionListOrder(ExpressionItemsList list, int order)
    {
      if(list != null && m_expressions_lists.Count > 0)
      {
        // Okay, for once, keep the C-attitude and fix the index here: if there's
        //  not okay order value, we change it to some reasonable value
        if(order < 0) order = 0;
        if(order >= m_expressions_lists.Count) order = m_expressions_lists.Count - 1;

        // Remove the item and insert it in the designated place.
        m_expressions_lists.Remove(list);
        m_expressions_lists.Insert(order, list);
      }
    }
    #endregion

    #region Serialization methods.
    public void SaveToXML(XmlWriter text_writer, NodeCreationParameters node_creation_params)
    {
      text_writer.WriteStartElement("Group");
      text_writer.WriteAttributeString("Name", m_name);
      foreach(ExpressionItemsList list in m_expressions_lists)
        list.SaveToXML(text_writer, node_creation_params);
      text_writer.WriteEndElement();
    }

    /// <summary>
    /// Replaces the current contents, and passes loaded_nodes on unchanged to every list, so the
    /// nodes of all lists collect in one table.
    /// </summary>
    public void LoadFromXML(Hashtable loaded_nodes, NodeCreationParameters node_creation_params,
      XmlReader group_node_reader, ImportMappings import_mappings)
    {
      m_expressions_lists.Clear();
      while(Auxiliary.ReadAndMoveToContent(group_node_reader))
      {
        if(group_node_reader.NodeType == XmlNodeType.Element &&
          !group_node_reader.IsEmptyElement)
        {
          if(group_node_reader.LocalName == "Expressions")
          {
            // Only non-empty "Expressions" elements create a list. Each list is added before it
            // loads, so it stays in the group even if its load throws partway.
            ExpressionItemsList pList = new ExpressionItemsList();
            AddExpressionsList(pList);
            pList.LoadFromXML(loaded_nodes, node_creation_params,
              group_node_reader, import_mappings);
          }
        }
        // Returning at this group's own end tag leaves the following siblings to the caller's
        // reader loop.
        if(group_node_reader.LocalName == "Group" &&
          group_node_reader.NodeType == XmlNodeType.EndElement)
          return;
      }
    }
    #endregion

    #region IEnumerable Members
    public IEnumerator GetEnumerator()
    {
      return m_expressions_lists.GetEnumerator();
    }
    #endregion
  }
}
