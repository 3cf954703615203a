/*
 * Pairs a name with the root FunctionNode of an expression and converts that node graph to and
 * from XML. Saving writes an Expression element holding a flat run of FunctionNode elements. Each
 * node is written with its properties and terminals, and the nodes feeding its input and parameter
 * terminals follow it depth first. The static ExpressionsGroups registry of saved GUIDs is shared
 * by every item saved, so no node is written twice. Loading reads the same elements back: each
 * FunctionNode element is created, its terminals are reset and reloaded, their variables are
 * registered in the engine's storage, and the first node read becomes the returned root.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD
{
// ************************************************************************
	public class ExpressionItem
	{
        /// <summary>
        /// Name that ExpressionItemsList uses for lookups; that list keeps names unique, this class
        /// does not check them.
        /// </summary>
        private string m_name;
        /// <summary>
        /// Root node of the expression: on save it is the first FunctionNode written, and on load
        /// the first FunctionNode element read becomes this root.
        /// </summary>
        private FunctionNode m_expression;

        public string Name
        {
            get { return m_name; }
        }

        public FunctionNode Expression
        {
            get { return m_expression; }
        }

        public ExpressionItem(string name, FunctionNode expression)
		{
            m_name = name;                  // the expression name
            m_expression = expression;      // the expression (function node reference)
        }

        /// <summary>
        /// Recurses into the nodes that drive this node's slave terminals, so those upstream nodes
        /// are written after it inside the same Expression element. A terminal is followed only
        /// when its attached variable has a parent node, the attachment is direct and that node is
        /// not a user node member. Non-slave terminals are skipped, and a null collection writes
        /// nothing.
        /// </summary>
        private void SaveConnectedNodesToXML(XmlWriter text_writer, NodeCreationParameters node_creation_params, TerminalCollection terminals)
        {
            if (terminals == null) return;

            foreach (DictionaryEntry entry in terminals)
            {
                SlaveTerminal slave = entry.Value as SlaveTerminal;

                if (slave != null)
                {
                    // do not save the attached node if it's an user node
                    if (slave.AttachedVariable != null && slave.AttachedVariable.ParentNode != null && !slave.AttachedIndirectly && !slave.AttachedVariable.ParentNode.IsUserNodeMember)
                        SaveExpressionToXML(text_writer, node_creation_params, slave.AttachedVariable.ParentNode);
                }
            }
        }

        /// <summary>
        /// Writes one collection as an element named after the TerminalType value, e.g.
        /// TerminalType.Outputs gives an Outputs element, which is the name
        /// LoadAndRegisterTerminalConfiguration switches on when reading back. Each terminal writes
        /// itself with the node name plus a dot as prefix, e.g. "Add1.". A null collection writes
        /// no element, so loading leaves that collection untouched.
        /// </summary>
        private void SaveTerminals(XmlWriter text_writer, FunctionNode base_node, TerminalType term_type, TerminalCollection terminals)
        {
            if (terminals != null)
            {
                // output terminals
                text_writer.WriteStartElement(term_type.ToString());

                foreach (DictionaryEntry terminal_entry in terminals)
                {
                    Terminal terminal = terminal_entry.Value as Terminal;

                    if (terminal != null) 
                        terminal.SaveToXML(text_writer, base_node.NodeName + ".");
                }
                text_writer.WriteEndElement();
            }
        }

        private void SaveTerminalConfiguration(XmlWriter text_writer, FunctionNode base_node)
        {
            // write terminal configuration
            SaveTerminals(text_writer, base_node, TerminalType.Inputs, base_node.Inputs);

            // Only the inputs of a VariableBindingNode are written, so on load LoadTerminals is
            // never called for its parameters or outputs.
            if (base_node.GetType() != typeof(VariableBindingNode))
            {
                SaveTerminals(text_writer, base_node, TerminalType.Parameters, base_node.Parameters);
                SaveTerminals(text_writer, base_node, TerminalType.Outputs, base_node.Outputs);
            }
        }

        /// <summary>
        /// The returned value is written as LibraryGUID and passed to BoxManipulation.CreateNode on
        /// load. VariableBindingNode gets Guid.Empty because loading recognises it by its type name
        /// and constructs it directly.
        /// </summary>
        private Guid RetrieveAssemblyGuid(BoxPluginsManipulation bm, FunctionNode node)
        {
            // the GUID of the User Node is not possible to retrieve in this way
            if (node.GetType() == typeof(VariableBindingNode))
                return Guid.Empty;

            return bm.GetAssemblyGuid(node.GetType().Assembly);
        }

        private void SaveExpressionToXML(XmlWriter text_writer, NodeCreationParameters node_creation_params, FunctionNode base_node)
        {
            // nodes are saved only if they are not already saved
            if (!ExpressionsGroups.SavedNodeRegistered(base_node.GUID))
            {
                // Registering before anything is written means that a cycle back to this node, or
                // a second path reaching it, finds the GUID already registered and stops, so each
                // node appears once per save.
                ExpressionsGroups.RegisterSavedNode(base_node.GUID, null);

                // write the basic header of the node
                text_writer.WriteStartElement("FunctionNode");
                // These five attributes are the ones LoadStuffFromInsideXML reads back: GUID and
                // LibraryGUID are parsed with new Guid, Type picks the class to create, and Name
                // and NamePrefix are copied onto the new node.
                text_writer.WriteAttributeString("LibraryGUID", XmlConvert.ToString(RetrieveAssemblyGuid(node_creation_params.BoxManipulation, base_node)));
                text_writer.WriteAttributeString("Type", base_node.GetType().FullName);
                text_writer.WriteAttributeString("GUID", XmlConvert.ToString(base_node.GUID));
                text_writer.WriteAttributeString("Name", base_node.NodeName);
                text_writer.WriteAttributeString("NamePrefix", base_node.VariableNamePrefix);

                // write the settings block 
                text_writer.WriteStartElement("Properties");

                // write custom variables
                base_node.SaveToXML(text_writer);

                text_writer.WriteEndElement();

                // Save the terminal definition block
                SaveTerminalConfiguration(text_writer, base_node);

                // close the node
                text_writer.WriteEndElement();

                // Save so far not attached nodes...
                SaveConnectedNodesToXML(text_writer, node_creation_params, base_node.Inputs);
                SaveConnectedNodesToXML(text_writer, node_creation_params, base_node.Parameters);
            }
        }

        /// <summary>
        /// Writes nothing at all, not even the Expression element, when the root node was already
        /// registered earlier in the same save, for example because another expression reached it
        /// through its inputs. Otherwise the Expression element carries the name and wraps every
        /// node reachable from the root that was not saved yet.
        /// </summary>
        public void SaveToXML(XmlWriter text_writer, NodeCreationParameters node_creation_params)
        {
            // We are only a shell for real nodes. We only signal beginning of new expressions
            if (!ExpressionsGroups.SavedNodeRegistered(m_expression.GUID))
            {
                text_writer.WriteStartElement("Expression");
                text_writer.WriteAttributeString("Name", this.m_name);

                // Save the node
                SaveExpressionToXML(text_writer, node_creation_params, m_expression);

                // close the expression
                text_writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Status defaults to Enabled: if the Status text fails to parse, the exception is caught,
        /// the status stays Enabled and the slave flags are not read. Negated and
        /// AttachedIndirectly are true only when the attribute text equals
        /// XmlConvert.ToString(true), which is "true"; text such as "True" or "1" gives false. The
        /// status is assigned after the try block, so it is set in every case.
        /// </summary>
        private static void SetTerminalProperties(Terminal terminal, XmlReader terminal_node_reader)
        {
            // terminal status can be only enabled/disabled
            string status_string = Auxiliary.StringFromXMLAttribute(terminal_node_reader, "Status");
            TerminalStatus status = TerminalStatus.Enabled;
            
            try
            {
                // convert to the status enum type
                status = (TerminalStatus)Auxiliary.EnumParse(typeof(TerminalStatus), status_string);

                SlaveTerminal slave = Terminal.SafeTypeCastToSlaveTerminal(terminal);

                if (slave != null)
                {
                    // negation
                    string bool_string = Auxiliary.StringFromXMLAttribute(terminal_node_reader, "Negated");
                    string indirectly_string = Auxiliary.StringFromXMLAttribute(terminal_node_reader, "AttachedIndirectly");

                    slave.Negated = bool_string == XmlConvert.ToString(true);
                    slave.AttachedIndirectly = indirectly_string == XmlConvert.ToString(true);
                }
            }
            catch
            {
            }

            terminal.Status = status;
        }

		/// <summary>
		/// Builds one variable from the Name, Unit, Type and GUID attributes of a Variable element,
		/// then lets the variable read its own content. When IVariable.GetVariableType does not
		/// know the type text, it is compared with the full names of TPGValue and ByteArrayValue;
		/// if neither matches, var_type stays null. The GUID text must parse, or new Guid throws
		/// FormatException. With import mappings, the variable gets the GUID that
		/// CreateAndAddNewGUID returns.
		/// </summary>
		private static IVariable CreateVariableItemFromSelfValue(XmlReader variable_node_reader, ImportMappings import_mappings)
		{
            string name = Auxiliary.StringFromXMLAttribute(variable_node_reader, "Name");
            string unit = Auxiliary.StringFromXMLAttribute(variable_node_reader, "Unit");
            string type = Auxiliary.StringFromXMLAttribute(variable_node_reader, "Type");
            string guid = Auxiliary.StringFromXMLAttribute(variable_node_reader, "GUID");

            Type var_type = IVariable.GetVariableType(type);

            if (var_type == null)
            {
                if (type == typeof(TPGValue).ToString())
                    var_type = typeof(TPGValue);

                if (type == typeof(ByteArrayValue).ToString())
                    var_type = typeof(ByteArrayValue);
            }

            // create a new GUID
            Guid new_guid = new Guid(guid);

            if (import_mappings != null)
                new_guid = import_mappings.CreateAndAddNewGUID(new_guid);
            
            IVariable item = IVariable.CreateVariable(name, unit, new_guid, var_type, null);

            item.LoadFromXML(variable_node_reader, false);

            return item;
		}

        /// <summary>
        /// Reads the children of the current element, such as DefaultValue or ComputedValue, up to
        /// its matching end tag. It returns the variable built from the first non-empty Variable
        /// child; later Variable children are read past but ignored, and null is returned when
        /// there is none. The name gets the prefix and a dot, e.g. prefix "Add1" and name "Value"
        /// give "Add1.Value". The variable is stored under its GUID together with the terminal's
        /// node and the origin.
        /// </summary>
        private static IVariable RegisterVariables(XmlReader value_node_reader, Terminal terminal, string variable_name_prefix, VariableOrigin origin, VariablesStorage variables_storage, ImportMappings import_mappings)
        {
            IVariable result = null;

            // remember the terminal name
            string term_name = value_node_reader.LocalName;

            while(Auxiliary.ReadAndMoveToContent(value_node_reader))
            {
                if (value_node_reader.NodeType == XmlNodeType.Element && !value_node_reader.IsEmptyElement && value_node_reader.LocalName == "Variable" && result == null)
                {
                    result = CreateVariableItemFromSelfValue(value_node_reader, import_mappings);
                    result.Name = variable_name_prefix + "." + result.Name;

                    VariableItem item = new VariableItem(result, terminal.ParentNode, origin);
                    variables_storage.InsertVariable(result.GUID, item);
                }

                if (value_node_reader.LocalName == term_name && value_node_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads the children of one Terminal element until its end tag. DefaultValue applies to
        /// every terminal passed in, while ComputedValue and OutputMode are handled only for output
        /// terminals. The computed value becomes the attached variable with origin
        /// OutputAutomaticValue. The OutputMode variable is kept only if it is an Int64Variable;
        /// any other type leaves OutputMode null, although the variable is still registered in
        /// storage.
        /// </summary>
        private static void LoadDefaultValues(Terminal terminal, string variable_name_prefix, 
            XmlReader terminal_definition_reader, NodeCreationParameters node_creation_parameters, VariableOrigin origin, ImportMappings import_mappings)
        {
            while (Auxiliary.ReadAndMoveToContent(terminal_definition_reader))
            {
                if (terminal_definition_reader.NodeType == XmlNodeType.Element && !terminal_definition_reader.IsEmptyElement)
                {
                    if (terminal_definition_reader.LocalName == "DefaultValue")
                        terminal.DefaultValue = RegisterVariables(terminal_definition_reader, terminal, variable_name_prefix, origin, node_creation_parameters.Engine.Variables, import_mappings);

                    // output terminals hold special kind of values
                    if (Terminal.SafeTypeCastToOutputTerminal(terminal) != null)
                    {
                        if (terminal_definition_reader.LocalName == "ComputedValue")
                            terminal.AttachedVariable = RegisterVariables(terminal_definition_reader, terminal, variable_name_prefix, VariableOrigin.OutputAutomaticValue, node_creation_parameters.Engine.Variables, import_mappings);

                        if (terminal_definition_reader.LocalName == "OutputMode")
                            Terminal.SafeTypeCastToOutputTerminal(terminal).OutputMode = RegisterVariables(terminal_definition_reader, terminal, variable_name_prefix, VariableOrigin.OutputMode, node_creation_parameters.Engine.Variables, import_mappings) as Int64Variable;   // OutputMode is always Int64
                    }        
                }

                if (terminal_definition_reader.LocalName == "Terminal" && terminal_definition_reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        /// <summary>
        /// Applies one Terminal element to an existing terminal, and does nothing more when the
        /// terminal is null, as when the name in the XML matches none of the node's terminals.
        /// AttachedVariable only sets VariableAccessGUID, a link that is not resolved here. Empty
        /// text gives Guid.Empty, and that value is passed through the import mappings as well.
        /// Values are loaded only for non-input terminals and only when the element has content.
        /// </summary>
        private static void LoadBasicTerminal(
            XmlReader terminal_node_reader, 
            Terminal terminal, 
            string variable_name_prefix,
            NodeCreationParameters node_creation_parameters,
            VariableOrigin origin,
            ImportMappings import_mappings,
            bool can_load_default_values
            )
        {
            string s_attached_variable_id = Auxiliary.StringFromXMLAttribute(terminal_node_reader, "AttachedVariable");

            if (terminal != null)
            {
                Guid attached_variable_id = (s_attached_variable_id != "") ? new Guid(s_attached_variable_id) : Guid.Empty;

                if (import_mappings != null)
                    attached_variable_id = import_mappings.CreateAndAddNewGUID(attached_variable_id);

                // attach the variable link (the variable link means that there is a sign X, that a variable GUID is attached, 
                // but the variable itself isn't registered)
                terminal.VariableAccessGUID = attached_variable_id;
                SetTerminalProperties(terminal, terminal_node_reader);

                if (!terminal.IsInput)
                {
                    // load default values and computed values
                    if (can_load_default_values) LoadDefaultValues(terminal, variable_name_prefix, terminal_node_reader, node_creation_parameters, origin, import_mappings);
                }
            } 
        }

        /// <summary>
        /// Resets every terminal in the collection first, so terminals the XML does not mention end
        /// up disabled and unlinked, and input terminals end up not negated. It then reads child
        /// elements up to the end tag of the element it started on (Inputs, Parameters or Outputs).
        /// A TransparentTerminal wraps inner Terminal elements that all configure the terminal
        /// named by the wrapper. The returned collection holds only non-input terminals whose
        /// loaded variables have a GUID equal to Guid.Empty, for the caller to register.
        /// </summary>
        private static TerminalCollection LoadTerminals(FunctionNode function_node, XmlReader terminal_definitions_reader, TerminalCollection terminals, NodeCreationParameters node_creation_parameters, VariableOrigin origin, ImportMappings import_mappings)
        {
            // Set all terminals to disabled...
            foreach (DictionaryEntry entry in terminals)
            {
                Terminal terminal = entry.Value as Terminal;

                if (terminal != null)
                {
                    terminal.Status = TerminalStatus.Disabled;
                    terminal.VariableAccessGUID = Guid.Empty;

                    InputTerminal input = Terminal.SafeTypeCastToInputTerminal(terminal);
                    if (input != null)
                        input.Negated = false;
                }
            }

            string exit_terminal_name = terminal_definitions_reader.LocalName;

            while (Auxiliary.ReadAndMoveToContent(terminal_definitions_reader))
            {
                if (terminal_definitions_reader.NodeType == XmlNodeType.Element && terminal_definitions_reader.HasAttributes)
                {
                    // For a TransparentTerminal this flag comes from the wrapper element, not from
                    // the inner Terminal elements.
                    bool can_load_default_values = !terminal_definitions_reader.IsEmptyElement;

                    if (terminal_definitions_reader.LocalName == "Terminal")
                    {
						string name = Auxiliary.StringFromXMLAttribute(terminal_definitions_reader, "Name");
						LoadBasicTerminal(terminal_definitions_reader, terminals[name], function_node.NodeName, node_creation_parameters, origin,
							import_mappings, can_load_default_values);
                    }

                    if (terminal_definitions_reader.LocalName == "TransparentTerminal")
                    {
                        string name = Auxiliary.StringFromXMLAttribute(terminal_definitions_reader, "Name");
                        
                        Terminal lastpart = Terminal.SafeTypeCastToBasicTerminal(terminals[name]);

                        while (Auxiliary.ReadAndMoveToContent(terminal_definitions_reader))
                        {
                            // The prefix is the node name plus the part of the wrapper's name
                            // before the last occurrence of the terminal's own name, minus the
                            // separator. Example: node "N", name "Sub.In1" and terminal name "In1"
                            // give LastIndexOf 4, Substring(0, 3) "Sub", and prefix "N.Sub".
                            if (terminal_definitions_reader.NodeType == XmlNodeType.Element && !terminal_definitions_reader.IsEmptyElement && terminal_definitions_reader.LocalName == "Terminal")
                                LoadBasicTerminal(terminal_definitions_reader, terminals[name], function_node.NodeName + "." + name.Substring(0, name.LastIndexOf(lastpart.Name) - 1), node_creation_parameters, origin,
                                    import_mappings, can_load_default_values);

                            if (terminal_definitions_reader.LocalName == "TransparentTerminal" && terminal_definitions_reader.NodeType == XmlNodeType.EndElement)
                                break;
                        }
                    }
                }

                if (terminal_definitions_reader.LocalName == exit_terminal_name && terminal_definitions_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            // collect terminals definition and compose it from the loaded xml    
            TerminalCollection updated_struct = new TerminalCollection();
            foreach (DictionaryEntry entry in terminals)
            {
                Terminal terminal = entry.Value as Terminal;

                if (terminal != null && !terminal.IsInput)
                {   
                    // The flag stops an output whose default value and computed value both match
                    // from being added twice.
                    bool registered = false;
                    if (terminal.DefaultValue != null && terminal.DefaultValue.GUID == Guid.Empty)
                    {
                        updated_struct.AddTerminal(terminal);
                        registered = true;
                    }

                    if (!registered && terminal.IsOutput && terminal.AttachedVariable != null && terminal.AttachedVariable.GUID == Guid.Empty)
                        updated_struct.AddTerminal(terminal);
                }
            }

            return updated_struct;
        }

        // reads terminal status and stuff from terminal definition node
        private static void LoadAndRegisterTerminalConfiguration(FunctionNode function_node, NodeCreationParameters node_creation_parameters, XmlReader function_node_definition_reader, ImportMappings import_mappings)
        {
            // Reads the children of one FunctionNode element up to its end tag. Each terminal
            // block is loaded with its own origin, and any terminals LoadTerminals returns are
            // registered in the engine storage. Outputs are registered three times, once each for
            // the manual value, the automatic value and the output mode. The Properties block goes
            // to the node's own LoadFromXML, and other elements are ignored.
            while (Auxiliary.ReadAndMoveToContent(function_node_definition_reader))
            {
                // We are interested only in non-empty nodes
                if (function_node_definition_reader.NodeType == XmlNodeType.Element && !function_node_definition_reader.IsEmptyElement)
                {
                    TerminalCollection collection = null;

                    switch (function_node_definition_reader.LocalName)
                    {
                        case "Inputs":
                            collection = LoadTerminals(function_node, function_node_definition_reader, function_node.Inputs, node_creation_parameters, VariableOrigin.InputDefault, import_mappings);
                            if (collection.Count > 0)
                                node_creation_parameters.Engine.Variables.RegisterTerminals(
									function_node,
									collection, VariableOrigin.InputDefault);
                            break;
                        case "Parameters":
                            collection = LoadTerminals(function_node, function_node_definition_reader, function_node.Parameters, node_creation_parameters, VariableOrigin.ParameterDefault, import_mappings);
                            if (collection.Count > 0)
                                node_creation_parameters.Engine.Variables.RegisterTerminals(
									function_node,
									collection, VariableOrigin.ParameterDefault);
                            break;
                        case "Outputs":
                            collection = LoadTerminals(function_node, function_node_definition_reader, function_node.Outputs, node_creation_parameters, VariableOrigin.OutputManualValue, import_mappings);
                            if (collection.Count > 0)
                            {
                                node_creation_parameters.Engine.Variables.RegisterTerminals(
									function_node,
									collection, VariableOrigin.OutputManualValue);
                                node_creation_parameters.Engine.Variables.RegisterTerminals(
									function_node,
									collection, VariableOrigin.OutputAutomaticValue);
                                node_creation_parameters.Engine.Variables.RegisterTerminals(
									function_node,
									collection, VariableOrigin.OutputMode);
                            }
                            break;
                        case "Properties":
                            function_node.LoadFromXML(function_node_definition_reader, node_creation_parameters.Engine);
                            break;
                        default:
                            break;
                    }
                }

                // Is it the exit condition?
                if (function_node_definition_reader.LocalName == "FunctionNode" && function_node_definition_reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        /// <summary>
        /// Reads FunctionNode elements until the end of the enclosing Expression element. With
        /// import mappings, node GUIDs are remapped, and the remapped GUID is the key in
        /// loaded_nodes, a table shared across the whole load; Hashtable.Add throws
        /// ArgumentException on a repeated key. A VariableBindingNode is matched by its full type
        /// name and created directly. Every other type comes from BoxManipulation.CreateNode, and a
        /// null result there ends the load with an ApplicationException naming the node, type and
        /// library.
        /// </summary>
        private static FunctionNode LoadStuffFromInsideXML(Hashtable loaded_nodes, NodeCreationParameters node_creation_params, 
            ExpressionItemsList parent_list, XmlReader expression_item_reader, ImportMappings import_mappings)
		{
            FunctionNode result = null;

			while(Auxiliary.ReadAndMoveToContent(expression_item_reader))
			{
                if (expression_item_reader.NodeType == XmlNodeType.Element && !expression_item_reader.IsEmptyElement && expression_item_reader.LocalName == "FunctionNode")
				{
                    Guid guid = new Guid(Auxiliary.StringFromXMLAttribute(expression_item_reader, "GUID"));
                    Guid assembly_guid = new Guid(Auxiliary.StringFromXMLAttribute(expression_item_reader, "LibraryGUID"));
                    string full_type_name = Auxiliary.StringFromXMLAttribute(expression_item_reader, "Type");
                    string name = Auxiliary.StringFromXMLAttribute(expression_item_reader, "Name");
                    string name_prefix = Auxiliary.StringFromXMLAttribute(expression_item_reader, "NamePrefix");
		
                    if (import_mappings != null)
                        guid = import_mappings.CreateAndAddNewGUID(guid);

                    FunctionNode node = null;

                    // User node can't be resolved with the conventional way
                    if (full_type_name == "RALROVO.EvaluationEngine.FBD.Variables.VariableBindingNode")
                        node = new VariableBindingNode(guid);
                    else
                        node = node_creation_params.BoxManipulation.CreateNode(assembly_guid, full_type_name, guid);

                    if (node != null)
                    {
                        node.NodeName = name;
                        node.VariableNamePrefix = name_prefix;

                        // Load the terminals definition
                        LoadAndRegisterTerminalConfiguration(node, node_creation_params, expression_item_reader, import_mappings);

                        // the first node is the base node
                        if (result == null) 
                            result = node;

                        loaded_nodes.Add(guid, node);
                    }
                    else
                        throw new ApplicationException(String.Format("Installed libraries don't contain the node {0} of the type {1} from the library {2}", name, full_type_name, assembly_guid));
                }

                if (expression_item_reader.LocalName == "Expression" && expression_item_reader.NodeType == XmlNodeType.EndElement)
                    break;
			}

            // return the base node 
            return result;
		}

        /// <summary>
        /// Returns the root node, or null when the Expression element holds no non-empty
        /// FunctionNode element; every node read is also added to loaded_nodes.
        /// </summary>
        public static FunctionNode LoadFromXML(Hashtable loaded_nodes, NodeCreationParameters node_creation_params, 
            ExpressionItemsList parent_list, XmlReader expression_item_reader, ImportMappings import_mappings)
        {
            // read the stuff until closing
            FunctionNode result = LoadStuffFromInsideXML(loaded_nodes, node_creation_params, parent_list, expression_item_reader, import_mappings);

            return result;
        }
    }
}
