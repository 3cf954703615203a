/*
 * Runs deploy-time checks on a controller's configuration and reports problems through DeployTask
 * errors and warnings. The general check warns about default SSCP user credentials, then sets the
 * task result from whether the serial SSCP ports can be reserved in the controller's hardware
 * resources. A separate check fails when the built image has communication channels but .NET is
 * disabled in the controller configuration. Each check reads the configuration through the same
 * chain: controller configuration, then runtime part, then SSCP parameters.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DeployCheckHwConfiguration
    {
        /// <summary>
        /// Holds the same text as the task name in the attribute on
        /// HwToolsCheckNetHwConfigurationTask.
        /// </summary>
        public const string DeployNetDriverConfigurationCheck = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.NetDriverConfigurationCheck";

        [TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.DeployTask.NonSpecificCheck", "RALROVO.SharkPLC.IDE.Definitions.DeployControllerTask")]
        static void HwToolsCheckHwConfigurationTask(DeployTaskParameters param)
        {
            // Credential checks only emit warnings; the serial port check alone decides whether
            // this task succeeds or fails.
            CheckInterfaceUsersCredentials(param);

            TaskInstance.Current.OperationResult = CheckValidSSCPSerial(param) ?
                TaskOperationResult.Success : TaskOperationResult.Failure;
        }

        [TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.DeployTask.NetDriverConfigurationCheck", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage")]
        static void HwToolsCheckNetHwConfigurationTask(DeployTaskParameters param)
        {
            // The task result is set solely by the .NET check; any failure has already been
            // reported as an error on the controller.
            TaskInstance.Current.OperationResult = CheckValidNetConfiguration(param) ?
                    TaskOperationResult.Success : TaskOperationResult.Failure;
        }

        static bool CheckValidNetConfiguration(DeployTaskParameters param)
        {
            bool result = true;

            ControllerConfigurationParameters ccp = ControllerProperties_Configuration.Configuration.Get(param.Controller);
            bool dnet = ControllerConfigurationProperties.EnableDotnetProperty.Get(ccp);

            SharkExecutableImage image = param.Image;

            // Fails only when an image exists, has a communications section with at least one
            // channel, and .NET is disabled; a null image, a null section or zero channels passes.
            if ((null != image) && (null != image.IntegrationPartitionCommunications)
                && (null != image.IntegrationPartitionCommunications.Channels)
                && (image.IntegrationPartitionCommunications.Channels.Count > 0) && (false == dnet))
            {
                DeployTask.EmitError(param.Controller,
                    new Item[] { param.Controller },
                    HwTools.Resources.Strings.DotNetHwDisabled);
                return false;
            }

            return result;
        }

        static bool CheckValidSSCPSerial(DeployTaskParameters param)
        {
            bool result = true;

            ControllerConfigurationParameters ccp = ControllerProperties_Configuration.Configuration.Get(param.Controller);

            ControllerHwResources hwres = ControllerProperties.HwResources.Get(param.Controller);

            RuntimePartParameters services = ControllerConfigurationProperties.RuntimeProperty.Get(ccp);
            SscpParameters sscp = RuntimePartParameters.SscpProperty.Get(services);

            // Both allocations are attempted even if the first fails, so one pass reports every
            // port conflict.
            if (sscp.SerialEnable)
            {
                // The resource key is "serial:" plus the port number, e.g. "serial:2" for port 2;
                // a failed TryToAlloc is reported as that port already being in use.
                if (false == hwres.TryToAlloc(HwResourceType.Communication, "serial:" + sscp.SerialPort.ToString()))
                {
                    DeployTask.EmitError(param.Controller,
                        new Item[] { param.Controller },
                        SH.Format(GT._("Port number {0} for serial SSCP server already used, please select other port"), sscp.SerialPort));
                    result = false;
                }
            }

            // The router port goes through the same resource pool as the serial server port, so
            // the router check also runs against whatever earlier allocations have reserved.
            if (SscpParameters.RouterEnableProperty.Get(sscp))
            {
                ushort port = SscpParameters.RouterPortProperty.Get(sscp);

                if (false == hwres.TryToAlloc(HwResourceType.Communication, "serial:" + port.ToString()))
                {
                    DeployTask.EmitError(param.Controller,
                        new Item[] { param.Controller },
                        SH.Format(GT._("Port number {0} for SSCP router already used, please select other port"), port));
                    result = false;
                }
            }

            return result;
        }

        static void CheckInterfaceUsersCredentials(DeployTaskParameters param)
        {
            ControllerConfigurationParameters ccp = ControllerProperties_Configuration.Configuration.Get(param.Controller);

            RuntimePartParameters services = ControllerConfigurationProperties.RuntimeProperty.Get(ccp);
            SscpParameters sscp = RuntimePartParameters.SscpProperty.Get(services);

            InterfaceUsersParameters users = SscpParameters.UsersProperty.Get(sscp);

            // Each of the three user roles is compared, case-sensitively, against its own default
            // name and password pair, so up to three warnings can appear; none of them changes the
            // task result.
            if (String.Equals("admin", users.EngineeringUsername) && String.Equals("rw", users.EngineeringPass))
                DeployTask.EmitWarning(param.Controller,
                    new Item[] { param.Controller },
                    GT._("Default Engineering Username / Password at Users Definition should be changed for security reasons."));

            if (String.Equals("user", users.FullControlUsername) && String.Equals("rw", users.FullControlPass))
                DeployTask.EmitWarning(param.Controller,
                    new Item[] { param.Controller },
                    GT._("Default Full Control Username / Password at Users Definition should be changed for security reasons."));

            if (String.Equals("readonly", users.ReadOnlyUsername) && String.Equals("rw", users.ReadOnlyPass))
                DeployTask.EmitWarning(param.Controller,
                    new Item[] { param.Controller },
                    GT._("Default Read Only Username / Password at Users Definition should be changed for security reasons."));
        }
    }
}
