/*
 * Reads the SSH and Telnet switch states from a controller's hardware configuration document into
 * the project's MoxaSpecific parameters. It works only for the UC-7112 platform and only when no
 * earlier error is present. Whatever the outcome, it reports its result to the current task
 * instance.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class FentevoGetControllerParametersTask
    {
        /// <summary>
        /// The attribute names ProcessBaseConfiguration alongside this task.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration",
            "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration")]
        static void ProcessPlatformConfiguration(GetParametersTaskParams param)
        {

            if (param.ContainsError == false)
            {
                IControllerPlatform platform = PlatformsManager.Current.Get(param.Controller);


                // object.Equals also returns false when no platform is found, so a null platform
                // needs no separate check here.
                if (object.Equals(platform, Platforms.m_Moxa_uc7112plus_Platform))
                {
                    var config = ControllerProperties_Configuration.Configuration.Get(param.Controller);
                    var moxa = FentevoControllerConfigurationProperties.MoxaSpecific.Get(config);

                    var d = param.Document;
                    // Each lookup below is relative to this runtime node.
                    var runtime = d.SelectSingleNode("/hwconfiguration/runtime");

                    // The last argument is the fallback text, and XmlConvert.ToBoolean accepts
                    // "true", "false", "1" or "0" and throws on anything else. Ports are parsed
                    // with 22 and 23 as fallbacks, and a value outside 0–65535 throws in ToUInt16.
                    var sshservice_enabled = XmlConvert.ToBoolean(GetControllerParametersTask.SafeGetNodeAttributeValue(runtime, "sshservice", "enabled", "true"));
                    var sshservice_port = XmlConvert.ToUInt16(GetControllerParametersTask.SafeGetNodeValue(runtime, "sshservice/port", "22"));

                    var tnservice_enabled = XmlConvert.ToBoolean(GetControllerParametersTask.SafeGetNodeAttributeValue(runtime, "telnetservice", "enabled", "true"));
                    var tnservice_port = XmlConvert.ToUInt16(GetControllerParametersTask.SafeGetNodeValue(runtime, "telnetservice/port", "23"));
                    
                    // Only the enabled flags are stored in the project; the parsed ports are not
                    // written anywhere.
                    MoxaSpecificParameters.SshServerEnableProperty.Set(moxa, sshservice_enabled);
                    MoxaSpecificParameters.TelnetServerEnableProperty.Set(moxa, tnservice_enabled);
                    
                }

            }

            
            // This runs for every platform, and the result is Failed whenever the parameters
            // already carry an error.
            TaskInstance.Current.OperationResult = (param.ContainsError ? TaskOperationResult.Failed : TaskOperationResult.Succeeded);
            TaskInstance.Current.CompletionStatus = 100;
        }
    }
}
