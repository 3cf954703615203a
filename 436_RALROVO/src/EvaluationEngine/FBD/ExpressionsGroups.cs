/*
 * Keeps an ordered list of ExpressionGroup objects, each holding an ordered list of
 * ExpressionItemsList; initialization, evaluation, code generation, clearing and saving go through
 * groups and then lists in list order. Loading rebuilds the whole tree, gathers every loaded node
 * into one table shared by all groups, and only after all groups are read attaches each input and
 * parameter terminal to the variable its stored GUID names. A static table, emptied at the start
 * of each save, records nodes registered while saving.
 */
namespace RALROVO.EvaluationEngine.FBD
{
    using System;
    using System.Xml;
    using System.Collections;
    using RALROVO.EvaluationEngine.FBD.Terminals;
    using RALROVO.EvaluationEngine.FBD.Variables;
    using RALROVO.EvaluationEngine.FBD.Platforms;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;

    public class ExpressionsGroups : IEnumerable
    {
        private ArrayList m_groups;
        /// <summary>
        /// Static, so it is shared by every instance; SaveToXML empties it at the start of each
        /// save.
        /// </summary>
        private static Hashtable m_load_saved_nodes = new Hashtable();

        /// <summary>
        /// ArrayList throws ArgumentOutOfRangeException for a bad index.
        /// </summary>
        public ExpressionGroup this[int index]
        {
            get { return m_groups[index] as ExpressionGroup; }
        }

        /// <summary>
        /// Linear search that returns the first group with that name, or null.
        /// </summary>
        public ExpressionGroup this[string p_name]
        {
            get
            {
                foreach (ExpressionGroup element in m_groups)
                    if (element.Name == p_name)
                        return element;
                return null;
            }
        }

        public int Count
        {
            get { return m_groups.Count; }
        }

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
            foreach (ExpressionGroup group in m_groups)
                group.InitializeGroup(evaluation, reason);
        }

        public void EvaluateGroups(Evaluation evaluation)
        {
            foreach (ExpressionGroup group in m_groups)
                group.EvaluateGroup(evaluation);
        }

        /// <summary>
        /// GroupStarted and GroupEnded bracket each group's output, so the generator sees them in
        /// list order.
        /// </summary>
        public void GenerateCode(Evaluation evaluation, ICodeGenerator code_generator, CodeGeneration code_type)
        {
            foreach (ExpressionGroup group in m_groups)
            {
                code_generator.GroupStarted(group);
                group.GenerateCode(evaluation, code_generator, code_type);
                code_generator.GroupEnded(group);
            }
        }

        public void ClearAllExpressions()
        {
            foreach (ExpressionGroup group in m_groups)
                group.ClearAllExpressions();
        }

