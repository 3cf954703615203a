using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.LegacyDPCores.Scripting;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;

namespace RALROVO.SCADA.Data.LegacyDPCores
{
    /// <summary>
    /// Class represents a legacy script DPCore.
    /// </summary>
    [SerializationGuid("EE8867B7-7292-43BF-BC10-3B6D37AABF93")]
    public class LegacyScript : DPCore
    {
        /// <summary>
        /// Script body of this data point, spliced unchanged into the generated project script
        /// inside its own function.
        /// </summary>
        private string m_SourceText;

        /// <summary>
        /// Source text.
        /// </summary>
        public string SourceText
        {
            get
            {
                return m_SourceText;
            }
            set
            {
                m_SourceText = value;
            }
        }

        /// <summary>
        /// Set by the project environment after compilation; while it is null, LocalRun skips
        /// script execution.
        /// </summary>
        private IRCWareCommandExecutor m_CompiledScripts;

        internal IRCWareCommandExecutor CompiledScripts
        {
            set
            {
                m_CompiledScripts = value;
            }
        }

        /// <summary>
        /// Create an instance of LegacyScript.
        /// </summary>
        /// <param name="parentDataPoint">The data point that this core belongs too.</param>
        public LegacyScript(DataPoint parentDataPoint) : base(parentDataPoint)
        { }

        /// <summary>
        /// Creates the default configuration properties.
        /// </summary>
        /// <param name="propertySelection">The property selection type.</param>
        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        { }

        /// <summary>
        /// Initializes  this core.
        /// </summary>
        /// <param name="runCommand">The current run command.</param>
        /// <param name="serverEnvironment">The server environment.</param>
        /// <returns>Return true if the initialization is successful, false otherwise.</returns>
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            return true;
        }

        /// <summary>
        /// Executes a local communication cycle.
        /// </summary>
        /// <param name="localRunServices">Local services for this run</param>
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            if (m_CompiledScripts != null)
            {
                // The generated ExecuteScriptMethod returns true on success, the caught exception
                // while errors are reported, or false once reporting is muted for the cycle.
                object returnValue = m_CompiledScripts.ExecuteScriptMethod(m_ParentDataPoint.Id);
                if (returnValue is Exception)
                    throw (Exception)returnValue;

                // False means the script failed but reporting was muted after an earlier error, so
                // a generic exception stands in for the lost one.
                if (!(bool)returnValue)
                    throw new Exception("Local run throw Exception, but exception wasn't transfered");
            }

            LocalRunResult localRunResult;
            DPValueProperty outputProperty = m_ParentDataPoint.GetValueProperty("Output");
            if (outputProperty != null)
            {
                // The comm error flag is set only when every BadNoComm bit is present in the
                // Output quality.
                localRunResult.CommErrorOnOutputProperty = ((outputProperty.GetAttributes().Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError);
            }
            else
            {
                localRunResult.CommErrorOnOutputProperty = false;
            }

            ProcessGenericAlarms(localRunServices);
            return localRunResult;
        }

        /// <summary>
        /// Stops the core.
        /// </summary>
        public override void Stop()
        { }

        /// <summary>
        /// Serialization.
        /// </summary>
        /// <param name="writer">The serialization writer.</param>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            bool serWithoutServerProps;
            // A missing "SerWithoutServerProps" parameter means false, so the script text is
            // written by default.
            if (!writer.TryGetSerializationParameter<bool>("SerWithoutServerProps", out serWithoutServerProps))
                serWithoutServerProps = false;

            if (!serWithoutServerProps)
                writer.WriteValueAsElement(LegacyCoresLibrary.LegacyCoresXmlNamespace, "script", m_SourceText);
        }

        /// <summary>
        /// Deserialization.
        /// </summary>
        /// <param name="reader">The serialization reader.</param>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // An absent script element reads back as an empty string, never null.
            m_SourceText = reader.ReadValueAsElement(LegacyCoresLibrary.LegacyCoresXmlNamespace, "script", string.Empty);
        }

        /// <summary>
        /// Gets the default name of the core.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "legacyScript";
            }
        }

        /// <summary>
        /// Helper function to simplify reference implementation. Returns true if this core is a script.
        /// </summary>
        public override bool IsScript()
        {
            return true;
        }

    }
}
