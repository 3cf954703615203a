/*
 * Connects to the controller that owns a channel item, logs in, and sends two driver commands over
 * that channel to one module. The first command sends a fixed request; the second reuses the same
 * buffer with three bytes changed to carry a baud-rate index and the new address. The channel's
 * name is hashed into the channel id that both commands use. Progress and outcome are written to
 * TaskInstance.Current. NoError is returned only when both commands report success, and
 * ConvertBaudRateToIndex supplies the baud-rate byte.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Caldelio;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks;

/// <summary>
/// Task that writes a new bus address and baud rate into an Caldelio module through the controller's
/// driver command channel.
/// </summary>
public static class CaldelioSetModuleAddressTask
{
    /// <summary>
    /// The same key names the bundle and marks the task method, which ties Bundle to
    /// CaldelioSetAddress.
    /// </summary>
    public const string CaldelioSetAddrressBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.CaldelioSetAddress";

    /// <summary>
    /// The tuple's four type arguments match CaldelioSetAddress's parameters in order: channel,
    /// module, new address and baud rate.
    /// </summary>
    [TaskBundle]
    public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<Item, CaldelioModule, byte, SerialPortBaudRates>>
        Bundle = new(CaldelioSetAddrressBundleKey, CaldelioSetAddrressBundleKey);

    [Task(CaldelioSetAddrressBundleKey)]
    private static ErrorCodes CaldelioSetAddress(Item channel, CaldelioModule module, byte newAddress, SerialPortBaudRates baudRate)
    {
        TaskInstance.Current.OperationStatus = GT._("Processing");
        TaskInstance.Current.CompletionStatus = 0;

        // If either DriverCommand returns false without throwing, the result keeps this value, so
        // the caller never sees NoError in that case.
        var result = ErrorCodes.NoDataDefinedByError;

        // The channel's parent is treated as the controller, and all login data comes from that
        // controller's connection parameter group.
        var plc = (Item)channel.Parent;
        var cancellationToken = CancellationToken.None;
        var paramsGroup = ControllerProperties.ConnectionParamsGroup.Get(plc);
        // When validation fails, its messages are emitted against the controller and the task
        // returns WrongParameter before any connection is opened.
        if (!ConnectionParametersGroup.ValidateConnectionParameters(paramsGroup,
                msg => ControllerCommonTasks.EmitError(plc, null, msg),
                msg => ControllerCommonTasks.EmitWarning(plc, null, msg)))
        {
            TaskInstance.Current.OperationResult = TaskOperationResult.Error;
            return ErrorCodes.WrongParameter;
        }

        var user = ConnectionParametersGroup.User.Get(paramsGroup);
        var pass = ConnectionParametersGroup.Password.Get(paramsGroup);
        byte slaveAddress = ConnectionParametersGroup.SlaveAddress.Get(paramsGroup);
        var connParams = ConnectionParametersGroup.ConnectionParametersDefinition.Get(paramsGroup);
        // A proxy id is read only for the "Proxy" connection type; otherwise LoginExtended gets an
        // empty string.
        var proxyId = connParams.TypeId == "Proxy" ? ConnectionProperties.ProxyId.Get(connParams) : "";
        var client = ConnectionParametersGroup.ClientInstance.Get(paramsGroup);
        try
        {
            client.Connect(ConnectionParametersGroup.ConnectionParameters.Get(paramsGroup));
            // The finally block runs Disconnect once Connect has succeeded, even when login or a
            // command throws; the exception then reaches the outer catches.
            try
            {
                client.LoginExtended(slaveAddress, user, pass, proxyId);

                // The channel id is the 32-bit FNV-1 hash of the channel item's name, so renaming
                // the channel changes the id sent with each command.
                var channelId = RealTimeChannelDeployHelper.GetStringFNV1Hash32(ItemProperties.NameProperty.Get(channel));

                byte[] request = { 0x03, //Caldelio_DriverCmd - parametry
                                    module.Address, //selected module
                                    0x00, 0x02, //index - konfiguracni rozhrani
                                    0x00, 0x01, //count - 1 non-conf block (NCB)
                                    0x00, 0x01}; //SARdis & secur & ID

                try
                {
                    // The first response is not inspected; only the command's success decides
                    // whether the second command is sent.
                    if (client.DriverCommand(slaveAddress, channelId, request, out var response, cancellationToken))
                    {
                        byte remoteBaudRateIndex = ConvertBaudRateToIndex(baudRate);
                        // Zero is what ConvertBaudRateToIndex returns for any unlisted rate. This
                        // plain Exception skips Logout, passes through Disconnect, and ends in the
                        // general catch, which shows its message as the status.
                        if (remoteBaudRateIndex == 0)
                        {
                            throw new Exception("Unsupported baud rate");
                        }

                        // Only bytes 3, 6 and 7 change, so the function byte, the module address
                        // and the other bytes from the first request are sent again unchanged.
                        request[3] = 0x03;  //index - smarmau (SettingsAMapAndRS485AddressCharacteristics)
                        request[6] = remoteBaudRateIndex;
                        request[7] = newAddress;
                        if (client.DriverCommand(slaveAddress, channelId, request, out response, cancellationToken))
                        {
                            result = ErrorCodes.NoError; // OK
                        }
                    }
                }
                catch (SscpErrorException ex)
                {
                    result = ex.ErrorCode;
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
            TaskInstance.Current.OperationStatus = ex.Message;
            TaskInstance.Current.OperationResult = TaskOperationResult.Error;
            TaskInstance.Current.CompletionStatus = 100;
        }
        catch (Exception e)
        {
            TaskInstance.Current.OperationStatus = e.Message;
            TaskInstance.Current.OperationResult = TaskOperationResult.Error;
            TaskInstance.Current.CompletionStatus = 100;
        }

        // Success status is set only after both commands succeeded; error paths have already set
        // their own status above.
        if (result == ErrorCodes.NoError)
        {
            TaskInstance.Current.OperationStatus = GT._("Setting successful");
            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
            TaskInstance.Current.CompletionStatus = 100;
        }

        return result;
    }

    /// <summary>
    /// Each listed rate maps to one step of a consecutive byte sequence, for example CBR_9600 gives
    /// 0x0d. Every other rate gives 0, which the caller rejects as unsupported.
    /// </summary>
    public static byte ConvertBaudRateToIndex(SerialPortBaudRates baudRate)
    {
        return baudRate switch
        {
            SerialPortBaudRates.CBR_1200 => 0x0a,
            SerialPortBaudRates.CBR_2400 => 0x0b,
            SerialPortBaudRates.CBR_4800 => 0x0c,
            SerialPortBaudRates.CBR_9600 => 0x0d,
            SerialPortBaudRates.CBR_19200 => 0x0e,
            SerialPortBaudRates.CBR_38400 => 0x0f,
            SerialPortBaudRates.CBR_57600 => 0x10,
            SerialPortBaudRates.CBR_115200 => 0x11,
            SerialPortBaudRates.CBR_230400 => 0x12,
            SerialPortBaudRates.CBR_460800 => 0x13,
            SerialPortBaudRates.CBR_500000 => 0x14,
            _ => (byte)0,
        };
    }

}
