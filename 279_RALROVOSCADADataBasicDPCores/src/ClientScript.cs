namespace RALROVO.SCADA.Data.BasicDPCores
{
    using System;
    using System.Linq;

    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins;
    using RALROVO.SCADA.Shared.Runtime;

    using RALROVO.Core.Access.Authentication;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.JalmeDor.RT2Com.Shared;

    using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

    /// <summary>
    /// Core that only holds script text in "ScriptCode" for clients; at run time it does not
    /// evaluate or execute that text.
    /// </summary>
    [SerializationGuid("25ED141E-9979-46C9-841F-2AE9683402FB")]
    public class ClientScript : DPCore
    {
        #region Variables

        public const string CodePropertyName = "ScriptCode";

        DPValueProperty m_Code;
        DPValueProperty m_Output;

        #endregion

        #region Constructor

        public ClientScript(DataPoint parentDataPoint)
            : base(parentDataPoint)
        { }

        #endregion

        #region Inherited from DPCore

        /// <summary>
        /// Method to create default values for the properties (value properties, prompt properties, action properties, alarms, ...).
        /// </summary>
        /// <param name="propertySelection">Bitmask defining which type of property should be created.</param>
        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                // Neither property is given a value here, unlike in the other cores, which set
                // NowAndGood defaults.
                m_ParentDataPoint.AddValueProperty(new StringValueProperty(CodePropertyName, string.Empty, m_ParentDataPoint));
                m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));
            }
        }

        /// <summary>
        /// Method to initialize the DataPoint core. Will be called before the RunCommand is executed.
        /// Set variables based on configuration.
        /// Retrieve and check actual value properties.
        /// </summary>
        /// <param name="runCommand">The RunCommand which is running</param>
        /// <param name="serverEnvironment">Environment provided by the server</param>
        /// <returns>True if the initialization is successful</returns>
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool allOk = true;

            // Both properties must exist and hold string values, otherwise Initialize returns
            // false.
            m_Code = m_ParentDataPoint.GetAndCheckValueProperty(ref allOk, CodePropertyName, true, typeof(string), null, serverEnvironment);
            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref allOk, "Output", true, typeof(string), null, serverEnvironment);

            return allOk;
        }

        /// <summary>
        /// Method which contains core's actual calculation algorithm and eventually alarm detection algorithm
        /// </summary>
        /// <param name="localRunServices">Services provided by the server for local core run (at the moment, alarm raising method is provided)</param>
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            // This core never reports a communication error, because no source is read.
            LocalRunResult result;

            result.CommErrorOnOutputProperty = false;

            // Process generic alarms
            ProcessGenericAlarms(localRunServices);

            return result;
        }

        public override string DefaultName
        {
            get { return "clientScript"; }
        }

        #endregion
    }
}
