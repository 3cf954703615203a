/*
 * Reads the terminals present on a PLC channel and matches each one against the device the project
 * assigns to the same bus position. DetectTerminalsImpl runs as a task under the bundle key. It
 * first collects the channel's non-virtual kbus devices keyed by position. It then logs in and
 * sends a driver command with the extended code, falling back to the legacy code if that command
 * is not accepted. The matching decoder parses the reply, and both decoders append to a shared
 * module list and OR every module's IncorrectAssignment into one shared flag. The results are
 * written back into the DetectTerminalsResult passed in, and the returned error code decides the
 * task outcome.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DetectTerminals
    {
        const string DetectTerminalsTaskGroup = "RALROVO.SharkPLC.IDE.Definitions.Task.Kbus";

        /// <summary>
        /// Resolves to the group name plus ".DetectTerminals". It serves both as the bundle
        /// identifier and as the key in the Task attribute on DetectTerminalsImpl.
        /// </summary>
        public const string DetectTerminalsBundleKey =
            DetectTerminalsTaskGroup + "." + nameof(DetectTerminals);

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DetectTerminalsResult>>
            Bundle = new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DetectTerminalsResult>>(DetectTerminalsBundleKey, DetectTerminalsBundleKey);

        /// <summary>
        /// Decodes the legacy reply. Byte 0 holds the terminal count, followed by 10 bytes per
        /// terminal: big-endian type id, input offset, input size, output offset and output size.
        /// It returns true for any reply longer than one byte, even if no terminal is decoded.
        /// </summary>
        static bool DetectTerminalsObsolete(byte[] receivedResponse, List<KbusTerminals> modules, Dictionary<uint, KbusType> devicesOnPlc, ref bool incorrectMapping)
        {
            if (receivedResponse != null)
            {
                if (receivedResponse.Length > 1)
                {
                    byte count = receivedResponse[0];
                    int index = 1;
                    // The loop stops either at the announced count or when the index reaches the
                    // end of the reply, but only between records.
                    for (int i = 0; i < count && index < receivedResponse.Length; i++)
                    {
                        KbusTerminals module = new KbusTerminals();

                        // Positions are 1-based and follow reply order, so the third record gets
                        // position 3. This matches the keys of devicesOnPlc.
                        module.Position = (uint)i + 1;
                        // Each field is big-endian. For example, bytes 0x01 and 0x2C give (1 << 8)
                        // | 44 = 300.
                        module.Type.TypeId = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.Inputs.Offset = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.Inputs.Size = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.Outputs.Offset = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.Outputs.Size = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        // Null when the project has no non-virtual kbus device at this position.
                        module.TypeAssignedInProject = devicesOnPlc.ContainsKey(module.Position) ? devicesOnPlc[module.Position] : null;
                        incorrectMapping |= module.IncorrectAssignment;
                        modules.Add(module);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes the extended reply. It starts with a two-byte big-endian data version, and only
        /// version 1 is parsed. Then comes a count byte and 19 bytes per terminal: type id 2,
        /// series 1, variant 1, extended variant 4, hardware version 2, software version 2, channel
        /// count 1, diagnostics 1, datatype 1, input size 2, output size 2. Other versions return
        /// false without adding any modules.
        /// </summary>
        static bool DetectTerminalsExt(byte[] receivedResponse, List<KbusTerminals> modules, Dictionary<uint, KbusType> devicesOnPlc, ref bool incorrectMapping)
        {
            if (receivedResponse != null && receivedResponse.Length >= 2)
            {
                int index = 0;
                int dataVersion = (receivedResponse[index++] << 8) | receivedResponse[index++];
                if (dataVersion == 1)
                {
                    byte count = receivedResponse[index++];
                    for (int i = 0; i < count && index < receivedResponse.Length; i++)
                    {
                        KbusTerminals module = new KbusTerminals();

                        module.Position = (uint)i + 1;
                        module.Type.TypeId = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.Type.Series = (KbusSeries)receivedResponse[index++];
                        module.Type.Variant = receivedResponse[index++];
                        // Four bytes assembled big-endian. For example, 00 00 01 02 gives 258.
                        module.Type.VariantExtended = (uint)((receivedResponse[index++] << 24) | (receivedResponse[index++] << 16) | (receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.HwVersion = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.SwVersion = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.ChannelCount = receivedResponse[index++];
                        module.Diagnostics = (KbusDiagnostics)receivedResponse[index++];
                        module.Datatype = receivedResponse[index++];
                        module.Inputs.Size = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.Outputs.Size = (ushort)((receivedResponse[index++] << 8) | receivedResponse[index++]);
                        module.TypeAssignedInProject = devicesOnPlc.ContainsKey(module.Position) ? devicesOnPlc[module.Position] : null;
                        incorrectMapping |= module.IncorrectAssignment;
                        modules.Add(module);
                    }

                    return true;
                }
            }

            return false;
        }

        [Task(DetectTerminalsBundleKey)]
        static ErrorCodes DetectTerminalsImpl(DetectTerminalsResult param)
        {
            TaskInstance.Current.OperationStatus = GT._("Detecting");
            TaskInstance.Current.CompletionStatus = 0d;

            ErrorCodes error = 0;
            // A default token can never be cancelled, so the driver commands run without
            // cancellation.
            CancellationToken cancellationToken = new CancellationToken();
            // Keyed by PositionOnBus. When two project devices share a position, only the first
            // one in child order is kept, and virtual devices are left out.
            Dictionary<uint, KbusType> devicesOnPlc = new Dictionary<uint, KbusType>();
            foreach (var device in param.ItemChannel.Children)
            {
                if (device is Item && device.IsItem("device"))
                {
                    var item = (Item)device;
                    DeviceParameters parameters = SolutionModel.DeviceProperties.DeviceParameters.Get(item);
                    if (parameters is KbusDeviceParameters)
                    {
                        KbusDeviceParameters kbusDeviceParameters = (KbusDeviceParameters)parameters;
                        if (KbusDeviceParameters.DeviceTypeProperty.Get(kbusDeviceParameters) != KbusDeviceType.Virtual)
                        {
                            uint position = KbusDeviceParameters.PositionOnBusProperty.Get(kbusDeviceParameters);
                            if (!devicesOnPlc.ContainsKey(position))
                            {
                                KbusType type = new KbusType();
                                type.TypeId = KbusDeviceParameters.DeviceTypeIdProperty.Get(kbusDeviceParameters);
                                type.Series = KbusDeviceParameters.DeviceSeriesProperty.Get(kbusDeviceParameters);
                                type.Variant = KbusDeviceParameters.DeviceVariant2Property.Get(kbusDeviceParameters);
                                type.VariantExtended = KbusDeviceParameters.DeviceVariantProperty.Get(kbusDeviceParameters);

                                devicesOnPlc.Add(position, type);
                            }
                        }
                    }
                }
            }

            try
            {
                byte clientID = 0;

                // clientID comes from the login and is used for every command and for the logout.
                // The inner finally always disconnects the client.
                SharkClient<byte> client = SolutionModel.ConnectionParametersGroup.CreateClientAndLogin(param.ItemController, out clientID);

                try
                {
                    uint channelId = SolutionModel.HwChannelIdGenerators.Current.Get(param.ItemChannel).ChannelId(param.Endpoint);

                    List<KbusTerminals> modules = new List<KbusTerminals>();
                    // Only byte 0 is ever set, so the remaining five bytes stay zero.
                    byte[] sendCommand = new byte[6];
                    byte[] receivedResponse;

                    bool incorrectMapping = false;

                    // Two attempts: pass 0 sends code 4, whose reply DetectTerminalsExt decodes,
                    // and pass 1 sends code 1, decoded by DetectTerminalsObsolete.
                    for (int i = 0; i < 2; i++)
                    {
                        sendCommand[0] = (i == 0) ? (byte)4 : (byte)1;

                        try
                        {
                            TaskInstance.Current.CompletionStatus = 0d;
                            if (client.DriverCommand(clientID, channelId, sendCommand, out receivedResponse, cancellationToken))
                            {
                                switch (i)
                                {
                                    case 0:
                                        if (DetectTerminalsExt(receivedResponse, modules, devicesOnPlc, ref incorrectMapping))
                                            error = ErrorCodes.NoError;
                                        break;
                                    case 1:
                                        if (DetectTerminalsObsolete(receivedResponse, modules, devicesOnPlc, ref incorrectMapping))
                                            error = ErrorCodes.NoError;
                                        break;
                                }
                                // Leaves the loop after the first command that DriverCommand
                                // accepts, whether or not its reply decoded. A false return, or a
                                // caught SscpErrorException, moves on to the next pass.
                                break;
                            }
                        }
                        catch (SscpErrorException e)
                        {
                            // UnknownDriverCommand resets error to NoError, and WrongParameter
                            // leaves error unchanged. Any other code marks the task failed and
                            // stores that code. In every case the loop continues, so a later
                            // successful decode sets NoError again.
                            switch (e.ErrorCode)
                            {
                                case ErrorCodes.UnknownDriverCommand:
                                    error = ErrorCodes.NoError;
                                    break;
                                case ErrorCodes.WrongParameter:
                                    break;
                                default:
                                    TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
                                    TaskInstance.Current.CompletionStatus = 100d;
                                    error = e.ErrorCode;
                                    break;
                            }
                        }
                    }

                    // These results are stored even when no terminal was decoded, in which case
                    // the list is empty.
                    param.IncorrectMapping = incorrectMapping;
                    param.DetectedTerminals = modules;
                    // Logout runs only on this normal path; if an exception is thrown first, only
                    // the finally's Disconnect runs.
                    client.Logout(clientID);

                    if (modules.Count > 0)
                    {
                        // True only when every terminal reports type id 0. For example, three
                        // terminals all with id 0 give 3 == 3, which is true. One non-zero id
                        // makes it false, and an empty list gives false.
                        param.KbusMalfunction = modules.Count(x => x.Type.TypeId == 0) == modules.Count;
                    }
                    else
                    {
                        param.KbusMalfunction = false;
                    }
                }
                finally
                {
                    client.Disconnect();
                }
            }
            catch (SscpErrorException e)
            {
                // Catches protocol errors from the login, the channel-id lookup, the logout or the
                // commands themselves that escape the per-pass handling, and returns their code.
                error = e.ErrorCode;
                TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
                TaskInstance.Current.CompletionStatus = 100d;
            }
            catch (Exception)
            {
                error = ErrorCodes.InternalError;
                TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
                TaskInstance.Current.CompletionStatus = 100d;
            }

            // Success and full completion are set only when error ends as NoError. Otherwise any
            // completion set earlier stays as it was.
            if (error == ErrorCodes.NoError)
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Success;
                TaskInstance.Current.CompletionStatus = 100d;
            }
            return error;
        }
    }
}
