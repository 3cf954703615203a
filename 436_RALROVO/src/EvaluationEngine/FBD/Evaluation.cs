/*
 * Keeps one store of variables, an ordered set of expression groups, a time transformation and a
 * runtime environment, and saves and loads them as one EvaluationEngine XML element.
 * InitializeExpressions builds a new environment and, at program start, new compiler results, then
 * the groups initialize their nodes; InitializeSingleExpression walks each node's input and
 * parameter terminals back to the nodes that produce them, checking connections and reporting
 * messages. Evaluation and code generation use the same depth-first walk, and a per-environment
 * generation counter stamped on each node keeps every upstream node from running twice in one
 * pass. ImportMappings gives each old GUID one new GUID.
 */
namespace RALROVO.EvaluationEngine.FBD
{
    using System;
    using System.Xml;
    using System.Collections;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch;
    using RALROVO.EvaluationEngine.FBD.Variables;
    using RALROVO.EvaluationEngine.FBD.Terminals;
    using RALROVO.EvaluationEngine.FBD.Platforms;

	public class Evaluation
	{
        private VariablesStorage    m_variables;
        private ExpressionsGroups   m_expression_groups;
		/// <summary>
		/// The same default, built from 2006 and 2025, is recreated when saving or loading finds
		/// this field null.
		/// </summary>
		private TimeTransformations m_time_transformations = TimeTransformations.CreateDefaultTransformation(2006, 2025);
        /// <summary>
        /// Stays null until InitializeEnvironment runs, so SimulationDeltaT, TotalSimulationTime
        /// and EvaluateSingleExpression throw NullReferenceException before then.
        /// </summary>
        private Environment         m_environment = null;
        /// <summary>
        /// Started by InitializeEnvironment; NewGeneration copies its elapsed seconds into the
        /// environment's CurrentSimulationTime.
        /// </summary>
        private Stopwatch           m_stop_watch;
        /// <summary>
        /// Stays null until an initialization with reason ProgramStart, which replaces it with an
        /// empty result set, so messages from an earlier run are dropped.
        /// </summary>
        private CompilerResults     m_compiler_results;
        /// <summary>
        /// Both tables exist only for the length of InitializeExpressions: the first holds visited
        /// nodes by GUID, the second counts how many binding nodes write each variable.
        /// </summary>
        private Hashtable           m_initialized_nodes;
        private Hashtable           m_connected_variables;
        /// <summary>
        /// Written as an attribute only when true; LoadFromXML reads a missing or unparsable
        /// attribute as false.
        /// </summary>
        private bool                m_NoSaveRequest;

        public bool NoSaveRequest
        {
            get { return(m_NoSaveRequest); }
            set { m_NoSaveRequest = value; }
        }

        public double SimulationDeltaT
        {
            get { return(m_environment.SimulationDeltaT); }
        }

		public double TotalSimulationTime
		{
			get { return(m_environment.CurrentSimulationTime); }
		}

        public Evaluation()
        {
            m_stop_watch       = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch.Stopwatch();
            m_variables        = new VariablesStorage();
            m_expression_groups = new ExpressionsGroups();
            m_compiler_results = null;
            m_NoSaveRequest    = false;
        }

		public TimeTransformations TimeTransformations
		{
			get { return(m_time_transformations); }
			set { m_time_transformations = value; }
		}

        public VariablesStorage Variables
        {
            get { return(m_variables); }
        }

        public ExpressionsGroups ExpressionGroups
        {
            get { return(m_expression_groups); }
        }

        public CompilerResults CompilerResults
        {
            get { return(m_compiler_results); }
        }

		/// <summary>
		/// Puts the default back first, so a time transformation definition is always written even
		/// after a failed load.
		/// </summary>
		private void SaveTimeZoneInformation(XmlWriter text_writer)
		{
			if (m_time_transformations == null)
				m_time_transformations = TimeTransformations.CreateDefaultTransformation(2006, 2025);
			m_time_transformations.SaveToXML(text_writer, false);
		}

