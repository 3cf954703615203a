/*
 * Holds the inputs and results of a task that reads controller parameters. Two factories choose
 * the configuration object the task works on. CreateForRetrieve builds a new one from the
 * controller's configuration type, while CreateForUpdate uses the configuration the controller
 * already holds. The error code starts as NotImplemented until a task assigns one, and the
 * ContainsError property can only raise its flag.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Threading;
using RALROVO.Drivers.SscpParser;
using RALROVO.Drivers.SscpClient;
using System.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class GetParametersTaskParams : TaskBundleParameters
    {
        ControllerConfigurationParameters m_ConfigurationParameters;
        ErrorCodes m_ErrorCode;

        public PlcProbingMethod AccessMethod;
        public Item Controller;
        public PlcBasicInfo Info;
        public WBXmlDocument Document;
        
        public bool m_ContainsError;
        
        public bool ContainsError
        {
            get
            {
                return m_ContainsError;
            }
            // Assigning false through the property is ignored, so one failing step stays recorded
            // even if later steps succeed.
            set
            {
                if (value == true)
                    m_ContainsError = true;
            }
        }

        public ControllerConfigurationParameters ConfigurationParameters
        {
            get { return m_ConfigurationParameters; }
        }

        public ErrorCodes ErrorCode
        {
            get { return m_ErrorCode; }
            set { m_ErrorCode = value; }
        }

        /// <summary>
        /// The constructor is private, so instances come only from the two factories below.
        /// </summary>
        GetParametersTaskParams(CancellationToken ct, Item controller, ControllerConfigurationParameters configurationParameters, PlcProbingMethod probingMethod)
            : base(ct)
        {
            AccessMethod = probingMethod;
            Controller = controller;
            m_ConfigurationParameters = configurationParameters;
            // A run that never assigns ErrorCode reports NotImplemented.
            m_ErrorCode = ErrorCodes.NotImplemented;
        }

        public static GetParametersTaskParams CreateForRetrieve(CancellationToken ct, Item controller, PlcProbingMethod probingMethod)
        {
            // Starts from an empty configuration of the controller's configured type, so the
            // retrieved values fill a new object.
            var cfgParams = new ControllerConfigurationParameters(ControllerProperties_Configuration.ConfigurationType.Get(controller));

            return new GetParametersTaskParams(ct, controller, cfgParams, probingMethod);
        }

        public static GetParametersTaskParams CreateForUpdate(CancellationToken ct, Item controller, PlcProbingMethod probingMethod)
        {
            // Works on whatever Configuration.Get returns for the controller rather than on a new
            // object.
            var cfgParams = ControllerProperties_Configuration.Configuration.Get(controller);

            return new GetParametersTaskParams(ct, controller, cfgParams, probingMethod);
        }
    }
}
