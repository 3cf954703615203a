using System;
using System.Collections;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch;

using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.EvaluationEngine.FBD
{	
	/// <summary>
	/// Encapsulates all the stuff necessary for rt evaluation.
	/// </summary>
	public class Evaluation
	{
		private VariablesStorage m_variables; ///<summary>The set of variables used throuhgout this FDB.</summary>
		private ExpressionsGroups m_expression_groups; ///<summary>The set of Groups.</summary>
		private Stopwatch m_stop_watch; ///<summary>The timer which measures the elapsed rt time.</summary>
		private CompilerResults m_compiler_results; ///<summary>The variable used to collect the results of compilation.</summary>
		private Hashtable m_initialized_nodes; ///<summary>Collection of initilized nodes (function nodes). Used during initialization only.</summary>
		private Hashtable m_connected_variables; ///<summary>Collection of variables which appear in function nodes as outputs.</summary>		
		private bool m_NoSaveRequest; ///<summary>True if the object which contains this engine does not require saving.</summary>
		private Environment m_environment; ///<summary>Environment in which expressions are evaluated.</summary>

		public bool NoSaveRequest
		{
			get { return m_NoSaveRequest; }
			set { m_NoSaveRequest = value; }
		}

		public double SimulationDeltaT
		{
			get { return m_environment.SimulationDeltaT; }
		}

		public double TotalSimulationTime
		{
			get { return m_environment.CurrentSimulationTime; }
		}

		
		// Private for internal time stamping
		private TimeTransformations m_time_transformations = TimeTransformations.CreateDefaultTransformation (Math.Max(2006, DateTime.UtcNow.Year - 1), DateTime.UtcNow.Year + 40);

		/// <summary>
		/// default constructor 
		/// </summary>
		public Evaluation()
		{
			m_stop_watch = new Stopwatch();
			m_variables = new VariablesStorage();
			m_expression_groups = new ExpressionsGroups();
			m_compiler_results = null;
			m_NoSaveRequest = false;
		}

		public RALROVO.JalmeDor.SCADA.Runtime.Shared.TimeTransformations TimeTransformations
		{
			get {return m_time_transformations;}
			set {this.m_time_transformations = value;}
		}


		/// <summary>
		/// access the variables used in this FDB
		/// </summary>
		public VariablesStorage Variables
		{
			get {return m_variables;}
		}

		/// <summary>
		/// access the set of the groups
		/// </summary>
		public ExpressionsGroups ExpressionGroups
		{
			get {return m_expression_groups;}
		}

		/// <summary>
		/// Returns the results of compilation. If it returns null it means the code wast at all regenerated.
		/// </summary>
		public CompilerResults CompilerResults
		{
			get {return m_compiler_results;}
		}

		/// <summary>
		/// Save TimeZone information of current diagram/evaluation engine
		/// </summary>
		private void SaveTimeZoneInformation (XmlWriter text_writer)
		{
			// A failed load leaves this null, so saving rebuilds the default rather than writing
			// nothing.
			if (m_time_transformations == null)
			{
				m_time_transformations = TimeTransformations.CreateDefaultTransformation (Math.Max(2006, DateTime.UtcNow.Year - 1), DateTime.UtcNow.Year + 40);
			}
			else
			{
				// Axtend time zone transformation time range
				m_time_transformations = TimeTransformations.CheckAndProlongTransformation (m_time_transformations, Math.Max(2006, DateTime.UtcNow.Year - 1), DateTime.UtcNow.Year + 40, true);
			}
			m_time_transformations.SaveToXML(text_writer, false);
		}

		/// <summary>
		/// Saves variables and groups (of groups and so on...). 
		/// </summary>
		/// <param name="text_writer">The targe file.</param>
		/// <param name="box_plugins_manipulation">Specifies a class which used to load/save the "external" boxes.</param>
		public void SaveToXML(XmlTextWriter text_writer, BoxPluginsManipulation box_plugins_manipulation)
		{
			text_writer.WriteStartElement("EvaluationEngine");

			// The attribute is written only when true; on load a missing attribute fails to parse
			// and leaves the flag false, so both states round-trip.
			if (m_NoSaveRequest)
			{
				text_writer.WriteAttributeString("NoSaveRequest", XmlConvert.ToString (m_NoSaveRequest));
			}

			// Save internal data
			SaveTimeZoneInformation(text_writer);

			// Save variables and expression
			NodeCreationParameters node_manip_info = new NodeCreationParameters();
			node_manip_info.BoxManipulation = box_plugins_manipulation;
			node_manip_info.Engine = this;

			m_variables.SaveToXML(text_writer);
			m_expression_groups.SaveToXML(text_writer, node_manip_info);
			text_writer.WriteEndElement();
		}

		/// <summary>
		/// Usefull for external applications
		/// Saves only OPC variables
		/// </summary>
		public void SaveOPCVariables(XmlTextWriter text_writer)
		{
			m_variables.SaveOPCVariables (text_writer);
		}
		

		/// <summary>
		/// Loads the variables and expression from XML
		/// </summary>
		/// <param name="node_creation_params">Node createion params</param>
		/// <param name="engine_reader">Xml reader which reads from EvaluationEngine node</param>
		public void LoadFromXML(NodeCreationParameters node_creation_params, XmlReader engine_reader)
		{
			// Reset first so a missing or unparsable attribute means false rather than keeping the
			// previous value.
			m_NoSaveRequest = false;

			string no_save_value = Auxiliary.StringFromXMLAttribute(engine_reader, "NoSaveRequest");
			try
			{
				m_NoSaveRequest = XmlConvert.ToBoolean(no_save_value);
			}
			catch
			{}

			while (Auxiliary.ReadAndMoveToContent (engine_reader))
			{
				// Empty elements are skipped, so an empty Variables or Groups element loads
				// nothing.
				if (engine_reader.NodeType == XmlNodeType.Element && engine_reader.IsEmptyElement == false)
				{
					if (engine_reader.LocalName == "TimeTransformationDefinition")
					{
						// Load "TimeTransformationDefinition" element
						try
						{
							m_time_transformations = TimeTransformations.LoadFromXML (engine_reader);
						}
						catch
						{
							// A broken time zone definition is not fatal; null here is replaced by
							// the default after the loop.
							m_time_transformations = null;
						}
					}

					if (engine_reader.LocalName == "Variables")
					{
						// Load variables
						while (Auxiliary.ReadAndMoveToContent(engine_reader))
						{
							if (engine_reader.NodeType == XmlNodeType.Element && engine_reader.IsEmptyElement == false)
							{
								if (engine_reader.LocalName == "Variable")
								{
									// Loads a single variable
									string par_variablename = Auxiliary.StringFromXMLAttribute(engine_reader, "Name");
									string par_variableunit = Auxiliary.StringFromXMLAttribute(engine_reader, "Unit");
									string par_type = Auxiliary.StringFromXMLAttribute(engine_reader, "Type");
									string par_guid = Auxiliary.StringFromXMLAttribute(engine_reader, "GUID");
									// new Guid throws on a missing or malformed GUID attribute,
									// and that exception ends the whole load.
									IVariable new_variable = IVariable.CreateVariable(par_variablename, 
										par_variableunit, 
										new Guid(par_guid), 
										IVariable.GetVariableType (par_type), 
										null);
									
									if (new_variable != null)
									{
										new_variable.LoadFromXML(engine_reader, false);

										// Inserts into the engine given in the parameters, which
										// is not always this instance's storage.
										node_creation_params.Engine.Variables.InsertVariable (new_variable.GUID, new VariableItem(new_variable));
									}
								}
							}

							// Stops at the matching end tag so the outer loop resumes after the
							// Variables element.
							if (engine_reader.LocalName == "Variables" && engine_reader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}
						}
					}

					if (engine_reader.LocalName == "Groups")
					{
						m_expression_groups.LoadFromXML(node_creation_params, engine_reader, null);
					}
				}

				// Stops at the engine's own end tag so the caller's reader is left on it.
				if (engine_reader.LocalName == "EvaluationEngine" && engine_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}

			// Check and extend time zone transformation to avoid runtime error
			if (m_time_transformations == null)
			{
				m_time_transformations = TimeTransformations.CreateDefaultTransformation (Math.Max(2006, DateTime.UtcNow.Year - 1), DateTime.UtcNow.Year + 40);
			}
			else
			{
				m_time_transformations = TimeTransformations.CheckAndProlongTransformation (m_time_transformations, Math.Max(2006, DateTime.UtcNow.Year - 1), DateTime.UtcNow.Year + 40, true);
			}
		}

		/// <summary>
		/// Loads data about OPC Access from the XML node
		/// </summary>
		/// <param name="opc_access_node_reader">Xml reader containig the set of defining nodes</param>
		public void LoadOPCAccess(XmlReader opc_access_node_reader)
		{
			while (Auxiliary.ReadAndMoveToContent (opc_access_node_reader))
			{
				if (opc_access_node_reader.NodeType == XmlNodeType.Element && opc_access_node_reader.IsEmptyElement == false)
				{
					if (opc_access_node_reader.LocalName == "OPC")
					{
						// set OPC variable
						try
						{
							// An unparsable GUID or unknown variable is skipped so one bad entry
							// does not stop the rest.
							Guid variableguid = XmlConvert.ToGuid (opc_access_node_reader.ReadString());

							VariableItem var = m_variables [variableguid];
							if (var != null)
							{
								var.OPCVisible = true;
							}
						}
						catch
						{}

					}
				}

				if (opc_access_node_reader.LocalName == "OPCAccess" && opc_access_node_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}

			}
		}

		/// <summary>
		/// Loads data about variables and some other attributes from the XML node
		/// </summary>
		/// <param name="properties_node_reader">Xml reader containing the set of properties nodes</param>
		public void LoadVariableProperties(XmlReader properties_node_reader)
		{
			while (Auxiliary.ReadAndMoveToContent (properties_node_reader))
			{
				if (properties_node_reader.NodeType == XmlNodeType.Element && properties_node_reader.IsEmptyElement == false)
				{
					if (properties_node_reader.LocalName == "OPCAccess")
					{
						LoadOPCAccess (properties_node_reader);
					}
				}

				if (properties_node_reader.LocalName == "VariableProperties" && properties_node_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}


		/// <summary>
		/// Creates the environment for evaluation
		/// </summary>
		public void InitializeEnvironment (bool delete, SetSaveRequestDelegate save_request)
		{
			// Passing true drops the environment; the next NewGeneration or forced evaluation then
			// creates a fresh one without a save request delegate.
			if (delete)
				m_environment = null;
			else
			{
				m_stop_watch.Start();
				// Generation and simulation time both start at zero for a new environment.
				m_environment = new Environment(m_time_transformations, 0, 0, save_request);
			}
		}

		/// <summary>
		/// Updates the environment for new generation
		/// </summary>
		public void NewGeneration()
		{
			// When no environment exists, the first scan only creates it and does not advance the
			// generation.
			if (m_environment != null)
			{
				// Update environment
				m_environment.CurrentGeneration ++;
				m_environment.CurrentUtcTime = DateTime.UtcNow;
				m_environment.UpdateSimulationTime (m_stop_watch.ElapsedSeconds);
			}
			else
			{
				// We are facing first evaluation generation
				InitializeEnvironment (false, null);
			}
		}

		/// <summary>
		/// Initializes all expressions generally. This method must be called before a rt run (when the evaluation starts)
		/// for loading code
		/// </summary>
		public void InitializeExpressions (InitializationReason reason, SetSaveRequestDelegate save_request)
		{
			// These tables live only for one initialization pass; InitializeSingleExpression reads
			// them, so it must not run outside this method.
			m_initialized_nodes = new Hashtable();
			m_connected_variables = new Hashtable();

			// Initialize environment for first initialization (variables etc.)
			InitializeEnvironment(false, save_request);

			if (reason == InitializationReason.Compilation)
			{
				// Compiler results exist only for a compilation pass; the static checks that add
				// messages run only for that reason.
				m_compiler_results = new CompilerResults();
				CheckVariableNames();
			}
			m_expression_groups.InitializeGroups(this, reason);			
			
			m_initialized_nodes = null;
			m_connected_variables = null;
		}

		/// <summary>
		/// Finds variables with non unique names
		/// </summary>
		private void CheckVariableNames()
		{
			if (m_compiler_results != null)
			{
				Hashtable various_variable_names = new Hashtable();
				foreach (DictionaryEntry vde in m_variables)
				{
					VariableItem vi_var = vde.Value as VariableItem;
					if (vi_var != null)
					{
						// Names are compared with the prefix, so equal names under different
						// prefixes are not reported.
						string varname = vi_var.VariableNamePrefix + "." + vi_var.EngineVariable.Name;
						// The first variable with a name is kept; each later duplicate gets one
						// warning.
						if (various_variable_names.Contains(varname))
						{
							// 17.5.2006: The name of varibale is not unique
							FunctionNode fn = vi_var.EngineVariable.ParentNode;
							m_compiler_results.AddMessage(new CompilerMessage(CompilerMessageType.Warning, "W003", string.Format("The name of the variable \"{0}\" is not unique.", varname), fn));
						}
						else
						{
							various_variable_names.Add(varname, vi_var);
						}
					}
				}
			}
		}

		/// <summary>
		/// Evalueates all the expressions created in the groups. No support for user nodes is build in.
		/// </summary>
		public void EvaluateAllExpressions()
		{			
			NewGeneration();
			m_expression_groups.EvaluateGroups (this);
		}

		/// <summary>
		/// Evalueates groups with forched environment (e.g. for extended time evaluation).
		/// No support for user nodes is build in.
		/// </summary>
		public void EvaluateAllExpressionsWithForcedEnvironment (DateTime utcRtc, double totalElapsedSeconds)
		{
			// Same as NewGeneration except that time comes from the caller, so scans can replay or
			// run ahead of the real clock.
			if (m_environment == null)
			{
				// We are facing first evaluation generation
				InitializeEnvironment (false, null);
			}

			// Update environment
			m_environment.CurrentGeneration ++;
			m_environment.CurrentUtcTime = utcRtc;
			m_environment.UpdateSimulationTime (totalElapsedSeconds);
			
			m_expression_groups.EvaluateGroups (this);
		}

		/// <summary>
		/// Evaluates a single expression. No support for user nodes is build in.
		/// </summary>
		public void EvaluateSingleExpression(FunctionNode expression)
		{			
			// Uses the current environment unchanged, so the caller must have created it first.
			DoEvaluation(expression, m_environment);
		}
		
		/// <summary>
		/// Checks whether the attached variable is of allowed type
		/// </summary>
		/// <param name="terminal">Terminal to check</param>
		private static void CheckConnectedTypes(Evaluation evaluation, Terminal terminal, string id, string message)
		{
			bool is_allowed_type = false;
			if (terminal.AllowedConnectionTypes != null)
			{
				// Transformation variables are accepted on any terminal that has a type list.
				if (terminal.AttachedVariable is IInputTransformationVariable)
				{
					is_allowed_type = true;
				}
				else
				{
					foreach (Type allowedT in terminal.AllowedConnectionTypes)
					{						
						// Types must match exactly; a subclass of an allowed type is reported as
						// an error.
						if (allowedT == terminal.AttachedVariable.GetType())
						{
							is_allowed_type = true;
							break;
						}
					}
				}
				
				if (!is_allowed_type)
				{
					// 17.5.2006: The allowed connected type error
					evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, id, string.Format(message, terminal.Name), terminal.ParentNode));
				}				
			}
		}

		/// <summary>
		/// Initializes an expression (calls same method with same method name in the node class)
		/// and all its dependencies (by recursive calling)
		/// </summary>
		private static void InitializeTerminalsOfExpression(Evaluation evaluation, FunctionNode expression, TerminalCollection terminals, InitializationReason reason, string id, string message)
		{
			if (terminals == null)
				return;

			// First initialize inputs before expression initialization
			foreach (DictionaryEntry de in terminals)
			{
				Terminal t = de.Value as Terminal;
				if (t != null)
				{
					if (t.AttachedVariable != null)
					{
						// the variable is attached to some node
						if (reason == InitializationReason.Compilation)
						{
							CheckConnectedTypes(evaluation, t, id, message);
						}						
						
						FunctionNode parent = t.AttachedVariable.ParentNode;
						// The parent node is initialized before this node; user node members are
						// skipped.
						if (parent != null && parent != expression && ! parent.IsUserNodeMember)
						{
							// 10.8.2005: In case of user node we do not want to initialize anything
							InitializeSingleExpression(evaluation, parent, reason);
						}
					}
				}
			}
		}


		/// <summary>
		/// Checks all inputs to verify whether each is connected to some input node
		/// and that each attached variable is of correct type
		/// </summary>
		/// <remarks>
		/// Defines default connections for transformation variables
		/// </remarks>
		/// <param name="evaluation">Engine connected with the terminals</param>
		/// <param name="terminals">Terminals to check</param>
		private static void CheckTerminalsConnectionsAndSetupSources(Evaluation evaluation, TerminalCollection terminals, string id, string message)
		{
			if (terminals == null)
			{
				return;
			}
			// First initialize inputs before expression initialization

			foreach (DictionaryEntry de in terminals)
			{
				Terminal t = de.Value as Terminal;
				if (t != null)
				{
					// An enabled terminal must be connected; a disabled one is bound to its
					// default value; other statuses are left as they are.
					if (t.Status == TerminalStatus.Enabled)
					{
						// the input terminal is not connected to any variable
						if (t.AttachedVariable == null)
						{							
							// 17.5.2006: A mandatory input is not connnected to anything
							evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, id, string.Format(message, t.Name), t.ParentNode));
						}
					}
					else
						if (t.Status == TerminalStatus.Disabled)
					{
						// Input terminal is disabled
						// Set the default value
						t.AttachedVariable = t.DefaultValue;
					}
					// Runs for every terminal, including ones just reported as unconnected.
					t.CreateTransformationVariables();
				}
			}
		}

		/// <summary>
		/// Initialize static expression used in test expression forms
		/// </summary>
		public void InitializeSingleExpressionForTestPurpose(FunctionNode expression, InitializationReason reason)
		{			
			try
			{
				expression.Initialize(m_environment, reason);
			}
			catch
			{}

			// Some nodes (e.g. flip flops) require initialization repeatedly according to environment time step
			// We disable this initialization repeating to enable group initialization 
			// with first tick modification requested
			expression.Generation = uint.MaxValue;	// Disable initialization repetition
		}


		/// <summary>
		/// Initializes an expression (calls same method with same method name in the node class)
		/// and all its dependencies (by recursive calling)
		/// </summary>
		/// <param name="evaluation">Engine for which the expression is initialized</param>
		/// <param name="expression">Expression to initialize</param>
		internal static void InitializeSingleExpression(Evaluation evaluation, FunctionNode expression, InitializationReason reason)
		{
			// 17.5.2006: Node state obsolete
			if (reason == InitializationReason.Compilation && expression.IsObsoleteNode())
			{
				evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Warning, "W002", string.Format("The node \"{0}\" is obsolete. Consider its replacement.", expression.NodeName), expression));
			}

			// The obsolete warning comes before this check, so a node reached along several paths
			// can be warned about more than once.
			if (evaluation.m_initialized_nodes.ContainsKey(expression.GUID))
				return;

			// Save into initialized nodes
			evaluation.m_initialized_nodes.Add(expression.GUID, expression);			

			if (reason == InitializationReason.Compilation)
			{
				CheckTerminalsConnectionsAndSetupSources(evaluation, expression.Inputs, "E001", "The input {0} must be connected.");
				CheckTerminalsConnectionsAndSetupSources(evaluation, expression.Parameters, "E002", "The parameter {0} must be connected.");
				
				VariableBindingNode varbind_node = expression as VariableBindingNode;
				if (varbind_node != null)
				{
					// Varaible binding node doesn't have Variables - it has outputs
					IVariable dst_var = varbind_node.Outputs["dst"].AttachedVariable;
					if (dst_var != null)
					{
						// Counts writers per variable; every writer after the first adds an error
						// E100, e.g. three writers give two errors.
						if (evaluation.m_connected_variables.Contains(dst_var.GUID))
						{
							// 17.5.2006: It is not desired to connect the variable for writing more times. 
							int dst_cnt = (int) evaluation.m_connected_variables[dst_var.GUID];
							evaluation.m_connected_variables[dst_var.GUID] = dst_cnt + 1;
							evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Error, "E100", string.Format("The variable \"{0}\" must not be connected more than once.", dst_var.Name), varbind_node));
						}
						else
						{
							evaluation.m_connected_variables.Add(dst_var.GUID, 1);
						}
						
						// The indexer result is used without a null check, so the destination
						// variable must be in this engine's storage.
						if (evaluation.Variables[dst_var.GUID].VariableOrigin == VariableOrigin.OutputAutomaticValue)
						{
							// 17.5.2006: The varible should not appear on the output part.
							evaluation.CompilerResults.AddMessage(new CompilerMessage(CompilerMessageType.Warning, "W001", string.Format("The variable \"{0}\" should not appear among the outputs.", dst_var.Name), varbind_node));
						}
					}
				}
			}

			
			// Initilize all connected inputs first
			InitializeTerminalsOfExpression(evaluation, expression, expression.Inputs, reason, "E003", "The input {0} is connected to an output with incompatibile type.");

			// Initilize all connected parameters first
			InitializeTerminalsOfExpression(evaluation, expression, expression.Parameters, reason, "E004", "The parameter {0} is connected to an output with incompatibile type.");

			// Finally, initialize the expression itself - but only first the first pass
			if (reason == InitializationReason.ProgramStart)
			{
				try
				{
					expression.Initialize(evaluation.m_environment, reason);
				}
				catch
				{}
			}
				
			// Some nodes (e.g. flip flops) require initialization repeatedly
			expression.Generation = uint.MaxValue;	// Disable initialization repetition
		}	

		/// <summary>
		///  Evaluates an expression (calls Evaluate with the same signature) and all its dependencies (by recursive calls).
		/// </summary>
		/// <param name="expression">Expression to evaluate.</param>
		/// <param name="environment">In which expression is evaluated.</param>
		/// <remarks>
		/// Static dependent expression are evaluated first. Then the expression itself.
		/// The caller must ensure all dependent expressions are preevaluated. Dependent expression means the expression 
		/// which is evaluated before the current expression. It has its outputs connected to current expression inputs.
		/// The "evaluation.Generation" parameter determines whether the current expression has been already evaulated (evaluated)
		/// for in it is relative to current expression evaluation (so expression is evaluated once per env). 
		/// Currnet expression has always output of success and error status.
		/// </remarks>
		internal static void DoEvaluation(FunctionNode expression, Environment environment)
		{
			uint generation = environment.CurrentGeneration;

			// loops through inputs as well as parameters
			for (int i = 0; i < 2; i++)
			{
				TerminalCollection tc = (i == 0) ? (expression.Inputs) : (expression.Parameters);
				if (tc != null)
				{
					for (int j = 0; j < tc.TerminalsListLength; j++)
					{
						Terminal t = tc.TerminalsList[j] as Terminal;
						if (t != null && t.AttachedVariable != null)
						{
							// the variable is attached to some node
							FunctionNode parent = t.AttachedVariable.ParentNode;

							// Skipping the node itself and its user node members stops a node from
							// recursing into itself.
							if (parent != null && parent != expression && parent.MemberOfUserNode != expression)
							{
								// Is it needed to call the evaluation of attached node
								if (parent.Generation != generation)
								{
									// The parent is marked before recursing so a cycle evaluates
									// each node at most once per generation.
									parent.Generation = generation;
									if (parent != null)
										DoEvaluation(parent, environment);
								}
							}
						}
					}
				}
			}

			// Evaluate own expression
			// Node evaluation cannot fail
			try
			{
				// Exceptions are ignored so one failing node cannot stop the scan; its outputs
				// keep their earlier values.
				expression.Evaluate(environment);
			}
			catch
			{}

			// Disable manual outputs in order not to repeat them during every evaluation scan
			expression.ReplaceManualOutputs();

			// Regiter node evaluation in current generation
			expression.Generation = environment.CurrentGeneration;
		}

		/// <summary>
		/// Generates code for an expression and, first, for all expressions it depends on.
		/// </summary>
		internal static void DoGeneration(FunctionNode expression, Environment environment, ICodeGenerator code_generator, CodeGeneration code_type)
		{
			// Same dependency walk as DoEvaluation, with code generation in place of Evaluate.
			uint generation = environment.CurrentGeneration;

			// loops through inputs as well as parameters
			for (int i = 0; i < 2; i++)
			{
				TerminalCollection tc = (i == 0) ? (expression.Inputs) : (expression.Parameters);
				if (tc != null)
				{
					for (int j = 0; j < tc.TerminalsListLength; j++)
					{
						Terminal t = tc.TerminalsList[j] as Terminal;
						if (t != null && t.AttachedVariable != null)
						{
							// the variable is attached to some node
							FunctionNode parent = t.AttachedVariable.ParentNode;

							if (parent != null && parent != expression && parent.MemberOfUserNode != expression)
							{
								// Is it needed to call the evaluation of attached node
								if (parent.Generation != generation)
								{
									parent.Generation = generation;
									if (parent != null)
										DoGeneration(parent, environment, code_generator, code_type);
								}
							}
						}
					}
				}
			}

			switch (code_type)
			{
				case CodeGeneration.InitializationCode:
					code_generator.GenerateInitializationCode (expression);
					break;
				case CodeGeneration.EvaluationCode:
					code_generator.GenerateEvaluationCode (expression);
					break;
			}

			// Regiter node evaluation in current generation
			expression.Generation = environment.CurrentGeneration;
		}

		/// <summary>
		/// Generates code for whole fbd set
		/// </summary>
		public void GenerateCode(ICodeGenerator code_generator)
		{
			// Initialize environment for first initialization (variables etc.)
			InitializeEnvironment(false, null);

			// init gen
			code_generator.Initialize();

			// Generate initialization code
			m_expression_groups.GenerateCode (this, code_generator, CodeGeneration.InitializationCode);

			// Advancing the generation after the initialization pass lets the evaluation pass
			// visit every node again.
			NewGeneration();
				
			// Generate evaluation code
			m_expression_groups.GenerateCode (this, code_generator, CodeGeneration.EvaluationCode);

			// code generation is done
			code_generator.GenerationDone();
		}
		
		/// <summary>
		/// Generates code for a single expression and its dependencies.
		/// </summary>
		public void GenerateCodeForSingleExpression (FunctionNode expression, ICodeGenerator code_generator, CodeGeneration code_type)
		{
			DoGeneration (expression, m_environment, code_generator, code_type);
		}

		/// <summary>
		/// Renames specific node variables after node rename was performed.
		/// </summary>
		/// <param name="node">The node to update.</param>
		public void NodeRenamed(FunctionNode node)
		{
			m_variables.RenameNodeVariables (node);
		}

		/// <summary>
		/// Deletes all variables nested within the specified node.
		/// </summary>
		/// <param name="node">The node whose associated variables should be deleted.</param>
		public void NodeDeleted(FunctionNode node)
		{
			m_variables.DeleteNodesVariables(node);
		}

		/// <summary>
		/// Clears all variables and expressions.
		/// </summary>
		public void ClearAll (bool hw_variables, bool variables, bool expressions)
		{
			m_variables.ClearAll (hw_variables, variables);
			if (expressions)
			{
				m_expression_groups.ClearAllExpressions();
			}
		}
	}

	public class ImportMappings : IEnumerable
	{
		// Key = Old GUID, Stored value is the new GUID
		private Hashtable m_old_new_guid;

		public ImportMappings()
		{
			m_old_new_guid = new Hashtable();
		}

		public Guid CreateAndAddNewGUID(Guid old_guid)
		{
			// Guid.Empty is never remapped, so unset references stay unset after import.
			if (old_guid == Guid.Empty)
				return Guid.Empty;
			else
				if (m_old_new_guid.Contains(old_guid))
				{
					return (Guid) m_old_new_guid[old_guid];
				}
				else
				{
					Guid new_guid = Guid.NewGuid();
					m_old_new_guid.Add(old_guid, new_guid);
					return new_guid;
				}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_old_new_guid.GetEnumerator();			
		}

		#endregion
	}

}
