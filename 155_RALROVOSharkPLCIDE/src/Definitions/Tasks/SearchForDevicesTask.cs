/*
 * Runs a device search on a controller channel and fills the DetectSmaNetDeviceResult passed in
 * with the devices found. SearchForDevices connects and logs in with the controller's connection
 * parameters, then sends a five-byte search command. It decodes the reply as back-to-back 14-byte
 * device records and names each one through the supplied IDeviceNamingGenerator. The parent
 * bundle's cancellation token can stop the command, progress events drive the task's completion
 * status, and the final status text is either the default message or the text of the exception
 * that ended the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Impl;
using RALROVO.SharkPLC.IDE.Impl.Providers;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Services;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Service;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Protocols;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class SearchForDevicesTask
    {
        public const string SearchForDevicesBundleKey = @"RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.SearchForDevices";

        [Task(SearchForDevicesBundleKey)]
        private static ErrorCodes SearchForDevices(DetectSmaNetDeviceResult param,
            IDeviceNamingGenerator deviceNamingGenerator)
        {
            // The bundle parameters supply the cancellation token passed to DriverCommand below.
            var taskParameters = TaskInstance.Current.ParentBundle.Parameters;

            TaskInstance.Current.OperationStatus = GT._("Search in progress");
            TaskInstance.Current.CompletionStatus = 0;

            // Starts as Unknown and becomes NoError only after a non-empty reply has been decoded,
            // so a false return or an empty reply counts as failure. A channel without an Item
            // parent also returns Unknown, before any final status is set.
            var result = ErrorCodes.Unknown;
            var message = GT._("Operation finished");

            var controller = param.Channel.Parent as Item;
            if (controller == null)
                return result;

            var connectionParameters = ControllerProperties.ConnectionParamsGroup.Get(controller);

            var user = ConnectionParametersGroup.User.Get(connectionParameters);
            var password = ConnectionParametersGroup.Password.Get(connectionParameters);
            var slaveAddress = ConnectionParametersGroup.SlaveAddress.Get(connectionParameters);
            var connectionParametersDefinition =
                ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionParameters);

            var connId = connectionParametersDefinition.TypeId == @"Proxy"
                ? ConnectionProperties.ProxyId.Get(connectionParametersDefinition)
                : "";

            var client = ConnectionParametersGroup.ClientInstance.Get(connectionParameters);

            try
            {
                client.Connect(ConnectionParametersGroup.ConnectionParameters.Get(connectionParameters));
                try
                {
                    client.LoginExtended(slaveAddress, user, password, connId);

                    var targetNameHash =
                        RealTimeChannelDeployHelper.GetStringFNV1Hash32(ItemProperties.NameProperty.Get(param.Channel));

                    // Search command: command byte, detection type, expected device count as two
                    // big-endian bytes, then 1 to readdress or 0 not to. A count of 300 gives
                    // 0x01, 0x2C.
                    var sendBuff = new byte[]
                    {
                        (byte) SmaNetDriverCommand.SearchDevices,
                        (byte) param.DetectionType,
                        (byte) ((param.ExpectedDeviceCount >> 8) & 0xff),
                        (byte) (param.ExpectedDeviceCount & 0xff),
                        (byte) (param.Readdress ? 1 : 0)
                    };
                    try
                    {
                        client.OperationProgress += tcpClient_OperationProgress;
                        byte[] response;
                        if (client.DriverCommand(slaveAddress, targetNameHash, sendBuff, out response, taskParameters.CancellationToken)
                            && (response != null)
                            && (response.Length > 0))
                        {
                            var i = 0;

                            var devices = new List<DetectedSmaNetDevice>();

                            // Each record is 2 address bytes and 4 serial bytes, both big-endian,
                            // followed by 8 ASCII type bytes with NULs trimmed. A reply whose
                            // length is not a multiple of 14 throws on its last partial record and
                            // ends as Unknown.
                            while (i < response.Length)
                            {
                                var newDevice = new DetectedSmaNetDevice();

                                newDevice.Address = (ushort) ((response[i++] << 8) + response[i++]);
                                newDevice.SerialNumber =
                                    (uint) ((response[i++] << 24) + (response[i++] << 16) + (response[i++] << 8) +
                                            response[i++]);
                                newDevice.DeviceType = Encoding.ASCII.GetString(response, i, 8).Trim('\0');
                                i += 8;

                                // The generator receives the decoded type and serial number, and
                                // its result becomes the device's name.
                                newDevice.Name = deviceNamingGenerator.GetDeviceName(newDevice.DeviceType,
                                    newDevice.SerialNumber);

                                devices.Add(newDevice);
                            }

                            // Assigned only when the whole reply has been decoded; on failure
                            // Devices keeps whatever value it had.
                            param.Devices = devices.ToArray();

                            result = ErrorCodes.NoError;
                        }
                    }
                    catch (SscpErrorException e)
                    {
                        result = e.ErrorCode;
                    }

                    // Runs after success or a caught SscpErrorException; other exceptions skip it,
                    // and the finally block still disconnects.
                    client.Logout(slaveAddress);
                }
                finally
                {
                    client.Disconnect();
                }
            }
            catch (SscpErrorException ex)
            {
                // The exception text replaces the default message and becomes the task's final
                // status.
                result = ex.ErrorCode;
                message = ex.Message;
            }
            catch (Exception ex)
            {
                result = ErrorCodes.Unknown;
                message = ex.Message;
            }

            TaskInstance.Current.OperationStatus = message;
            TaskInstance.Current.OperationResult =
                result == ErrorCodes.NoError ? TaskOperationResult.Succeded : TaskOperationResult.Failed;

            TaskInstance.Current.CompletionStatus = 100;

            return result;
        }

        private static void tcpClient_OperationProgress(object sender, double percent, object userData)
        {
            TaskInstance.Current.CompletionStatus = percent;
        }

        [TaskBundle] public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DetectSmaNetDeviceResult, IDeviceNamingGenerator>> Bundle =
            new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DetectSmaNetDeviceResult, IDeviceNamingGenerator>>(
                    SearchForDevicesBundleKey, SearchForDevicesBundleKey);
    }
}
