/*
 * Platform-specific step of the "get controller parameters" task. For UniPi controllers, it copies
 * the SSH settings from the controller's hardware-configuration XML into the UnipiSpecific
 * parameters of the controller's configuration. It reads the same sshservice element, enabled
 * attribute and password child that the set task writes; the port is not read back. Other
 * platforms, and runs that already contain an error, only get the final result and completion
 * status.
 */
using System;
using System.Xml;

using RALROVO.Core.Persistence;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// Separated class with platforms of target task methods
	/// </summary>
	public static class FentevoGetControllerParametersTask
	{
		/// <summary>
		/// Process platform-specific part of 'Get Controller Parameters' task.
		/// </summary>
		/// <param name="param">Task params.</param>
		[Task("RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration", "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration")]
		static void ProcessPlatformConfiguration(GetParametersTaskParams param)
		{
			// Continue processing.
			if (!param.ContainsError)
			{
				// The platform lookup can return null, which the check below treats like any
				// non-UniPi platform and skips.
				IControllerPlatform controllerType = PlatformsManager.Current.Get(param.Controller);
				// Only the five UniPi keys pass; the plain Rpi key has no UnipiSpecific property,
				// so it is left out.
				if(controllerType != null && (controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersTypeKey 
					|| controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersWithWifiTypeKey 
					|| controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersWithSecEthTypeKey 
					|| controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersWithWifiLteTypeKey 
					|| controllerType.ConfigurationTypeId == RpiControllerConfigurationProperties.UniPiParametersWithWifiSecEthTypeKey))
				{
					// Get controller target configuration.
					ControllerConfigurationParameters configuration = ControllerProperties_Configuration.Configuration.Get(param.Controller);

					UnipiSpecificParameters unipiSpecific = RpiControllerConfigurationProperties.UnipiSpecific.Get(configuration);
					// Both values are taken relative to the runtime node, with "false" and an
					// empty string handed to the helpers as fallbacks.
					XmlNode runtime = param.Document.SelectSingleNode($"/hwconfiguration/runtime");
					// XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws on any
					// other text.
					bool sshEnabled = XmlConvert.ToBoolean(GetControllerParametersTask.SafeGetNodeAttributeValue(runtime, "sshservice", "enabled", "false"));
					String sshPassword = GetControllerParametersTask.SafeGetNodeValue(runtime, "sshservice/password", string.Empty);

					UnipiSpecificParameters.SshServerEnableProperty.Set(unipiSpecific, sshEnabled);
					UnipiSpecificParameters.SshUnipiPasswordProperty.Set(unipiSpecific, sshPassword);
				}
			}

			// The outcome depends only on param.ContainsError, whether or not the UniPi branch
			// ran.
			TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Fail : TaskOperationResult.Success;
			TaskInstance.Current.CompletionStatus = 100;
		}
	}
}
