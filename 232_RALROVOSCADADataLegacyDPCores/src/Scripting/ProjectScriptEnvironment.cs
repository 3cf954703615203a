/*
 * Builds one script program per project and compiles it in a separate AppDomain. The program is
 * made from text kept in the project's data-point key-value storage and from each legacy script
 * core and each legacy user-script action property. CreateAndCompileSource must be called first:
 * it emits imports, a class header with a dispatcher, the OnRun, OnStop and cycle handlers, one
 * function per script and a RegisterHandlers function, then compiles. AddScriptMethods creates the
 * JalmeDorApp that RegisterHandlers receives, so source generation has to finish before
 * registration. The Execute methods forward lifecycle calls to the compiled object, and Destroy
 * undoes the handler wiring and unloads the domain.
 */
using RALROVO.Core.Configuration;
using RALROVO.SCADA.Data.LegacyDPProperties.ActionProperties;
using RALROVO.SCADA.Data.LegacyDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{
    class ProjectScriptEnvironment
    {
        private Project m_Project;
        private IEventSystemRegister m_EventSystemRegister;
        private RunCommand m_RunCommand;

        /// <summary>
        /// The remote environment and compiled scripts are objects inside m_ScriptingDomain reached
        /// from here through remoting; m_JalmeDorApp lives in this domain and is handed into the
        /// script by RegisterHandlers.
        /// </summary>
        private RemoteAppDomainEnvironment m_RemoteEnvironment;
        private JalmeDorApp m_JalmeDorApp;
        private AppDomain m_ScriptingDomain;
        private IRCWareCommandExecutor m_CompiledScripts;

        public ProjectScriptEnvironment(Project project, IEventSystemRegister eventSystemRegister, RunCommand runCommand)
        {
            m_Project = project;
            m_EventSystemRegister = eventSystemRegister;
            m_RunCommand = runCommand;
        }

        /// <summary>
        /// Each Add call appends a fixed part of one class, so the order matters: imports precede
        /// the package header, and the footer closes the two braces the header opens.
        /// </summary>
        internal void CreateAndCompileSource()
        {
            var sb = new StringBuilder();

            this.AddImports(sb);
            this.AddHeader(sb);
            this.AddOnRunHandler(sb);
            this.AddOnStopHandler(sb);
            this.AddOnRefreshCycleBegin(sb);
            this.AddOnRefreshCycleEnd(sb);
            this.AddScriptMethods(sb);
            this.AddFooter(sb);

            CompileAndRegisterScripts(sb.ToString());
        }

        private void CompileAndRegisterScripts(string source)
        {
            //Create Custom AppDomain and Compile the source code
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // A new domain is created per project and per call, named after the project.
            m_ScriptingDomain = AppDomain.CreateDomain("Legacy script domain of project " + m_Project.Name);
            m_RemoteEnvironment = m_ScriptingDomain.CreateInstanceAndUnwrap(myAssembly.FullName, "RALROVO.SCADA.Data.LegacyDPCores.Scripting.RemoteAppDomainEnvironment") as RemoteAppDomainEnvironment;

            string strReferencesDlls;
            if (m_Project.DataPointsCollection.KeyValueStorage == null || m_Project.DataPointsCollection.KeyValueStorage.TryGetValueFromKeyValueStorage(LegacyCoresLibrary.REF_ASSEMBLIES_KEY, out strReferencesDlls) == false)
                strReferencesDlls = string.Empty;

            // Reference assemblies come from the REF_ASSEMBLIES_KEY value split on ';' with empty
            // entries dropped, so "a.dll;;b.dll" gives two entries, and a missing storage or key
            // gives none.
            m_CompiledScripts = m_RemoteEnvironment.CompileScriptsAndSetup(source, strReferencesDlls.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            // m_JalmeDorApp is created during AddScriptMethods, so this must follow source
            // generation.
            m_CompiledScripts.RegisterHandlers(m_JalmeDorApp);

            // Every legacy script core receives the compiled-scripts object, so its LocalRun can
            // call ExecuteScriptMethod with its data point id and throw on a returned exception or
            // false.
            foreach (var dp in m_Project.DataPointsCollection.DataPoints)
            {
                var legacyScript = dp.Core as LegacyScript;
                if (legacyScript != null)
                {
                    legacyScript.CompiledScripts = m_CompiledScripts;
                }
                if (dp.ActionProperties != null)
                {
                    foreach (var actionProperty in dp.ActionProperties)
                    {
                        LegacyUserScriptActionProperty legacyActionProperty = actionProperty.Value as LegacyUserScriptActionProperty;
                        if (legacyActionProperty != null)
                        {
                            // Action property scripts run through this environment; the handler is
                            // removed again in Destroy.
                            legacyActionProperty.OnScriptExecute_LaunchedUnderSyncLockForDPPropertyAccess += ExecuteScriptMethod;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Three imports are always emitted. Further namespaces come from the ';'-separated
        /// IMPORTS_KEY value, so "A.B;C" adds "import A.B;" and "import C;". The explicit \n plus
        /// AppendLine puts a blank line after each one.
        /// </summary>
        private void AddImports(StringBuilder sb)
        {
            sb.AppendLine("import System;");
            sb.AppendLine("import System.Collections.Generic;");
            sb.AppendLine("import RALROVO.SCADA.Data.LegacyDPCores.Scripting;");

            string imports = "";
            if (m_Project.DataPointsCollection.KeyValueStorage != null && m_Project.DataPointsCollection.KeyValueStorage.TryGetValueFromKeyValueStorage(LegacyCoresLibrary.IMPORTS_KEY, out imports))
            {
                string[] importArray = imports.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string import in importArray)
                {
                    sb.AppendLine(string.Format("import {0};\n", import));
                }
            }
        }

        /// <summary>
        /// Opens the package and the LegacyScript class, which extends MarshalByRefObject so calls
        /// from this domain reach it by reference. Its InitializeLifetimeService returns a null
        /// lease, which in .NET remoting means the object's lifetime lease never expires.
        /// </summary>
        private void AddHeader(StringBuilder sb)
        {
            sb.AppendLine("package ProjectScript" +
                          " { class LegacyScript extends MarshalByRefObject implements IRCWareCommandExecutor { " +
                          "public override function InitializeLifetimeService() : Object { return System.Runtime.Remoting.Lifetime.ILease(null); }" +
                          " ; var JalmeDorApp : IRCWareExecutor;");

            // The generated ExecuteScriptMethod returns true on success or when no function is
            // registered for the id. When a script throws, it returns the exception while
            // m_sendError is set (also setting m_someErrorOcured), and false otherwise.
            sb.AppendLine("var m_ScriptMethods : Object;");
            sb.AppendLine("var m_sendError = true;");
            sb.AppendLine("var m_someErrorOcured = false");

            // Add handler for execution of individual scripts at this point.
            sb.AppendLine("function ExecuteScriptMethod(dpId : Guid) : Object { try { var method = m_ScriptMethods[dpId]; if (method != null) { method(); }} catch(e:Exception) { if ( m_sendError ) { m_someErrorOcured = true; return e;} else { return false; } } return true; }");

            // Any GLOBALS_KEY text is pasted verbatim into the class body, after the fields and
            // before the handlers.
            string globals = string.Empty;
            if (m_Project.DataPointsCollection.KeyValueStorage != null && m_Project.DataPointsCollection.KeyValueStorage.TryGetValueFromKeyValueStorage(LegacyCoresLibrary.GLOBALS_KEY, out globals))
            {
                sb.AppendLine(globals);
            }
        }

        private void AddOnRunHandler(StringBuilder sb)
        {
            string source = "";
            if (m_Project.DataPointsCollection.KeyValueStorage != null)
            {
                m_Project.DataPointsCollection.KeyValueStorage.TryGetValueFromKeyValueStorage(LegacyCoresLibrary.ON_RUN_KEY, out source);
            }
            // A missing value leaves the body empty; the newline before the closing brace keeps a
            // trailing line comment in the stored text from hiding that brace.
            sb.AppendLine(string.Format("function OnRun(){0}{1}\n{2}", '{',source, '}'));
        }

        /// <summary>
        /// Same construction as OnRun, using the ON_STOP_KEY text.
        /// </summary>
        private void AddOnStopHandler(StringBuilder sb)
        {
            string source = "";
            if (m_Project.DataPointsCollection.KeyValueStorage != null)
            {
                m_Project.DataPointsCollection.KeyValueStorage.TryGetValueFromKeyValueStorage(LegacyCoresLibrary.ON_STOP_KEY, out source);
            }
            sb.AppendLine(string.Format("function OnStop(){0}{1}\n{2}", '{', source, '}'));
        }

        /// <summary>
        /// The generated OnRunCycleBegin takes the LogOnlyFirstProjectEvaluationProblem setting,
        /// and its re-enable check runs before the stored cycle-begin text.
        /// </summary>
        private void AddOnRefreshCycleBegin(StringBuilder sb)
        {
            string source = "";
            if (m_Project.DataPointsCollection.KeyValueStorage != null)
            {
                m_Project.DataPointsCollection.KeyValueStorage.TryGetValueFromKeyValueStorage(LegacyCoresLibrary.ON_ACT_CYCLE_BEGIN_KEY, out source);
            }

            // Unless only the first evaluation problem is to be reported, errors are reported again from each cycle begin on.
            sb.AppendLine(string.Format("function OnRunCycleBegin( logOnlyFirst : Boolean ){0}{1}{2}\n{3}", '{', "if ( !logOnlyFirst && !m_sendError) { m_sendError = true; }", source, '}'));
        }

        /// <summary>
        /// The disable check runs after the stored cycle-end text. With the setting true, an error
        /// in cycle 1 is returned as the exception, then OnRunCycleEnd clears m_sendError; from
        /// cycle 2 on, failing scripts return false instead. With the setting false, each cycle
        /// begin sets m_sendError again.
        /// </summary>
        private void AddOnRefreshCycleEnd(StringBuilder sb)
        {
            string source = "";
            if (m_Project.DataPointsCollection.KeyValueStorage != null)
            {
                m_Project.DataPointsCollection.KeyValueStorage.TryGetValueFromKeyValueStorage(LegacyCoresLibrary.ON_ACT_CYCLE_END_KEY, out source);
            }

            // Once an error has occurred in the cycle, further errors are no longer sent back.
            sb.AppendLine(string.Format("function OnRunCycleEnd(){0}{1}{2}{3}", '{', source, "\n if ( m_sendError && m_someErrorOcured ) { m_sendError = false; }",  '}'));
        }

        private void AddScriptMethods(StringBuilder sb)
        {
            m_JalmeDorApp = new JalmeDorApp(m_Project, m_EventSystemRegister);
            // RegisterHandlers is built alongside the functions and appended after them; it stores
            // the passed executor in the script's JalmeDorApp field and fills m_ScriptMethods.
            var registerHandlersSb = new StringBuilder("function RegisterHandlers(wrapper : IRCWareExecutor){JalmeDorApp = wrapper; m_ScriptMethods = new Object();");
            registerHandlersSb.AppendLine(); //to be more readable in debug export
            foreach (var dp in m_Project.DataPointsCollection.DataPoints)
            {
                var legacyScript = dp.Core as LegacyScript;
                var legacyAddress = dp.GetValueProperty("LegacyRcAddress_V1") as LegacyRcAddressingValueProperty;
                // Called for every data point, including those without the address property, in
                // which case null is passed.
                m_JalmeDorApp.RegisterProperty(legacyAddress);

                // A legacy script core without a LegacyRcAddress_V1 property gets no function, so
                // at run time the dispatcher finds nothing and returns true.
                if (legacyScript != null && legacyAddress != null)
                {
                    var value = legacyAddress.GetTypedValue<LegacyRcAddressingValue>();
                    // Replacing '-' with '_' turns the id into part of a valid identifier, so an
                    // id 1234abcd-0000-... gives DP_1234abcd_0000_....
                    string dpIdAsString = XmlConvert.ToString(dp.Id).Replace('-', '_');
                    string dpMethodName = string.Format("DP_{0}",dpIdAsString);
                    // InvariantCulture keeps the address numbers free of culture-specific
                    // formatting; "{{" emits the literal brace that the "}" appended below closes.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "function {0}() {{JalmeDorApp.SetCurrentDP({1},{2},{3});",dpMethodName,value.DpAddr.Equip,value.DpAddr.Group,value.DpAddr.Number);
                    sb.Append(legacyScript.SourceText);
                    sb.AppendLine();
                    sb.Append("}");
                    sb.AppendLine();
                    // The map key is the id in its original dashed form, matching the Guid later
                    // passed to ExecuteScriptMethod.
                    registerHandlersSb.AppendFormat("m_ScriptMethods[new Guid(\"{0}\")] = {1};", XmlConvert.ToString(dp.Id),dpMethodName);
                    registerHandlersSb.AppendLine();
                }

                if (legacyAddress != null && dp.ActionProperties != null)
                {
                    foreach (var actionProperty in dp.ActionProperties)
                    {
                        LegacyUserScriptActionProperty legacyScriptActionProperty = actionProperty.Value as LegacyUserScriptActionProperty;
                        if (legacyScriptActionProperty != null)
                        {
                            var value = legacyAddress.GetTypedValue<LegacyRcAddressingValue>();
                            string dpIdAsString = XmlConvert.ToString(legacyScriptActionProperty.Id).Replace('-', '_');
                            // Action-property functions use the property's own id with a DP_BT_
                            // prefix but the owning data point's address for SetCurrentDP.
                            string dpMethodName = string.Format("DP_BT_{0}", dpIdAsString);
                            sb.AppendFormat(CultureInfo.InvariantCulture, "function {0}() {{JalmeDorApp.SetCurrentDP({1},{2},{3});", dpMethodName, value.DpAddr.Equip, value.DpAddr.Group, value.DpAddr.Number);
                            sb.Append(legacyScriptActionProperty.ScriptSource);
                            sb.AppendLine();
                            sb.Append("}");
                            sb.AppendLine();
                            registerHandlersSb.AppendFormat("m_ScriptMethods[new Guid(\"{0}\")] = {1};", XmlConvert.ToString(legacyScriptActionProperty.Id), dpMethodName);
                            registerHandlersSb.AppendLine();
                        }
                    }
                }
            }

            // Closes RegisterHandlers; the footer then closes the class and the package.
            registerHandlersSb.Append("}");
            registerHandlersSb.AppendLine();
            sb.Append(registerHandlersSb);
        }

        private void AddFooter(StringBuilder sb)
        {
            sb.AppendLine("}}");
        }

        /// <summary>
        /// Detaches the action-property handlers, disconnects the JalmeDorApp from remoting so it
        /// is no longer reachable through existing remote references, and then unloads the script
        /// domain.
        /// </summary>
        internal void Destroy()
        {
            foreach (var dp in m_Project.DataPointsCollection.DataPoints)
            {
                if (dp.ActionProperties == null)
                    continue;
                foreach (var actionProperty in dp.ActionProperties)
                {
                    LegacyUserScriptActionProperty legacyActionProperty = actionProperty.Value as LegacyUserScriptActionProperty;
                    if (legacyActionProperty != null)
                        legacyActionProperty.OnScriptExecute_LaunchedUnderSyncLockForDPPropertyAccess -= ExecuteScriptMethod;
                }
            }
            if (m_JalmeDorApp != null)
            {
                System.Runtime.Remoting.RemotingServices.Disconnect(m_JalmeDorApp);
                m_JalmeDorApp = null;
            }
            AppDomain.Unload(m_ScriptingDomain);
        }

        /// <summary>
        /// Handler attached to action properties. It forwards the id to the compiled dispatcher and
        /// discards the result, so a returned exception or false is not raised here.
        /// </summary>
        private void ExecuteScriptMethod(Guid id)
        {
            m_CompiledScripts.ExecuteScriptMethod(id);
        }

        internal void ExecuteOnRunMethod()
        {
            m_CompiledScripts.OnRun();
        }

        internal void ExecuteOnStopMethod()
        {
            m_CompiledScripts.OnStop();
        }

        /// <summary>
        /// Reads the LogOnlyFirstProjectEvaluationProblem app setting, default false, at every
        /// cycle begin.
        /// </summary>
        internal void ExecuteOnRunCycleBeginMethod()
        {
            m_CompiledScripts.OnRunCycleBegin(AppSettingsGetter.GetBool("LogOnlyFirstProjectEvaluationProblem", false));
        }

        internal void ExecuteOnRunCycleEndMethod()
        {
            m_CompiledScripts.OnRunCycleEnd();
        }
    }
}
