/*
 * Assigns a new bus address to the device with a given serial number on a controller channel.
 * SetSmaNetDeviceAddress connects and logs in with the controller's connection parameters, sends
 * one seven-byte driver command, logs out and disconnects. It then reports the outcome through the
 * current task's status, result and completion fields. Success depends only on DriverCommand
 * returning true, and the reply bytes are never read.
 */
using System;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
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
    public static class SetDeviceAddressTask
    {
        public const string SetDeviceAddressBundleKey = @"RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.SetDeviceAddress";

        [Task(SetDeviceAddressBundleKey)]
        private static ErrorCodes SetSmaNetDeviceAddress(SetSmaNetDeviceAddressResult param)
        {
            TaskInstance.Current.OperationStatus = GT._("Setting device address");
            TaskInstance.Current.CompletionStatus = 0;

            // Stays Unknown until DriverCommand returns true. A channel without an Item parent
            // returns Unknown at once and leaves the status fields as set above.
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

                    var targetNameHash = RealTimeChannelDeployHelper.GetStringFNV1Hash32(ItemProperties.NameProperty.Get(param.Channel));

                    // Command byte, the serial number as four big-endian bytes, then the new
                    // address as two big-endian bytes. In an unchecked context each byte cast
                    // keeps the low eight bits, so serial 0x12345678 and address 0x0102 give {
                    // cmd, 0x12, 0x34, 0x56, 0x78, 0x01, 0x02 }.
                    var sendBuff = new byte[]
                    {
                        (byte) SmaNetDriverCommand.SetAddress,
                        (byte) (param.SerialNumber >> 24),
                        (byte) (param.SerialNumber >> 16),
                        (byte) (param.SerialNumber >> 8),
                        (byte) (param.SerialNumber & 0xff),
                        (byte) (param.Address >> 8),
                        (byte) (param.Address)
                    };
                    try
                    {
                        byte[] response;
                        // No cancellation token is passed. An SscpErrorException from the command
                        // is caught just below, so Logout still runs.
                        if (client.DriverCommand(slaveAddress, targetNameHash, sendBuff, out response, System.Threading.CancellationToken.None))
                        {
                            result = ErrorCodes.NoError;
                        }
                    }
                    catch (SscpErrorException e)
                    {
                        result = e.ErrorCode;
                    }

                    client.Logout(slaveAddress);
                }
                finally
                {
                    client.Disconnect();
                }
            }
            catch (SscpErrorException ex)
            {
                // The exception text replaces the default message shown as the final status.
                result = ex.ErrorCode;
                message = ex.Message;
            }
            catch (Exception ex)
            {
                result = ErrorCodes.Unknown;
                message = ex.Message;
            }

            // The status shows the default message on success or the error text otherwise, and any
            // code other than NoError marks the task as failed.
            TaskInstance.Current.OperationStatus = message;
            TaskInstance.Current.OperationResult =
                result == ErrorCodes.NoError ? TaskOperationResult.Succeded : TaskOperationResult.Failed;

            TaskInstance.Current.CompletionStatus = 100;

            return result;
        }

        [TaskBundle] public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<SetSmaNetDeviceAddressResult>> Bundle =
            new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<SetSmaNetDeviceAddressResult>>(
                    SetDeviceAddressBundleKey, SetDeviceAddressBundleKey);
    }
}
