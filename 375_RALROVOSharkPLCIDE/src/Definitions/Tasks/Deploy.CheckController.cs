/*
 * Checks a target controller before an image upload. GetBasicInfoForController opens a connection
 * from the controller's connection parameter group, reads the PLC's basic info and closes the link
 * again. UploadImageCheckImpl first runs offline checks against the project's hardware
 * capabilities and platform. Only if none of them failed does it call GetBasicInfoForController
 * and compare the live PLC with the project. Every check reports through DeployTask and sets
 * param.ContainsError, which both carries failure from earlier upload steps and decides the task's
 * OperationResult.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HwTools.Resources;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DeployCheckController
    {
        /// <summary>
        /// Client, connection parameters, slave address and credentials all come from the
        /// connection group stored on the controller item. The method returns null only when
        /// Connect returns false; protocol failures raised after connecting are left to the caller.
        /// </summary>
        public static PlcBasicInfo GetBasicInfoForController(Item controller)
        {
            ConnectionParametersGroup connectionParametersGroup = ControllerProperties.ConnectionParamsGroup.Get(controller);
            SharkClient<byte> client = ConnectionParametersGroup.ClientInstance.Get(connectionParametersGroup);
            bool connected = client.Connect(ConnectionParametersGroup.ConnectionParameters.Get(connectionParametersGroup));
            if (connected)
            {
                byte slave = ConnectionParametersGroup.SlaveAddress.Get(connectionParametersGroup);
                ConnectionParameters connParamDefinition = ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionParametersGroup);
                string user = ConnectionParametersGroup.User.Get(connectionParametersGroup);
                string password = ConnectionParametersGroup.Password.Get(connectionParametersGroup);
                // The proxy id is read only for "Proxy" connections and is empty for any other
                // type.
                string proxyId = connParamDefinition.TypeId == "Proxy" ? ConnectionProperties.ProxyId.Get(connParamDefinition) : "";
                if (connParamDefinition.TypeId == "Proxy")
                {
                    // Proxy connections need this extended login, which carries the proxy id,
                    // before the info query; direct connections skip it.
                    client.LoginExtended(slave, user, password, proxyId);
                }
                PlcBasicInfo plcInfo = client.GetBasicInfoSimple(slave, -1L, user, password);
                if (connParamDefinition.TypeId == "Proxy")
                {
                    // The proxy path ends by logging the slave out and returns without calling
                    // Disconnect. Every other connection type falls through to Disconnect.
                    client.Logout(slave);
                    return plcInfo;
                }
                client.Disconnect();
                return plcInfo;
            }
            return null;
        }

        [Task("RALROVO.SharkPLC.IDE.Definitions.UploadImageCheck", "RALROVO.SharkPLC.IDE.Definitions.UploadController")]
        private static void UploadImageCheckImpl(UploadTaskParameters param)
        {
            // The phase is announced even when an earlier step has already failed, so the log
            // shows that this step was reached.
            DeployTask.EmitPhase(param.Device, GT._("Checking target controller"));
            if (param.ContainsError)
            {
                return;
            }
            // This flag starts true, so a device with no hardware capabilities counts as not
            // attached. Only a parsed platform id equal to the project's targeted platform clears
            // it.
            bool notAttachedController = true;
            bool partialAttachController = false;
            ControllerHwCapabilities hwCaps = ControllerProperties.HwCapabilities.Get(param.Device);
            if (hwCaps != null)
            {
                PlatformId targetedPlatform = ControllerProperties_Configuration.PlatformId.Get(param.Device);
                // "Unknown" is used when the capability key is absent. The string is then parsed
                // by name into a PlatformId.
                string attachedPlatform = hwCaps.TryGetValue<string>("capabilities.platform.platformid", "Unknown");
                if ((PlatformId)Enum.Parse(typeof(PlatformId), attachedPlatform) == targetedPlatform)
                {
                    notAttachedController = false;
                }
                // Capabilities that exist but were not verified are reported as a partial
                // attachment rather than a missing one.
                if (!hwCaps.Verified)
                {
                    partialAttachController = true;
                }
                // Only capability versions up to 1 are accepted; anything newer is an error.
                if (hwCaps.Version > 1)
                {
                    DeployTask.EmitError(param.Device, null, Strings.UnsupportedVersionHwCaps);
                    param.ContainsError = true;
                }
            }
            if (notAttachedController)
            {
                DeployTask.EmitError(param.Device, null, Strings.NotAttachedController);
                param.ContainsError = true;
            }
            if (partialAttachController)
            {
                DeployTask.EmitError(param.Device, null, Strings.PartialAttachController);
                param.ContainsError = true;
            }
            IControllerPlatform attachedPLC = PlatformsManager.Current.Get(param.Device);
            if (attachedPLC == null)
            {
                DeployTask.EmitError(param.Device, null, Strings.UnknownPlatform);
                param.ContainsError = true;
            }
            // All offline checks above report before this return, so the user sees every problem
            // at once. The controller is contacted only when none of them failed.
            if (param.ContainsError)
            {
                return;
            }
            try
            {
                PlcBasicInfo info = GetBasicInfoForController(param.Device);
                if (info == null)
                {
                    // A failed Connect is turned into an SscpErrorException with FailedToConnect.
                    // That code is neither Timeout nor WrongLogin, so it reaches the catch block's
                    // default message.
                    throw new SscpErrorException(ErrorCodes.FailedToConnect);
                }
                long serialNumber = ControllerProperties_Configuration.HwIdentifier.Get(param.Device);
                // X16 prints 16 zero-padded hex digits; for example, a serial number of 0x1A2B
                // prints as 0000000000001A2B.
                DeployTask.EmitPhase(param.Device, SH.Format(GT._("S/N(project): {0:X16}, S/N(PLC): {1:X16}"), serialNumber, info.SerialNumber));
                // A serial mismatch is an error but does not stop the platform and runtime checks
                // below, so all differences are reported together.
                if (serialNumber != info.SerialNumber)
                {
                    DeployTask.EmitError(param.Device, null, GT._("Serial number of target controller does not match the serial number in project"));
                    param.ContainsError = true;
                }
                if (attachedPLC != null)
                {
                    if (!attachedPLC.Match(info))
                    {
                        DeployTask.EmitError(param.Device, null, GT._("Target controller does not match the controller attached in project"));
                        param.ContainsError = true;
                    }
                    if (attachedPLC.DefaultRuntimeVersion != null)
                    {
                        string message = "";
                        // A non-empty message returned by ValidateVersion replaces the default
                        // text in every case below.
                        RtVersionValidationResult result = attachedPLC.DefaultRuntimeVersion.ValidateVersion(info, out message);
                        // TooOld, Unsupported and FirmwareTooOld set the error flag. Obsolete and
                        // FirmwareObsolete only warn, and any other result adds nothing.
                        switch (result)
                        {
                        case RtVersionValidationResult.TooOld:
                            {
                                string errorText = message != "" ? message : Strings.RuntimeOld;
                                DeployTask.EmitError(param.Device, null, errorText);
                                param.ContainsError = true;
                                break;
                            }
                        case RtVersionValidationResult.Obsolete:
                            {
                                string errorText = message != "" ? message : Strings.RuntimeObsolete;
                                DeployTask.EmitWarning(param.Device, null, errorText);
                                break;
                            }
                        case RtVersionValidationResult.Unsupported:
                            {
                                string errorText = message != "" ? message : Strings.RuntimeUnsupported;
                                DeployTask.EmitError(param.Device, null, errorText);
                                param.ContainsError = true;
                                break;
                            }
                        case RtVersionValidationResult.FirmwareTooOld:
                            {
                                string errorText = message != "" ? message : Strings.FirmwareOld;
                                DeployTask.EmitError(param.Device, null, errorText);
                                param.ContainsError = true;
                                break;
                            }
                        case RtVersionValidationResult.FirmwareObsolete:
                            {
                                string errorText = message != "" ? message : Strings.FirmwareObsolete;
                                DeployTask.EmitWarning(param.Device, null, errorText);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // When the platform has no default runtime version the version cannot be
                        // judged, so this is only a warning.
                        DeployTask.EmitWarning(param.Device, null, Strings.RuntimeUnknown);
                    }
                }
                // The result becomes Error if any check in this method, or an earlier upload step,
                // set ContainsError; warnings alone still give Success.
                TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Error : TaskOperationResult.Success;
            }
            catch (SscpErrorException ex)
            {
                // Timeout and WrongLogin get specific messages, and any other SSCP error code
                // shows the exception message. Exceptions of other types are not caught here.
                switch (ex.ErrorCode)
                {
                case ErrorCodes.Timeout:
                    DeployTask.EmitError(param.Device, null, GT._("Target controller does not respond"));
                    break;
                case ErrorCodes.WrongLogin:
                    DeployTask.EmitError(param.Device, null, GT._("Target controller rejected supplied credentials"));
                    break;
                default:
                    DeployTask.EmitError(param.Device, null, GT._("Failed to check target controller - {0}"), ex.Message);
                    break;
                }
                param.ContainsError = true;
                TaskInstance.Current.OperationResult = TaskOperationResult.Error;
            }
        }
    }
}
