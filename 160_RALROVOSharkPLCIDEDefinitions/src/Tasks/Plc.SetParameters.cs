/*
 * Writes the project's SSH and Telnet switches into the outgoing hardware configuration document
 * for a UC-7112 controller. For each service it appends an element under /hwconfiguration/runtime
 * that carries an enabled attribute and a fixed port. It is the counterpart of the get parameters
 * task, which reads these same elements back.
 */
using System;
using System.Linq;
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
    public static class FentevoSetControllerParametersTask
    {
        /// <summary>
        /// The attribute names ConstructBaseConfiguration alongside this task.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration",
            "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration")]
        static void PlatformConfiguration(SetParametersTaskParams param)
        {
            if (param.ContainsError == false)
            {
                IControllerPlatform platform = PlatformsManager.Current.Get(param.Controller);

                // The null check is needed because platform.Equals is called on the returned
                // value.
                if (platform != null && platform.Equals(Platforms.m_Moxa_uc7112plus_Platform))
                {
                    var config = ControllerProperties_Configuration.Configuration.Get(param.Controller);
                    var moxa = FentevoControllerConfigurationProperties.MoxaSpecific.Get(config);

                    var sshServerEnable = MoxaSpecificParameters.SshServerEnableProperty.Get(moxa);
                    var telnetServerEnable = MoxaSpecificParameters.TelnetServerEnableProperty.Get(moxa);

                    var d = param.Document;
                    // The service elements are appended to this node, so the selection must find
                    // an existing runtime element.
                    var runtime = d.SelectSingleNode("/hwconfiguration/runtime");

                    //Constant value at the moment
                    runtime.AppendChild((XmlNode)((XmlDocument)d).CreateElement("sshservice"));
                    // LastChild is the sshservice element appended just above, so the append has
                    // to come first; the flag is written as "true" or "false".
                    runtime.LastChild.Attributes.Append(d.CreateAttribute("", "enabled", "", System.Xml.XmlConvert.ToString(sshServerEnable)));
                    // The port is always written as 22, whatever the controller reported.
                    runtime.LastChild.AppendChild(d.CreateElement("", "port", "", "22"));

                    // Telnet follows the same pattern, with port 23.
                    runtime.AppendChild((XmlNode)((XmlDocument)d).CreateElement("telnetservice"));
                    runtime.LastChild.Attributes.Append(d.CreateAttribute("", "enabled", "", System.Xml.XmlConvert.ToString(telnetServerEnable)));
                    runtime.LastChild.AppendChild(d.CreateElement("", "port", "", "23"));

                }
            }
            TaskInstance.Current.OperationResult = (param.ContainsError ? TaskOperationResult.Failed : TaskOperationResult.Succeeded);
            // This task reports 99 here, while the get parameters task reports 100.
            TaskInstance.Current.CompletionStatus = 99;
        }
    }
}