        public static void ClearSavedNodesTags()
        {
            m_load_saved_nodes.Clear();
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException when the GUID is already registered;
        /// SavedNodeRegistered can be checked first.
        /// </summary>
        public static void RegisterSavedNode(Guid guid, object tag)
        {
            m_load_saved_nodes.Add(guid, tag);
        }


        public static bool SavedNodeRegistered(Guid guid)
        {
            return m_load_saved_nodes.Contains(guid);
        }

        public void SaveToXML(XmlWriter text_writer, NodeCreationParameters node_creation_params)
        {
			ClearSavedNodesTags();

            text_writer.WriteStartElement("Groups");

            foreach (ExpressionGroup group in m_groups)
                group.SaveToXML(text_writer, node_creation_params);

            text_writer.WriteEndElement();
        }

        /// <summary>
        /// Reads each loaded node's Inputs, then its Parameters. A terminal whose GUID isn't empty
        /// gets the engine variable stored under that GUID, which must be present in storage; an
        /// empty GUID detaches it.
        /// </summary>
        private void ConnectInputsAndParameters (VariablesStorage variables_storage, Hashtable loaded_nodes)
        {
            IDictionaryEnumerator enumerator = loaded_nodes.GetEnumerator();

            while (enumerator.MoveNext())
            {
                DictionaryEntry enum_entry = (DictionaryEntry)enumerator.Current;

                FunctionNode node = enum_entry.Value as FunctionNode;

                if (node != null)
                {
                    for (int ultimos_dos_terminals = 0; ultimos_dos_terminals < 2; ultimos_dos_terminals++)
                    {
                        TerminalCollection terminals = ultimos_dos_terminals == 0 ? node.Inputs : node.Parameters;

                        if (terminals != null)
                            foreach (DictionaryEntry entry in terminals)
                            {
                                Terminal terminal = Terminal.SafeTypeCastToBasicTerminal(entry.Value as Terminal);

                                if (terminal != null)
                                    if (terminal.VariableAccessGUID != Guid.Empty)
                                        terminal.AttachedVariable = variables_storage[terminal.VariableAccessGUID].EngineVariable;
                                    else
                                        terminal.AttachedVariable = null;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all existing groups. Terminals are connected only after every group has been
        /// read, using the engine's variable storage as it stands then; reading stops at the Groups
        /// end tag.
        /// </summary>
        public void LoadFromXML(NodeCreationParameters node_creation_parameters, XmlReader expressions_reader, ImportMappings import_mappings)
        {
            Hashtable loaded_nodes = new Hashtable();

            m_groups.Clear();

            while (Auxiliary.ReadAndMoveToContent(expressions_reader))
            {
                if (expressions_reader.NodeType == XmlNodeType.Element && !expressions_reader.IsEmptyElement)
                    if (expressions_reader.LocalName == "Group")
                    {
                        string name = Auxiliary.StringFromXMLAttribute(expressions_reader, "Name");
                        ExpressionGroup group = new ExpressionGroup(name);
                        AddGroup(group);
                        group.LoadFromXML(loaded_nodes, node_creation_parameters, expressions_reader, import_mappings);
                    }

                if (expressions_reader.LocalName == "Groups" && expressions_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            ConnectInputsAndParameters(node_creation_parameters.Engine.Variables, loaded_nodes);
        }
        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return m_groups.GetEnumerator();
        }

        #endregion
    }


    /// <summary>
    /// Holds a named, ordered list of ExpressionItemsList; each operation goes through the lists in
    /// order, and that order decides their evaluation order.
    /// </summary>
    public class ExpressionGroup : IEnumerable
    {
        private string m_name;
        private ArrayList m_expressions_lists;

        public ExpressionItemsList this[int index]
        {
            get { return m_expressions_lists[index] as ExpressionItemsList; }
        }

        public ExpressionItemsList this[string p_name]
        {
            get
            {
                foreach (ExpressionItemsList element in m_expressions_lists)
                    if (element.Name == p_name)
                        return element;
                return null;
            }
        }

        public int Count
        {
            get { return m_expressions_lists.Count; }
        }

        public string Name
        {
            get { return m_name; }
        }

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
            foreach (ExpressionItemsList list in m_expressions_lists)
                list.EvaluateList(evaluation);
        }

		public void GenerateCode(Evaluation evaluation, ICodeGenerator code_generator, CodeGeneration code_type)
		{
			foreach (ExpressionItemsList list in m_expressions_lists)
			{
				code_generator.ExpressionListStarted(list);
				list.GenerateCode(evaluation, code_generator, code_type);
                code_generator.ExpressionListEnded(list);
			}
		}

        public void InitializeGroup(Evaluation evaluation, InitializationReason reason)
        {
            foreach (ExpressionItemsList list in m_expressions_lists)
                list.InitializeList(evaluation, reason);
        }

        public void ClearAllExpressions()
        {
            foreach (ExpressionItemsList list in m_expressions_lists)
                list.ClearAllExpressions();
        }

        /// <summary>
        /// ArrayList throws ArgumentOutOfRangeException for a bad index.
        /// </summary>
        public void RemoveExpressionList(int index)
        {
            m_expressions_lists.RemoveAt(index);
        }

        public void RemoveExpressionList(ExpressionItemsList list)
        {
            m_expressions_lists.Remove(list);
        }

        /// <summary>
        /// Clamps order into 0..Count-1, so with three lists 7 becomes 2 and -1 becomes 0. The
        /// clamp uses the count before removal, so the highest value lands exactly at the end after
        /// removal.
        /// </summary>
        public void SetExpressionListOrder(ExpressionItemsList list, int order)
        {
            if (list != null && m_expressions_lists.Count > 0)
            {
                if (order < 0)
                    order = 0;
                if (order >= m_expressions_lists.Count)
                    order = m_expressions_lists.Count - 1;

                m_expressions_lists.Remove(list);
                m_expressions_lists.Insert(order, list);
            }
        }

        public void SaveToXML(XmlWriter text_writer, NodeCreationParameters node_creation_params)
        {
            text_writer.WriteStartElement("Group");
            text_writer.WriteAttributeString("Name", m_name);

            foreach (ExpressionItemsList list in m_expressions_lists)
                list.SaveToXML(text_writer, node_creation_params);

            text_writer.WriteEndElement();
        }

        /// <summary>
        /// Replaces all lists; each non-empty Expressions element becomes a list added before its
        /// contents load, and the method returns at the Group end tag. loaded_nodes is shared
        /// across groups so terminals can be connected later.
        /// </summary>
        public void LoadFromXML(Hashtable loaded_nodes, NodeCreationParameters node_creation_params, XmlReader group_node_reader, ImportMappings import_mappings)
        {
            m_expressions_lists.Clear();

            while (Auxiliary.ReadAndMoveToContent(group_node_reader))
            {
                if (group_node_reader.NodeType == XmlNodeType.Element && !group_node_reader.IsEmptyElement)
                    if (group_node_reader.LocalName == "Expressions")
                    {
                        ExpressionItemsList exprs = new ExpressionItemsList(Auxiliary.StringFromXMLAttribute(group_node_reader, "Name"));
                        AddExpressionsList(exprs);
                        exprs.LoadFromXML(loaded_nodes, node_creation_params, group_node_reader, import_mappings);
                    }

                if (group_node_reader.LocalName == "Group" && group_node_reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }
        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return m_expressions_lists.GetEnumerator();
        }

        #endregion
    }
}
