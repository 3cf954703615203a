/*
 * Asks one device on a controller channel for its description and variable list, and stores what
 * it decodes in the CreateSmaNetDeviceResult passed in. ProcessDevice takes user, password, slave
 * address and client from the controller's connection parameters. It connects, logs in, sends a
 * five-byte driver command carrying the serial number, then logs out and disconnects. The reply is
 * read with one running index, first a fixed header and then variable records whose length depends
 * on each record's signal type. Client progress events drive the task's completion status, and the
 * returned error code sets the task's operation result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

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
    public static class ProcessDeviceTask
    {
        /// <summary>
        /// The same key is given to the Task attribute on the method and to both arguments of the
        /// bundle constructor below.
        /// </summary>
        public const string ProcessDeviceBundleKey = @"RALROVO.SharkPLC.IDE.Definitions.Task.SmaNet.ProcessDevice";

        [Task(ProcessDeviceBundleKey)]
        private static ErrorCodes ProcessDevice(CreateSmaNetDeviceResult param)
        {
            TaskInstance.Current.OperationStatus = GT._("Retrieving device info");
            TaskInstance.Current.CompletionStatus = 0;

            var result = ErrorCodes.NoError;
            var message = GT._("Operation finished");

            // Reset before talking to the device, so a failed or empty reply leaves the translated
            // "unknown" type and a null variable list.
            param.DeviceType = GT._("unknown");
            param.AvailableVariables = null;

            // A channel whose parent is not an Item returns NoError at once, without setting the
            // task's final status, result or completion.
            var controller = param.ItemChannel.Parent as Item;
            if (controller == null)
                return result;

            var connectionParameters = ControllerProperties.ConnectionParamsGroup.Get(controller);

            var user = ConnectionParametersGroup.User.Get(connectionParameters);
            var password = ConnectionParametersGroup.Password.Get(connectionParameters);
            var slaveAddress = ConnectionParametersGroup.SlaveAddress.Get(connectionParameters);
            var connectionParametersDefinition =
                ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionParameters);

            // The proxy id becomes the connection id only when the definition's TypeId is exactly
            // "Proxy"; any other type logs in with an empty string.
            var connId = connectionParametersDefinition.TypeId == @"Proxy"
                ? ConnectionProperties.ProxyId.Get(connectionParametersDefinition)
                : "";

            var client = ConnectionParametersGroup.ClientInstance.Get(connectionParameters);

            // Exceptions from Connect reach the outer catches: an SscpErrorException keeps its own
            // code and any other exception becomes Unknown.
            try
            {
                client.Connect(ConnectionParametersGroup.ConnectionParameters.Get(connectionParameters));
                // Once Connect has returned, the finally block disconnects whether login, the
                // command or logout succeed or throw.
                try
                {
                    client.LoginExtended(slaveAddress, user, password, connId);

                    // FNV-1 32-bit hash of the channel item's name, sent to DriverCommand together
                    // with the slave address.
                    var targetNameHash =
                        RealTimeChannelDeployHelper.GetStringFNV1Hash32(ItemProperties.NameProperty.Get(param
                            .ItemChannel));

                    // Command byte, then the serial number with its most significant byte first;
                    // for example 0x12345678 gives { cmd, 0x12, 0x34, 0x56, 0x78 }.
                    var sendBuff = new byte[5];
                    sendBuff[0] = (byte) SmaNetDriverCommand.ProcessDevice;
                    sendBuff[1] = (byte) ((param.SerialNumber >> 24) & 0xff);
                    sendBuff[2] = (byte) ((param.SerialNumber >> 16) & 0xff);
                    sendBuff[3] = (byte) ((param.SerialNumber >> 8) & 0xff);
                    sendBuff[4] = (byte) (param.SerialNumber & 0xff);

                    client.OperationProgress += tcpClient_OperationProgress;

                    // An SscpErrorException from the command or from parsing is caught here, so
                    // Logout still runs before the connection closes.
                    try
                    {
                        byte[] response;
                        // No cancellation token is passed, so this command cannot be cancelled
                        // from the task. A false return, a null reply or an empty reply keeps the
                        // defaults set above, and result stays NoError.
                        if (client.DriverCommand(slaveAddress, targetNameHash, sendBuff, out response, System.Threading.CancellationToken.None)
                            && (response != null)
                            && (response.Length > 0))
                        {
                            var variables = new List<SmaNetVariableModel>();

                            var i = 0;

                            // The header is 14 bytes: two big-endian address bytes, four
                            // big-endian serial bytes, then eight ASCII type bytes with NULs
                            // trimmed. C# evaluates operands left to right, so the i++ reads go in
                            // byte order; 0x01, 0x02 gives address 258. The serial number in param
                            // is replaced by the one the device reports.
                            param.Address = (ushort) ((response[i++] << 8) + response[i++]);
                            param.SerialNumber =
                                (uint) ((response[i++] << 24) + (response[i++] << 16) + (response[i++] << 8) +
                                        response[i++]);
                            param.DeviceType = Encoding.ASCII.GetString(response, i, 8).Trim('\0');
                            i += 8;

                            // Every byte left after the header is read as back-to-back variable
                            // records. A record cut short throws when an index or a string read
                            // passes the end of the reply. That exception skips Logout and ends as
                            // Unknown in the outer catch.
                            while (i < response.Length)
                            {
                                // Each record starts with four single bytes: channel index, signal
                                // type, signal group and data type. The last three are cast
                                // straight to their enums.
                                var variable = new SmaNetVariableModel
                                {
                                    ChannelIndex = response[i++],
                                    SignalType = (SmaNetVariableSignalType) response[i++],
                                    SignalGroup = (SmaNetVariableSignalGroup) response[i++],
                                    DataType = (SmaNetVariableDataType) response[i++]
                                };
                                // The fifth byte is kept as the array length only when DataType is
                                // Array, and 0 is stored otherwise. The increment below steps past
                                // it in both cases.
                                variable.ArrayLength = (ushort) ((variable.DataType == SmaNetVariableDataType.Array)
                                    ? response[i]
                                    : 0x00);

                                i++;


                                // ne zanimajo podatki modbus address za unregistered variable, ampak se vedno so notri v telegramu
                                i += 2;

                                variable.ChannelName =
                                    Encoding.ASCII.GetString(response, i, 16).Trim('\0', ' ');
                                i += 16;

                                // What follows the 16-byte name depends on the signal type. Analog
                                // adds an 8-byte unit and two floats, Digital two 16-byte texts,
                                // Counter an 8-byte unit and one float, and Status a
                                // length-prefixed block. Any other value adds nothing, so the next
                                // record starts right after the name.
                                switch (variable.SignalType)
                                {
                                    case SmaNetVariableSignalType.Analog:
                                        variable.Unit = Encoding.ASCII.GetString(response, i, 8).Trim('\0', ' ');
                                        i += 8;
                                        // With the Parameter flag set in SignalGroup, the two
                                        // floats are the parameter's low and high values;
                                        // otherwise they are K and Q. BitConverter reads them in
                                        // the host's byte order.
                                        if ((variable.SignalGroup & SmaNetVariableSignalGroup.Parameter) ==
                                            SmaNetVariableSignalGroup.Parameter)
                                        {
                                            variable.ParamLoVal = BitConverter.ToSingle(response, i);
                                            i += 4;
                                            variable.ParamHiVal = BitConverter.ToSingle(response, i);
                                            i += 4;
                                        }
                                        else
                                        {
                                            variable.K = BitConverter.ToSingle(response, i);
                                            i += 4;
                                            variable.Q = BitConverter.ToSingle(response, i);
                                            i += 4;

                                        }

                                        break;
                                    case SmaNetVariableSignalType.Digital:
                                        variable.LoText =
                                            Encoding.ASCII.GetString(response, i, 16).Trim('\0', ' ');
                                        i += 16;
                                        variable.HiText =
                                            Encoding.ASCII.GetString(response, i, 16).Trim('\0', ' ');
                                        i += 16;
                                        break;
                                    case SmaNetVariableSignalType.Counter:
                                        variable.Unit = Encoding.ASCII.GetString(response, i, 8).Trim('\0', ' ');
                                        i += 8;
                                        variable.K = BitConverter.ToSingle(response, i);
                                        i += 4;
                                        break;
                                    case SmaNetVariableSignalType.Status:
                                        // Unlike the header fields, this two-byte length is
                                        // little-endian: 0x05, 0x00 gives 5. The block holds
                                        // NUL-separated states; empty entries are dropped and
                                        // spaces are trimmed from each state.
                                        var length = (ushort) ((response[i + 1] << 8) + response[i]);
                                        i += 2;
                                        var txt = Encoding.ASCII.GetString(response, i, length);
                                        variable.StateList = txt
                                            .Split(new[] {'\0'}, StringSplitOptions.RemoveEmptyEntries)
                                            .Select(x => x.Trim(' '))
                                            .ToArray();
                                        i += length;
                                        break;
                                    // A signal type with both the Analog and Digital bits set has
                                    // no payload after the name.
                                    case SmaNetVariableSignalType.Analog | SmaNetVariableSignalType.Digital:
                                        break;
                                }

                                variables.Add(variable);
                            }

                            // Set only after the whole reply has been parsed; a failure part way
                            // leaves AvailableVariables null.
                            param.AvailableVariables = variables.ToArray();
                        }
                    }
                    catch (SscpErrorException e)
                    {
                        result = e.ErrorCode;
                    }

                    // Reached after a successful command or a caught SscpErrorException; any other
                    // exception skips Logout and goes straight to Disconnect.
                    client.Logout(slaveAddress);
                }
                finally
                {
                    client.Disconnect();
                }
            }
            catch (SscpErrorException ex)
            {
                result = ex.ErrorCode;
            }
            catch (Exception)
            {
                result = ErrorCodes.Unknown;
            }

            // The status text is cleared whatever happened, and any code other than NoError marks
            // the task as failed.
            TaskInstance.Current.OperationStatus = "";
            TaskInstance.Current.OperationResult =
                result == ErrorCodes.NoError ? TaskOperationResult.Succeded : TaskOperationResult.Failed;

            TaskInstance.Current.CompletionStatus = 100;

            return result;
        }

        /// <summary>
        /// Copies each percentage the client reports during the command into the current task's
        /// completion status.
        /// </summary>
        private static void tcpClient_OperationProgress(object sender, double percent, object userData)
        {
            TaskInstance.Current.CompletionStatus = percent;
        }

        /// <summary>
        /// Bundle registered under the same key; its Tuple type matches the single parameter of
        /// ProcessDevice.
        /// </summary>
        [TaskBundle] public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes,
                Tuple<CreateSmaNetDeviceResult>>
            Bundle =
                new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<CreateSmaNetDeviceResult>>(
                    ProcessDeviceBundleKey, ProcessDeviceBundleKey);
    }
}