        /// <summary>
        /// Writes the attribute first, because XmlWriter accepts attributes only before the
        /// element's first child; then the time transformation, the variables and the groups.
        /// </summary>
        public void SaveToXML(XmlTextWriter text_writer, BoxPluginsManipulation box_plugins_manipulation)
		{
			text_writer.WriteStartElement("EvaluationEngine");

            if (m_NoSaveRequest)
                text_writer.WriteAttributeString("NoSaveRequest", XmlConvert.ToString(m_NoSaveRequest));

			SaveTimeZoneInformation(text_writer);

            // A value type filled field by field, so any new field must also be assigned here
            // before the value can be passed on.
            NodeCreationParameters node_creation_params;

            node_creation_params.BoxManipulation = box_plugins_manipulation;
            node_creation_params.Engine = this;

            m_variables.SaveToXML(text_writer);
            m_expression_groups.SaveToXML(text_writer, node_creation_params);

			text_writer.WriteEndElement();
        }

        public void SaveOPCVariables(XmlTextWriter text_writer) => m_variables.SaveOPCVariables(text_writer);

		/// <summary>
		/// Expects the reader on the EvaluationEngine start element, since the attribute is read
		/// before the loop moves on. Children are matched by name, so their order doesn't matter;
		/// empty child elements are skipped, and reading stops at the EvaluationEngine end tag.
		/// </summary>
		public void LoadFromXML(NodeCreationParameters node_creation_params, XmlReader engine_reader)
		{
            m_NoSaveRequest = false;
            // A missing or malformed value throws inside ToBoolean; the catch leaves the flag at
            // false.
            string no_save_str = Auxiliary.StringFromXMLAttribute(engine_reader, "NoSaveRequest");
            try
            {   m_NoSaveRequest = XmlConvert.ToBoolean(no_save_str); }
            catch {}

			while (Auxiliary.ReadAndMoveToContent(engine_reader))
			{
				if (engine_reader.NodeType == XmlNodeType.Element)
				{
					if (!engine_reader.IsEmptyElement)
					{
						if (engine_reader.LocalName == "TimeTransformationDefinition")
						{
							// A definition that fails to parse leaves the field null, and the end
							// of this method replaces it with the default.
							try
							{   m_time_transformations = TimeTransformations.LoadFromXML(engine_reader); }
							catch
							{   m_time_transformations = null; }
						}

						if (engine_reader.LocalName == "Variables")
						{
							while (Auxiliary.ReadAndMoveToContent(engine_reader))
							{
								if (engine_reader.NodeType == XmlNodeType.Element && !engine_reader.IsEmptyElement)
									if (engine_reader.LocalName == "Variable")
									{
										string name_str = Auxiliary.StringFromXMLAttribute(engine_reader, "Name");
										string unit_str = Auxiliary.StringFromXMLAttribute(engine_reader, "Unit");
										string type_str = Auxiliary.StringFromXMLAttribute(engine_reader, "Type");
										string guid_str = Auxiliary.StringFromXMLAttribute(engine_reader, "GUID");

										// new Guid throws FormatException on a missing or
										// malformed GUID attribute; it isn't caught here, so
										// loading stops. A null from CreateVariable drops that
										// variable.
										IVariable v = IVariable.CreateVariable(name_str, unit_str, new Guid(guid_str), IVariable.GetVariableType(type_str), null);
										if (v != null)
										{
											v.LoadFromXML(engine_reader, false);
                                            // Inserts into the engine named in
                                            // node_creation_params, not necessarily this
                                            // instance's own storage.
                                            node_creation_params.Engine.Variables.InsertVariable(v.GUID, new VariableItem(v));
										}
									}

								// Stops at the Variables end tag, so the outer loop goes on with
								// the next sibling.
								if (engine_reader.LocalName == "Variables" && engine_reader.NodeType == XmlNodeType.EndElement)
									break;
							}
						}

						if (engine_reader.LocalName == "Groups")
							m_expression_groups.LoadFromXML(node_creation_params, engine_reader, null);
					}
				}

				if (engine_reader.LocalName == "EvaluationEngine" && engine_reader.NodeType == XmlNodeType.EndElement)
					break;
			}

			if (m_time_transformations == null)
				m_time_transformations = TimeTransformations.CreateDefaultTransformation(2006, 2025);
		}

