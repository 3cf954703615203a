/*
 * Writes a named expression, a graph of function nodes, to XML and rebuilds it from XML. Saving
 * starts at the root node and writes each node as a flat FunctionNode element. It then recurses
 * through nodes feeding its inputs and parameters, and uses the saved-node registry in
 * ExpressionsGroups so a shared node is written once. Loading reads those elements back in order
 * and recreates each node through the plugin manager. It restores the node's terminals and
 * registers their variables in the engine's storage, and the first node read becomes the
 * expression's root. When import mappings are given, every node and variable GUID read is replaced
 * through them.
 */
using System;
using System.Collections;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Runtime.InteropServices;
using System.Xml;

namespace RALROVO.EvaluationEngine.FBD
{
	/// <summary>
	/// Pairs an expression name with the root node of its graph; an ExpressionsItemsList holds
	/// these in order.
	/// </summary>
	public class ExpressionItem
	{
		private string m_name;
		private FunctionNode m_expression;

		public string Name
		{
			get
			{
				return m_name;
			}
		}

		public FunctionNode Expression
		{
			get
			{
				return m_expression;
			}
		}

		public ExpressionItem (string name, FunctionNode expression)
		{
			m_name = name;
			m_expression = expression;
		}

		/// <summary>
		/// Recurses into the nodes that drive the given slave terminals. Their elements follow the
		/// current node's element as siblings, not as children.
		/// </summary>
		private void SaveConnectedNodesToXML (XmlWriter text_writer, NodeCreationParameters node_creation_params, TerminalCollection terminals)
		{
			if (terminals == null)
				return ;
			foreach (DictionaryEntry terminal_entry in terminals)
			{
				SlaveTerminal terminal = terminal_entry.Value as SlaveTerminal;
				// Terminals attached indirectly, and sources that are user-node members, are not
				// followed, so those nodes are not written under this expression.
				if (terminal != null && terminal.AttachedVariable != null && terminal.AttachedVariable.ParentNode != null && !terminal.AttachedIndirectly && !terminal.AttachedVariable.ParentNode.IsUserNodeMember)
					SaveExpressionToXML(text_writer, node_creation_params, terminal.AttachedVariable.ParentNode);	// save cascade
			}
		}

