/*
 * Platform-specific step of the "set controller parameters" task. For UniPi controllers, it reads
 * the SSH settings from the UnipiSpecific parameters and appends an sshservice element under
 * /hwconfiguration/runtime in the outgoing XML. That element has an enabled attribute, a port
 * child built from "22" and a password child, which the get task later reads. Other platforms, and
 * runs with an error, only get the result and completion status.
 */
using System.Linq;
using System.Xml;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// Separated class with platforms of target task methods
	/// </summary>
	public static class FentevoSetControllerParametersTask
	{
		/// <summary>
		/// Process platform-specific part of 'Set Controller Parameters' task.
		/// </summary>
		/// <param name="param">Task params.</param>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration", "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration")]
		static void PlatformConfiguration(SetParametersTaskParams param)
		{
			// Continue processing.
			if (!param.ContainsError)
			{
				// Same five-key UniPi filter as the get task; a null platform or any other key
				// skips the XML changes.
				IControllerPlatform controllerType = PlatformsManager.Current.Get(param.Controller);
				if (controllerType != null && (controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersTypeKey 
					|| controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersWithWifiTypeKey 
					|| controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersWithSecEthTypeKey 
					|| controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersWithWifiLteTypeKey
					|| controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersWithWifiSecEthTypeKey))
				{
					// Get controller target configuration.
					ControllerConfigurationParameters configuration = ControllerProperties_Configuration.Configuration.Get(param.Controller);

					UnipiSpecificParameters unipiSpecific = RpiControllerConfigurationProperties.UnipiSpecific.Get(configuration);
					bool sshEnabled = UnipiSpecificParameters.SshServerEnableProperty.Get(unipiSpecific);
					string sshPassword = UnipiSpecificParameters.SshUnipiPasswordProperty.Get(unipiSpecific);
					WBXmlDocument xmlDoc = param.Document;

					XmlNode runtime = xmlDoc.SelectSingleNode($"/hwconfiguration/runtime");
					// LastChild is used right after this append, so it refers to the new
					// sshservice element. Appending anything to runtime between these lines would
					// redirect the attribute and children.
					runtime.AppendChild(xmlDoc.CreateElement("sshservice"));
					// XmlConvert.ToString gives lowercase "true" or "false", which
					// XmlConvert.ToBoolean in the get task parses back.
					runtime.LastChild.Attributes.Append(xmlDoc.CreateAttribute("", "enabled", "", XmlConvert.ToString(sshEnabled)));
					runtime.LastChild.AppendChild(xmlDoc.CreateElement("", "port", "", "22"));
					// The password is written as stored, including an empty string when none was
					// set.
					runtime.LastChild.AppendChild(xmlDoc.CreateElement("", "password", "", sshPassword));
				}
			}

			TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Fail : TaskOperationResult.Success;
			// The result follows param.ContainsError alone; the completion status set here is 99.
			TaskInstance.Current.CompletionStatus = 99;
		}
	}
}