        /// <summary>
        /// Each non-empty OPC element holds a variable GUID in its text; the matching variable is
        /// marked OPC-visible. Malformed text or an unknown GUID is skipped silently, and the
        /// method returns at the OPCAccess end tag.
        /// </summary>
        public void LoadOPCAccess(XmlReader opc_access_node_reader)
        {
            while (Auxiliary.ReadAndMoveToContent(opc_access_node_reader))
            {
				if (opc_access_node_reader.NodeType == XmlNodeType.Element)
				{
					if (!opc_access_node_reader.IsEmptyElement)
					{
						if (opc_access_node_reader.LocalName == "OPC")
						{
							try
                            {
                                Guid element_guid = XmlConvert.ToGuid(opc_access_node_reader.ReadString());
                                VariableItem item = m_variables[element_guid];
                                if (item != null)
                                    item.OPCVisible = true;
                            }
                            catch { }
						}
					}
				}

				if (opc_access_node_reader.LocalName == "OPCAccess" && opc_access_node_reader.NodeType == XmlNodeType.EndElement)
					return;
            }
        }

        /// <summary>
        /// Scans until the VariableProperties end tag; only non-empty OPCAccess children are read,
        /// each through LoadOPCAccess.
        /// </summary>
        public void LoadVariableProperties(XmlReader properties_node_reader)
        {
            while (Auxiliary.ReadAndMoveToContent(properties_node_reader))
            {
				if (properties_node_reader.NodeType == XmlNodeType.Element && !properties_node_reader.IsEmptyElement)
					if (properties_node_reader.LocalName == "OPCAccess")
						LoadOPCAccess(properties_node_reader);

				if (properties_node_reader.LocalName == "VariableProperties" && properties_node_reader.NodeType == XmlNodeType.EndElement)
					return;

            }
        }
        
        /// <summary>
        /// With delete the environment is dropped; otherwise a new one replaces it, discarding the
        /// old one's generation and time state, and it carries save_request, which may be null.
        /// </summary>
        public void InitializeEnvironment(bool delete, SetSaveRequestDelegate save_request)
        {
            if (delete)
                m_environment = null;
            else
			{
                m_stop_watch.Start();
				m_environment = new Environment(m_time_transformations, 0, 0, save_request);
			}
        }

		/// <summary>
		/// Raising the generation makes every node's stamp differ from it, so DoEvaluation treats
		/// them all as not yet evaluated. For example, with CurrentSimulationTime 1.5 and 1.6
		/// elapsed seconds, LastSimulationStepTime becomes 1.5 and CurrentSimulationTime 1.6.
		/// Without an environment, one is created with no save-request delegate and nothing is
		/// advanced.
		/// </summary>
		public void NewGeneration()
		{
			if (m_environment != null)
			{
				++m_environment.CurrentGeneration;
				m_environment.CurrentUtcTime = DateTime.UtcNow;
                // Must be copied before the next line overwrites CurrentSimulationTime.
                m_environment.LastSimulationStepTime = m_environment.CurrentSimulationTime;
                m_environment.CurrentSimulationTime = m_stop_watch.ElapsedSeconds;
			}
			else
				InitializeEnvironment(false, null);
		}

        /// <summary>
        /// InitializeSingleExpression reads both tables, so it can only run while this call is in
        /// progress; they are nulled at the end.
        /// </summary>
        public void InitializeExpressions(InitializationReason reason, SetSaveRequestDelegate save_request)
        {
            m_initialized_nodes = new Hashtable();
            m_connected_variables = new Hashtable();

            InitializeEnvironment(false, save_request);

            if (reason == InitializationReason.ProgramStart)
            {
                m_compiler_results = new CompilerResults();
                CheckVariableNames();
            }

            m_expression_groups.InitializeGroups(this, reason);

            m_initialized_nodes = null;
            m_connected_variables = null;
        }