		/// <summary>
		/// Writes one wrapper element named after the enum value, such as Inputs, which the
		/// loader's switch matches by name. Each terminal is written with the owning node's name
		/// plus a dot as prefix.
		/// </summary>
		private void SaveTerminals (XmlWriter text_writer, FunctionNode base_node, TerminalType term_type, TerminalCollection terminals)
		{
			if (terminals != null)
			{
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

		private void SaveTerminalConfiguration (XmlWriter text_writer, FunctionNode base_node)
		{
			SaveTerminals(text_writer, base_node, TerminalType.Inputs, base_node.Inputs);
			// A VariableBindingNode writes only its Inputs section; the loader resets its other
			// collections only when those sections appear.
			if (base_node.GetType() != typeof(Variables.VariableBindingNode))
			{
				SaveTerminals(text_writer, base_node, TerminalType.Parameters, base_node.Parameters);
				SaveTerminals(text_writer, base_node, TerminalType.Outputs, base_node.Outputs);
			}
		}

		/// <summary>
		/// A VariableBindingNode is not looked up in the plugin manager and gets Guid.Empty; the
		/// loader recognises it by its type name instead.
		/// </summary>
		private Guid RetrieveAssemblyGuid (BoxPluginsManipulation bm, FunctionNode node)
		{
			if (node.GetType() == typeof(Variables.VariableBindingNode))
				return Guid.Empty;
			else
				return bm.GetAssemblyGuid(node.GetType().Assembly);
		}

		private void SaveExpressionToXML (XmlWriter text_writer, NodeCreationParameters node_creation_params, FunctionNode base_node)
		{
			// Registering the GUID before writing and recursing stops a node reachable along two
			// paths, or along a cycle, from being written twice or looping forever.
			if (!ExpressionsGroups.SavedNodeRegistered(base_node.GUID))
			{
				ExpressionsGroups.RegisterSavedNode(base_node.GUID, null);

				// save all expressions in this expression item
				text_writer.WriteStartElement("FunctionNode");
				// LibraryGUID and Type together let the loader ask the plugin manager for the
				// right node class.
				text_writer.WriteAttributeString("LibraryGUID", XmlConvert.ToString(RetrieveAssemblyGuid(node_creation_params.BoxManipulation, base_node)));
				text_writer.WriteAttributeString("Type", base_node.GetType().FullName);
				text_writer.WriteAttributeString("GUID", XmlConvert.ToString(base_node.GUID));
				text_writer.WriteAttributeString("Name", base_node.NodeName);
				text_writer.WriteAttributeString("NamePrefix", base_node.VariableNamePrefix);
				text_writer.WriteStartElement("Properties");	// write properties/connections of this node
				base_node.SaveToXML(text_writer);
				text_writer.WriteEndElement();
				SaveTerminalConfiguration(text_writer, base_node);
				text_writer.WriteEndElement();

				// save all cascaded nodes connected to this node
				SaveConnectedNodesToXML(text_writer, node_creation_params, base_node.Inputs);
				SaveConnectedNodesToXML(text_writer, node_creation_params, base_node.Parameters);
			}
		}

		public void SaveToXML (XmlWriter text_writer, NodeCreationParameters node_creation_params)
		{
			// If the root was already written by another expression, the whole Expression element
			// is skipped, and this name will be absent from the file.
			if (!ExpressionsGroups.SavedNodeRegistered(m_expression.GUID))
			{
				text_writer.WriteStartElement("Expression");
				text_writer.WriteAttributeString("Name", m_name);
				SaveExpressionToXML(text_writer, node_creation_params, m_expression);
				text_writer.WriteEndElement();
			}
		}

		private static void SetTerminalProperties (Terminal terminal, XmlReader terminal_node_reader)
		{
			string status = Auxiliary.StringFromXMLAttribute(terminal_node_reader, "Status");
			TerminalStatus status_value = TerminalStatus.Enabled;
			// Status falls back to Enabled when parsing it throws. Any exception from this block
			// is dropped, and the status reached so far is still applied below.
			try 
			{
				status_value = (TerminalStatus)Auxiliary.EnumParse(typeof(TerminalStatus), status);
				SlaveTerminal input_terminal = Terminal.SafeTypeCastToSlaveTerminal(terminal);
				if (input_terminal != null)
				{
					string negated  = Auxiliary.StringFromXMLAttribute(terminal_node_reader, "Negated");
					string attached_indirectly  = Auxiliary.StringFromXMLAttribute(terminal_node_reader, "AttachedIndirectly");
					// XmlConvert.ToString(true) is "true", so any other text, or a missing
					// attribute, leaves the flag false.
					input_terminal.Negated = (negated == XmlConvert.ToString(true));
					input_terminal.AttachedIndirectly = attached_indirectly == XmlConvert.ToString(true);
				}
			}
			catch {}
			terminal.Status = status_value;
		}

		/// <summary>
		/// Builds a variable from the Name, Unit, Type and GUID attributes of a Variable element,
		/// then lets it read its own value from the same element.
		/// </summary>
		private static IVariable CreateVariableItemFromSelfValue (XmlReader variable_node_reader, ImportMappings import_mappings)
		{
			string var_name = Auxiliary.StringFromXMLAttribute(variable_node_reader, "Name");
			string var_unit = Auxiliary.StringFromXMLAttribute(variable_node_reader, "Unit");
			string type_name = Auxiliary.StringFromXMLAttribute(variable_node_reader, "Type");
			string guid_string = Auxiliary.StringFromXMLAttribute(variable_node_reader, "GUID");
			Type var_type = IVariable.GetVariableType(type_name);
			// The TPGValue and ByteArrayValue types are matched by full type name when the general
			// lookup returns null.
			if (var_type == null)
			{
				if (type_name == typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue).ToString())
					var_type = typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue);
				if (type_name == typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue).ToString())
					var_type = typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue);
			}
			// A GUID attribute that is not a valid GUID makes this constructor throw.
			Guid var_guid = new Guid(guid_string);
			if (import_mappings != null)
				var_guid = import_mappings.CreateAndAddNewGUID(var_guid);
			IVariable var_item = IVariable.CreateVariable(var_name, var_unit, var_guid, var_type, null);
			var_item.LoadFromXML(variable_node_reader, false);
			return var_item;
		}

		/// <summary>
		/// Scans the children of the current element, for example DefaultValue, up to that
		/// element's end tag, and returns the variable it registered or null.
		/// </summary>
		private static IVariable RegisterVariables (XmlReader value_node_reader, Terminal terminal, string variable_name_prefix, VariableOrigin origin, VariablesStorage variables_storage, ImportMappings import_mappings)
		{
			IVariable var_item = null;
			string local_name = value_node_reader.LocalName;
			while (Auxiliary.ReadAndMoveToContent(value_node_reader))
			{
				if (value_node_reader.NodeType == XmlNodeType.Element && !value_node_reader.IsEmptyElement)
				{
					// Only the first non-empty Variable child is used; later ones are read past
					// and ignored.
					if (value_node_reader.LocalName == "Variable" && (var_item == null))
					{
						var_item = CreateVariableItemFromSelfValue(value_node_reader, import_mappings);
						// The stored name is qualified with the node's prefix: prefix "Gain1" and
						// name "K" give "Gain1.K".
						var_item.Name = variable_name_prefix + '.' + var_item.Name;
						VariableItem item = new VariableItem(var_item, terminal.ParentNode, origin);
						variables_storage.InsertVariable(var_item.GUID, item);
					}
				}
				// Stops at the closing tag of the element the scan started on, leaving the reader
				// there for the caller.
				if (value_node_reader.LocalName == local_name && value_node_reader.NodeType == XmlNodeType.EndElement)
					break;
			}
			return var_item;
		}

		/// <summary>
		/// Reads the value elements of one Terminal element until its closing tag. DefaultValue
		/// uses the origin passed in, while ComputedValue and OutputMode use fixed origins.
		/// </summary>
		private static void LoadDefaultValues (Terminal terminal, string variable_name_prefix, XmlReader terminal_definition_reader, NodeCreationParameters node_creation_parameters, VariableOrigin origin, ImportMappings import_mappings)
		{
			while (Auxiliary.ReadAndMoveToContent(terminal_definition_reader))
			{
				if (terminal_definition_reader.NodeType == XmlNodeType.Element && !terminal_definition_reader.IsEmptyElement)
				{
					if (terminal_definition_reader.LocalName == "DefaultValue")
						terminal.DefaultValue = RegisterVariables(terminal_definition_reader, terminal, variable_name_prefix, origin, node_creation_parameters.Engine.Variables, import_mappings);
					// ComputedValue and OutputMode are read only for output terminals, since only
					// those carry an attached computed value and a mode.
					if (Terminal.SafeTypeCastToOutputTerminal(terminal) != null)
					{
						if (terminal_definition_reader.LocalName == "ComputedValue")
							terminal.AttachedVariable = RegisterVariables(terminal_definition_reader, terminal, variable_name_prefix, VariableOrigin.OutputAutomaticValue, node_creation_parameters.Engine.Variables, import_mappings);
						// The mode must be an Int64Variable; a variable of any other type is still
						// registered, but the `as` cast leaves OutputMode null.
						if (terminal_definition_reader.LocalName == "OutputMode")
							Terminal.SafeTypeCastToOutputTerminal(terminal).OutputMode = RegisterVariables(terminal_definition_reader, terminal, variable_name_prefix, VariableOrigin.OutputMode, node_creation_parameters.Engine.Variables, import_mappings) as Int64Variable;
					}
				}
				if (terminal_definition_reader.LocalName == "Terminal" && terminal_definition_reader.NodeType == XmlNodeType.EndElement)
					return ;
			}
		}

		/// <summary>
		/// Fills one terminal from a Terminal element: variable link, status, flags and, for
		/// non-input terminals with content, stored values. A null terminal, meaning its name was
		/// not found, is skipped.
		/// </summary>
		private static void LoadBasicTerminal (XmlReader terminal_node_reader, Terminal terminal, string variable_name_prefix, NodeCreationParameters node_creation_parameters, VariableOrigin origin, ImportMappings import_mappings, bool can_load_default_values)
		{
			string var_guid_string = Auxiliary.StringFromXMLAttribute(terminal_node_reader, "AttachedVariable");

			if (terminal != null)
			{
				// An empty AttachedVariable attribute becomes Guid.Empty, and that value is still
				// passed through the import mappings.
				Guid var_guid = (var_guid_string != "") ? new Guid(var_guid_string) : Guid.Empty;
				if (import_mappings != null)
					var_guid = import_mappings.CreateAndAddNewGUID(var_guid);

				terminal.VariableAccessGUID = var_guid;
				SetTerminalProperties(terminal, terminal_node_reader);
				if (!terminal.IsInput)
				{
					if (can_load_default_values)
						LoadDefaultValues(terminal, variable_name_prefix, terminal_node_reader, node_creation_parameters, origin, import_mappings);
				}
			}
		}

		/// <summary>
		/// Loads one Inputs, Parameters or Outputs section into the node's existing terminals. It
		/// returns the non-input terminals left without a stored variable.
		/// </summary>
		private static TerminalCollection LoadTerminals (FunctionNode function_node, XmlReader terminal_definitions_reader, TerminalCollection terminals, NodeCreationParameters node_creation_parameters, VariableOrigin origin, ImportMappings import_mappings)
		{

			// Every terminal is first reset to disabled, unlinked and not negated, so one that the
			// XML does not mention stays that way.
			foreach (DictionaryEntry entry in terminals)
			{
				Terminal terminal = entry.Value as Terminal;
				if (terminal != null)
				{
					terminal.Status = TerminalStatus.Disabled;
					terminal.VariableAccessGUID = Guid.Empty;
					InputTerminal input_terminal = Terminal.SafeTypeCastToInputTerminal(terminal);
					if (input_terminal != null)
						input_terminal.Negated = false;
				}
			}

			string local_name = terminal_definitions_reader.LocalName;
			while (Auxiliary.ReadAndMoveToContent(terminal_definitions_reader))
			{
				if (terminal_definitions_reader.NodeType == XmlNodeType.Element && terminal_definitions_reader.HasAttributes)
				{
					// Whether stored values may be read depends on the outer element, so a
					// TransparentTerminal's own emptiness also applies to its nested Terminal.
					bool can_load_default_values = !terminal_definitions_reader.IsEmptyElement;
					if (terminal_definitions_reader.LocalName == "Terminal")
					{
						string terminal_name = Auxiliary.StringFromXMLAttribute(terminal_definitions_reader, "Name");
						LoadBasicTerminal(terminal_definitions_reader, terminals[terminal_name], function_node.NodeName, node_creation_parameters, origin, import_mappings, can_load_default_values);
					}
					// A transparent terminal carries a nested Terminal element. Its prefix is the
					// collection key up to the terminal's own name, without the separator: key
					// "Sub.In1" with Name "In1" gives index 4, so Substring(0, 3) is "Sub" and the
					// prefix is NodeName + ".Sub".
					if (terminal_definitions_reader.LocalName == "TransparentTerminal")
					{
						string terminal_name = Auxiliary.StringFromXMLAttribute(terminal_definitions_reader, "Name");
						Terminal transparent_terminal = Terminal.SafeTypeCastToBasicTerminal(terminals[terminal_name]);
						while (Auxiliary.ReadAndMoveToContent(terminal_definitions_reader))
						{
							if (terminal_definitions_reader.NodeType == XmlNodeType.Element && !terminal_definitions_reader.IsEmptyElement)
							{
								if (terminal_definitions_reader.LocalName == "Terminal")
									LoadBasicTerminal(terminal_definitions_reader, terminals[terminal_name], function_node.NodeName + '.' + terminal_name.Substring(0, terminal_name.LastIndexOf(transparent_terminal.Name) - 1), node_creation_parameters, origin, import_mappings, can_load_default_values);
							}
							if (terminal_definitions_reader.LocalName == "TransparentTerminal" && terminal_definitions_reader.NodeType == XmlNodeType.EndElement)
								break;
						}
					}
				}
				if (terminal_definitions_reader.LocalName == local_name && terminal_definitions_reader.NodeType == XmlNodeType.EndElement)
					break;
			}

			// A stored value whose GUID is Guid.Empty counts as missing, and the caller registers
			// a fresh variable for that terminal.
			TerminalCollection dynamic_missing_terminals = new TerminalCollection();
			foreach (DictionaryEntry entry in terminals)
			{
				Terminal terminal = entry.Value as Terminal;
				if (terminal != null && !terminal.IsInput)
				{
					bool can_if_dynamic = false;
					if (terminal.DefaultValue != null && terminal.DefaultValue.GUID == Guid.Empty)
					{
						dynamic_missing_terminals.AddTerminal(terminal);
						can_if_dynamic = true;
					}
					// The flag stops an output with both a missing default and a missing computed
					// value from being added twice.
					if (!can_if_dynamic && terminal.IsOutput && terminal.AttachedVariable != null && terminal.AttachedVariable.GUID == Guid.Empty)
						dynamic_missing_terminals.AddTerminal(terminal);
				}
			}
			return dynamic_missing_terminals;
		}

		/// <summary>
		/// Reads the child sections of one FunctionNode element until its closing tag. Properties
		/// go to the node itself, and each terminal section gets its missing variables registered.
		/// </summary>
		private static void LoadAndRegisterTerminalConfiguration (FunctionNode function_node, NodeCreationParameters node_creation_parameters, XmlReader function_node_definition_reader, ImportMappings import_mappings)
		{
			while (Auxiliary.ReadAndMoveToContent(function_node_definition_reader))
			{
				if (function_node_definition_reader.NodeType == XmlNodeType.Element && !function_node_definition_reader.IsEmptyElement)
				{
					TerminalCollection dynamic_missing_terminals = null;
					switch (function_node_definition_reader.LocalName)
					{
						case "Inputs":
							dynamic_missing_terminals = LoadTerminals(function_node, function_node_definition_reader, function_node.Inputs, node_creation_parameters, VariableOrigin.InputDefault, import_mappings);
							if (dynamic_missing_terminals.Count > 0)
								node_creation_parameters.Engine.Variables.RegisterTerminals(function_node, dynamic_missing_terminals, VariableOrigin.InputDefault);
							break;
						case "Parameters":
							dynamic_missing_terminals = LoadTerminals(function_node, function_node_definition_reader, function_node.Parameters, node_creation_parameters, VariableOrigin.ParameterDefault, import_mappings);
							if (dynamic_missing_terminals.Count > 0)
								node_creation_parameters.Engine.Variables.RegisterTerminals(function_node, dynamic_missing_terminals, VariableOrigin.ParameterDefault);
							break;
						case "Outputs":
							dynamic_missing_terminals = LoadTerminals(function_node, function_node_definition_reader, function_node.Outputs, node_creation_parameters, VariableOrigin.OutputManualValue, import_mappings);
							// Each missing output is registered under the three origins an output
							// uses: manual value, automatic value and mode.
							if (dynamic_missing_terminals.Count > 0)
							{
								node_creation_parameters.Engine.Variables.RegisterTerminals(function_node, dynamic_missing_terminals, VariableOrigin.OutputManualValue);
								node_creation_parameters.Engine.Variables.RegisterTerminals(function_node, dynamic_missing_terminals, VariableOrigin.OutputAutomaticValue);
								node_creation_parameters.Engine.Variables.RegisterTerminals(function_node, dynamic_missing_terminals, VariableOrigin.OutputMode);
							}
							break;
						case "Properties":
							function_node.LoadFromXML(function_node_definition_reader, node_creation_parameters.Engine);
							break;
					}
				}

				if (function_node_definition_reader.LocalName == "FunctionNode" && function_node_definition_reader.NodeType == XmlNodeType.EndElement)
					return ;
			}
		}

		/// <summary>
		/// Reads every FunctionNode element up to the end of the Expression element. The first node
		/// created is returned as the root, matching the save order, which writes the root first.
		/// </summary>
		private static FunctionNode LoadStuffFromInsideXML (Hashtable loaded_nodes, NodeCreationParameters node_creation_params, ExpressionItemsList parent_list, XmlReader expression_item_reader, ImportMappings import_mappings)
		{
			FunctionNode expression_item_node = null;

			while (Auxiliary.ReadAndMoveToContent(expression_item_reader))
			{
				if (expression_item_reader.NodeType == XmlNodeType.Element && !expression_item_reader.IsEmptyElement)
				{
					if (expression_item_reader.LocalName == "FunctionNode")
					{
						// Both GUID attributes must be valid GUIDs, or the constructor throws
						// before any node is made.
						Guid item_guid = new Guid(Auxiliary.StringFromXMLAttribute(expression_item_reader, "GUID"));
						Guid assembly_guid = new Guid(Auxiliary.StringFromXMLAttribute(expression_item_reader, "LibraryGUID"));
						string type = Auxiliary.StringFromXMLAttribute(expression_item_reader, "Type");
						string item_name = Auxiliary.StringFromXMLAttribute(expression_item_reader, "Name");
						string item_prefix = Auxiliary.StringFromXMLAttribute(expression_item_reader, "NamePrefix");

						// Only the node's own GUID is remapped here; the terminal links and
						// variables are remapped as they are read.
						if (import_mappings != null)
							item_guid = import_mappings.CreateAndAddNewGUID(item_guid);
						FunctionNode node = null;
						// A VariableBindingNode is built directly because its saved LibraryGUID is
						// Guid.Empty and no plugin provides it.
						if (type == "RALROVO.EvaluationEngine.FBD.Variables.VariableBindingNode")
							node = new VariableBindingNode(item_guid);
						else
							node = node_creation_params.BoxManipulation.CreateNode(assembly_guid, type, item_guid);
						// If the plugin manager cannot create the type, loading stops with an
						// ApplicationException naming the node, type and library.
						if (node != null)
						{
							node.NodeName = item_name;
							node.VariableNamePrefix = item_prefix;
							LoadAndRegisterTerminalConfiguration(node, node_creation_params, expression_item_reader, import_mappings);
							if (expression_item_node == null)
								expression_item_node = node;
							// Hashtable.Add throws if this GUID is already present, for example
							// when two expressions in one file hold the same node.
							loaded_nodes.Add(item_guid, node);
						}
						else throw new System.ApplicationException(string.Format("Installed libraries don't contain the node {0} of the type {1} from the library {2}", item_name, type, assembly_guid));
					}
				}
				// The reader is left on the Expression end tag so the list loader's own scan
				// continues from there.
				if (expression_item_reader.LocalName == "Expression" && expression_item_reader.NodeType == XmlNodeType.EndElement)
					break;
			}
			return expression_item_node;
		}

		/// <summary>
		/// Returns the root node of the expression read from the reader, or null when the
		/// Expression element holds no FunctionNode.
		/// </summary>
		public static FunctionNode LoadFromXML (Hashtable loaded_nodes, NodeCreationParameters node_creation_params, ExpressionItemsList parent_list, XmlReader expression_item_reader, ImportMappings import_mappings)
		{
			FunctionNode expression_node = LoadStuffFromInsideXML(loaded_nodes, node_creation_params, parent_list, expression_item_reader, import_mappings);
			return expression_node;
		}
	}


}