        /// <summary>
        /// Builds the key from the prefix and the name, for example "P.x"; the first item with a
        /// key is kept, and each later one gets warning W003 on its variable's parent node. Keys
        /// are compared by case.
        /// </summary>
        private void CheckVariableNames()
        {
            if (m_compiler_results != null)
            {
                Hashtable names = new Hashtable();

                foreach (DictionaryEntry de in m_variables)
                {
                    VariableItem item = de.Value as VariableItem;

                    if (item != null)
                    {
                        string name = item.VariableNamePrefix + "." + item.EngineVariable.Name;
                        if (names.Contains(name))
                        {
                            FunctionNode node = item.EngineVariable.ParentNode;
                            m_compiler_results.AddMessage(new CompilerMessage(CompilerMessageType.Warning, "W003", String.Format("The name of the variable \"{0}\" is not unique.", name), node));
                        }
                        else
                            names.Add(name, item);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a new generation first, so each node is evaluated again in this pass.
        /// </summary>
        public void EvaluateAllExpressions()
        {
			NewGeneration();

            m_expression_groups.EvaluateGroups(this);
        }

        /// <summary>
        /// Doesn't advance the generation, so upstream nodes already stamped with the current one
        /// aren't evaluated again.
        /// </summary>
        public void EvaluateSingleExpression (FunctionNode expression)
        {
            DoEvaluation(expression, this.m_environment);
        }

        /// <summary>
        /// Checks only when the terminal lists allowed types. An input transformation variable is
        /// always accepted; otherwise the variable's exact runtime type must be in the list, so a
        /// subclass of an allowed type still gets the error. The terminal name fills {0} in
        /// message.
        /// </summary>
        private static void CheckConnectedTypes(Evaluation evaluation, Terminal terminal, string id, string message)
        {
            bool valid = false;

            if (terminal.AllowedConnectionTypes != null)
            {
                if (terminal.AttachedVariable is IInputTransformationVariable)
                    valid = true;
                else
                    foreach (Type type in terminal.AllowedConnectionTypes)
                        if (type == terminal.AttachedVariable.GetType())
                        {
                            valid = true;
                            break;
                        }

                if (!valid)
                    evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, id, String.Format(message, terminal.Name), terminal.ParentNode));
            }
        }

        /// <summary>
        /// At program start it type-checks each connected terminal; for every reason it then
        /// initializes the node that produces the attached variable. The visited table in
        /// InitializeSingleExpression ends this recursion on cycles.
        /// </summary>
        private static void InitializeTerminalsOfExpression(Evaluation evaluation, FunctionNode expression, TerminalCollection terminals, InitializationReason reason, string id, string message)
        {
            if (terminals == null)
                return;

            foreach (DictionaryEntry entry in terminals)
            {
                Terminal terminal = entry.Value as Terminal;

                if (terminal != null)
                {
                    if (terminal.AttachedVariable != null)
                    {
                        if (reason == InitializationReason.ProgramStart)
                            CheckConnectedTypes(evaluation, terminal, id, message);

                        FunctionNode var_parent_node = terminal.AttachedVariable.ParentNode;
                        FunctionNode node = var_parent_node;

                        // Skips variables without a parent node, self-connections and producers
                        // that are members of a user node.
                        if (var_parent_node != null && node != expression && !node.IsUserNodeMember)
                            InitializeSingleExpression(evaluation, node, reason);
                    }
                }
            }
        }

        /// <summary>
        /// An enabled terminal with nothing attached gets error id; a disabled one gets its
        /// DefaultValue attached; other statuses are left as they are.
        /// CreateTransformationVariables then runs for every terminal, whatever its status.
        /// </summary>
        private static void CheckTerminalsConnectionsAndSetupSources(Evaluation evaluation, TerminalCollection terminals, string id, string message)
        {
            if (terminals == null)
                return;

            foreach (DictionaryEntry entry in terminals)
            {
                Terminal terminal = entry.Value as Terminal;

                if (terminal != null)
                {
                    if (terminal.Status == TerminalStatus.Enabled)
                    {
                        if (terminal.AttachedVariable == null)
                        {
                            evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, id, String.Format(message, terminal.Name), terminal.ParentNode));
                        }
                    }
                    else if (terminal.Status == TerminalStatus.Disabled)
                        terminal.AttachedVariable = terminal.DefaultValue;

                    terminal.CreateTransformationVariables();
                }
            }
        }

        /// <summary>
        /// Exceptions from Initialize are swallowed. The uint.MaxValue stamp differs from any
        /// generation below that value, so the next DoEvaluation treats the node as not yet
        /// evaluated.
        /// </summary>
        public void InitializeSingleExpressionForTestPurpose(FunctionNode expression, InitializationReason reason)
        {
            try
            {
                expression.Initialize(m_environment, reason);
            }
            catch {}

            expression.Generation = uint.MaxValue;
        }

        /// <summary>
        /// The obsolete check comes before the visited test, so W002 is added on each visit to the
        /// same node.
        /// </summary>
        internal static void InitializeSingleExpression(Evaluation evaluation, FunctionNode expression, InitializationReason reason)
        {
            if (expression.IsObsoleteNode())
			{
                evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Warning, "W002", String.Format("The node \"{0}\" is obsolete. Consider its replacement.", expression.NodeName), expression));
			}

            if (evaluation.m_initialized_nodes.ContainsKey(expression.GUID))
                return;

            // Recorded before recursing, so a cycle leading back to this node returns at the
            // visited test.
            evaluation.m_initialized_nodes.Add(expression.GUID, expression);

            if (reason == InitializationReason.ProgramStart)
            {
                CheckTerminalsConnectionsAndSetupSources(evaluation, expression.Inputs,     "E001", "The input {0} must be connected.");
                CheckTerminalsConnectionsAndSetupSources(evaluation, expression.Parameters, "E002", "The parameter {0} must be connected.");

                VariableBindingNode  bind_node = expression as VariableBindingNode;

                if (bind_node != null)
                {
                    // Assumes every binding node has a "dst" output.
                    IVariable variable = bind_node.Outputs["dst"].AttachedVariable;

                    if (variable != null)
                    {
                        // Counts bindings per variable: the first is stored as 1, and each later
                        // one raises the count and adds E100; a third binding leaves 3 and two
                        // errors.
                        if (evaluation.m_connected_variables.Contains(variable.GUID))
                        {
                            int times = (int)evaluation.m_connected_variables[variable.GUID];
                            evaluation.m_connected_variables[variable.GUID] = ++times;

                            evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, "E100", String.Format("The variable \"{0}\" must not be connected more than once.", variable.Name), bind_node));
                        }
                        else
                            evaluation.m_connected_variables.Add(variable.GUID, 1);

                        // Expects the bound variable's GUID to be present in storage.
                        if (evaluation.Variables[variable.GUID].VariableOrigin == VariableOrigin.OutputAutomaticValue)
                            evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Warning, "W001", String.Format("The variable \"{0}\" should not appear among the outputs.", variable.Name), bind_node));
                    }
                }
            }

            InitializeTerminalsOfExpression(evaluation, expression, expression.Inputs,      reason, "E003", "The input {0} is connected to an output with incompatibile type.");
            InitializeTerminalsOfExpression(evaluation, expression, expression.Parameters,  reason, "E004", "The parameter {0} is connected to an output with incompatibile type.");

            // Node-level Initialize runs only at program start, and any exception from it is
            // swallowed; other reasons only walk the terminals.
            if (reason == InitializationReason.ProgramStart)
            {
                try
                {
                    expression.Initialize(evaluation.m_environment, reason);
                }
                catch {}
            }

            expression.Generation = uint.MaxValue;
        }

        /// <summary>
        /// Walks Inputs on the loop's first pass and Parameters on its second. Each producing node
        /// not yet stamped with this generation is stamped before recursing, which stops cycles,
        /// and is evaluated before this one. Evaluate errors are swallowed, so ReplaceManualOutputs
        /// and the stamp still run after a failure.
        /// </summary>
        internal static void DoEvaluation(FunctionNode expression, Environment environment)
        {
            uint generation = environment.CurrentGeneration;

            for (int ultimos_dos_terminals = 0; ultimos_dos_terminals < 2; ultimos_dos_terminals++)
            {
                TerminalCollection terminals = ultimos_dos_terminals == 0 ? expression.Inputs : expression.Parameters;

                if (terminals != null)
                {
                    for (int i = 0; i < terminals.TerminalsListLength; i++)
                    {
                        Terminal terminal = terminals.TerminalsList[i] as Terminal;

                        if (terminal != null)
                        {
                            if (terminal.AttachedVariable != null)
                            {
                                FunctionNode var_parent_node = terminal.AttachedVariable.ParentNode;
                                FunctionNode node = var_parent_node;

                                // Also skips producers whose MemberOfUserNode is this expression.
                                if (var_parent_node != null && node != expression && node.MemberOfUserNode != expression && node.Generation != generation)
                                {
                                    node.Generation = generation;
                                    DoEvaluation(node, environment);
                                }
                            }
                        }
                    }
                }
            }

            try
            {
                expression.Evaluate(environment);
            }
            catch {}

            expression.ReplaceManualOutputs();
            expression.Generation = environment.CurrentGeneration;
        }

        /// <summary>
        /// The same depth-first walk as DoEvaluation, but it emits code for the code_type asked
        /// for; any other value emits nothing yet still stamps the node.
        /// </summary>
        internal static void DoGeneration(FunctionNode expression, Environment environment, ICodeGenerator code_generator, CodeGeneration code_type)
        {
            uint generation = environment.CurrentGeneration;

            for (int ultimos_dos_terminals = 0; ultimos_dos_terminals < 2; ultimos_dos_terminals++)
            {
                TerminalCollection terminals = ultimos_dos_terminals == 0 ? expression.Inputs : expression.Parameters;

                if (terminals != null)
                {
                    for (int i = 0; i < terminals.TerminalsListLength; i++)
                    {
                        Terminal terminal = terminals.TerminalsList[i] as Terminal;

                        if (terminal != null)
                        {
                            if (terminal.AttachedVariable != null)
                            {
                                FunctionNode var_parent_node = terminal.AttachedVariable.ParentNode;
                                FunctionNode node = var_parent_node;

                                if (var_parent_node != null && node != expression && node.MemberOfUserNode != expression && node.Generation != generation)
                                {
                                    node.Generation = generation;
                                    DoGeneration(node, environment, code_generator, code_type);
                                }
                            }
                        }
                    }
                }
            }

            switch (code_type)
            {
                case CodeGeneration.InitializationCode:
                    code_generator.GenerateInitializationCode(expression);
                    break;

                case CodeGeneration.EvaluationCode:
                    code_generator.GenerateEvaluationCode(expression);
                    break;
            }

            expression.Generation = environment.CurrentGeneration;
        }

        /// <summary>
        /// NewGeneration between the two passes clears the stamps left by the initialization pass;
        /// without it, the evaluation pass would skip every upstream node already visited.
        /// </summary>
        public void GenerateCode(ICodeGenerator code_generator)
        {
            InitializeEnvironment(false, null);

            code_generator.Initialize();

            m_expression_groups.GenerateCode(this, code_generator, CodeGeneration.InitializationCode);

            NewGeneration();

            m_expression_groups.GenerateCode(this, code_generator, CodeGeneration.EvaluationCode);

            code_generator.GenerationDone();
        }

        /// <summary>
        /// Uses the current generation as it stands; the caller decides when to call NewGeneration.
        /// </summary>
        public void GenerateCodeForSingleExpression(FunctionNode expression, ICodeGenerator code_generator, CodeGeneration code_type)
        {
            DoGeneration(expression, m_environment, code_generator, code_type);
        }

        public void NodeRenamed (FunctionNode node)
        {
            m_variables.RenameNodeVariables(node);
        }

        public void NodeDeleted (FunctionNode node)
        {
            m_variables.DeleteNodesVariables(node);
        }

        /// <summary>
        /// Expressions are cleared only when their flag is set; both variable flags go straight to
        /// the storage.
        /// </summary>
        public void ClearAll(bool hw_variables, bool variables, bool expressions)
        {
            m_variables.ClearAll(hw_variables, variables);

            if (expressions)
                m_expression_groups.ClearAllExpressions();
        }
    }

    /// <summary>
    /// Remaps GUIDs during import: each old GUID gets one new GUID, and later calls return the same
    /// one. Guid.Empty comes back unchanged and is never stored.
    /// </summary>
    public class ImportMappings : IEnumerable
    {
        private Hashtable m_old_new_guid;

        public ImportMappings ()
        {
            m_old_new_guid = new Hashtable();
        }

        public Guid CreateAndAddNewGUID (Guid old_guid)
        {
            if (old_guid == Guid.Empty)
                return (Guid.Empty);
            else if (m_old_new_guid.Contains(old_guid))
                return ((Guid)m_old_new_guid[old_guid]);
            else
            {
                Guid n_guid = Guid.NewGuid();
                m_old_new_guid.Add(old_guid, n_guid);

                return (n_guid);
            }
        }
        #region IEnumerable Members

        /// <summary>
        /// Yields DictionaryEntry pairs of old and new GUID in hashtable order, not in the order
        /// they were added.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_old_new_guid.GetEnumerator();
        }

        #endregion
    }
}
