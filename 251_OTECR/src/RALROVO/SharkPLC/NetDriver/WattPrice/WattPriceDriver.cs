/*
 * Serves read-only WattPrice variable groups from daily market price services. SetChannel accepts
 * only a TCP client channel and walks the driver section: each valid device gets a price service
 * and each read-only group gets a context keyed by device and group ID, with groups holding a
 * badly sized PriceInQH array recorded as unsupported. ReadGroup looks up the service, group state
 * and context in that order, fetches one cache item and copies scalar values and PriceInQH array
 * elements into serialization infos for the response frame. Stop clears all three maps, so reads
 * then fail until SetChannel runs again, and writing is not supported.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.WattPrice;
using RALROVO.SharkPLC.NetDriver.Shared;
using RALROVO.SharkPLC.NetDriver.BasicChannels;
using Microsoft.Extensions.Logging;
using Task = System.Threading.Tasks.Task;

namespace RALROVO.SharkPLC.NetDriver.WattPrice;

/// <summary>
/// Simple net driver for WattPrice communication.
/// </summary>
public class WattPriceDriver : INetDriver
{
    /// <summary>
    /// Element count a PriceInQH array must declare; a group declaring any other length is recorded
    /// as unsupported and every read of it fails.
    /// </summary>
    private const uint PRICE_IN_QUARTER_HOUR_ARRAY_LENGTH = 100;

    private readonly IntegrationDriverSection m_DriverSection;
    /// <summary>
    /// Supplies the logger factory at construction and the UTC timestamp put into each read
    /// response.
    /// </summary>
    private readonly INetServerSink m_ServerSink;

    /// <summary>
    /// Maps device ID to daily market service.
    /// </summary>
    private readonly Dictionary<ulong, IDailyMarketService> m_DeviceDailyMarketService;

    /// <summary>
    /// Maps device and group ID to read group context.
    /// </summary>
    private readonly Dictionary<ulong, GroupContext<WattPriceGroup, WattPriceVariable>> m_DeviceReadGroupContext;

    /// <summary>
    /// Combined device and group keys of groups that failed IsReadGroupSupported; ReadGroup checks
    /// this set before fetching any price data.
    /// </summary>
    private readonly HashSet<ulong> m_UnsupportedReadGroups;

    /// <summary>
    /// Assigned only at the end of a successful SetChannel, so ChannelId throws
    /// NullReferenceException before that.
    /// </summary>
    private NetReadWriteStreamChannel m_Channel = null!;

    /// <summary>
    /// Gets the logger.
    /// </summary>
    internal static ILogger? Logger { get; private set; }

    /// <summary>
    /// Gets Net driver channel.
    /// </summary>
    public uint ChannelId => m_Channel.ChannelId;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="driverSection"></param>
    /// <param name="serverSink"></param>
    public WattPriceDriver(IntegrationDriverSection driverSection, INetServerSink serverSink)
    {
        m_DriverSection = driverSection;
        m_ServerSink = serverSink;
        // The logger is static, so each new driver replaces it for every instance; it stays null
        // when the sink has no logger factory.
        Logger            = serverSink.LoggerFactory?.CreateLogger<WattPriceDriver>();
        m_DeviceDailyMarketService = new Dictionary<ulong, IDailyMarketService>();
        m_DeviceReadGroupContext   = new Dictionary<ulong, GroupContext<WattPriceGroup, WattPriceVariable>>();
        m_UnsupportedReadGroups    = new HashSet<ulong>();
    }

    /// <inheritdoc/>
    public void SetChannel(INetChannel channel)
    {
        if (channel is not NetReadWriteStreamChannel netChannel)
        {
            throw new ArgumentException("Channel must be a NetReadWriteStreamChannel");
        }

        // Contexts are built before the channel is stored, so a rejected channel type leaves
        // m_Channel unchanged.
        switch (channel)
        {
            case TcpClientChannel tcpChannel:
                CreateContextFromChannel(tcpChannel);
                break;
            default:
                throw new ArgumentException($"Invalid channel type {channel.GetType()?.Name}");
        }

        m_Channel = netChannel;
    }

    /// <inheritdoc/>
    public Task Stop()
    {
        m_DeviceDailyMarketService?.Clear();
        m_DeviceReadGroupContext?.Clear();
        m_UnsupportedReadGroups?.Clear();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Creates read group contexts from the given driver configuration.
    /// </summary>
    private void CreateContextFromChannel(TcpClientChannel tcpChannel)
    {
        // For each device: check the address type, create its price service, then register its
        // read-only groups; any invalid device or group is logged and skipped.
        foreach (var device in m_DriverSection.Devices)
        {
            if (device.DeviceAddress is not WattPriceDevice wpDevice)
            {
                Logger?.LogError("WattPrice: invalid device address type {0}, device ignored.",
                    device.DeviceAddress?.GetType().Name);
                continue;
            }

            // Null when the price API type has no matching service; the device then has no map
            // entry and ReadGroup answers RemoteDeviceNotAvailable for it.
            IDailyMarketService? dailyMarketService = InitializeDailyMarketService(wpDevice);
            if (dailyMarketService is null)
            {
                Logger?.LogError("WattPrice device {0}: price API type {1} is not supported, device ignored.",
                    wpDevice.DeviceId, wpDevice.PriceApiType);
                continue;
            }

            // The indexer replaces an earlier service if two devices share an ID.
            m_DeviceDailyMarketService[wpDevice.DeviceId] = dailyMarketService;

            foreach (var group in device.VariableGroups)
            {
                if (group.GroupAddress is not WattPriceGroup groupAddress)
                {
                    Logger?.LogError("WattPrice device {0}: invalid group address type {1}, group ignored.",
                        wpDevice.DeviceId,
                        group.GroupAddress?.GetType().Name);
                    continue;
                }

                switch (group)
                {
                    case ReadOnlyVariableGroup readGroup:
                        // Device ID goes in the upper 32 bits and group ID in the lower; device 3,
                        // group 5 gives 0x0000000300000005.
                        ulong deviceAndGroupId = (ulong)wpDevice.DeviceId << 32 | groupAddress.GroupId;
                        var readGroupContext =
                            new GroupContext<WattPriceGroup, WattPriceVariable>((VariableGroup)readGroup);
                        // The context is stored even for an unsupported group; ReadGroup rejects
                        // such groups through m_UnsupportedReadGroups before the context is used.
                        m_DeviceReadGroupContext[deviceAndGroupId] = readGroupContext;
                        if (!IsReadGroupSupported(readGroupContext, wpDevice.DeviceId, groupAddress.GroupId))
                        {
                            m_UnsupportedReadGroups.Add(deviceAndGroupId);
                        }

                        break;
                    default:
                        Logger?.LogError("WattPrice device {0}: invalid group type {1}, group ignored.",
                            wpDevice.DeviceId, group.GetType().Name);
                        // This continue moves on to the next group of the current device.
                        continue;
                }
            }
        }
    }

    /// <summary>
    /// OTE SOAP takes the URI template, time zone and date shift; ENTSO-E REST also takes the
    /// security token and area EIC code; other types yield null.
    /// </summary>
    private static IDailyMarketService? InitializeDailyMarketService(WattPriceDevice device)
    {
        return device.PriceApiType switch
        {
            PriceApiType.OteSoap => new OteSoapDailyMarketService(device.PriceApiUriTemplate,
                device.PriceApiTimeZone, device.DateShiftDays),
            PriceApiType.EntsoeRest => new EntsoeRestDailyMarketService(device.PriceApiUriTemplate,
                device.PriceApiTimeZone, device.DateShiftDays, device.EntsoeSecurityToken, device.EntsoeAreaEicCode),
            _ => null
        };
    }

    /// <summary>
    /// Checks every variable instead of stopping at the first failure, so each wrong PriceInQH
    /// array is logged; for example a length of 96 logs an error and returns false.
    /// </summary>
    private static bool IsReadGroupSupported(GroupContext<WattPriceGroup, WattPriceVariable> readGroupContext,
        uint deviceId, uint groupId)
    {
        bool supported = true;
        foreach (var readVariable in readGroupContext.Addresses)
        {
            if (readVariable.VariableType == ExecutableImage.IOBinaryParsingBaseParameters.VariableType.Array &&
                String.Equals(readVariable.VariableIdentifier, "priceinqh",
                    StringComparison.InvariantCultureIgnoreCase) &&
                readVariable.ArrayLength != PRICE_IN_QUARTER_HOUR_ARRAY_LENGTH)
            {
                Logger?.LogError(
                    "WattPrice device {0}, group {1}: PriceInQH array of length {2} is not supported, use length {3}.",
                    deviceId, groupId, readVariable.ArrayLength, PRICE_IN_QUARTER_HOUR_ARRAY_LENGTH);
                supported = false;
            }
        }

        return supported;
    }

    /// <inheritdoc/>
    public async ValueTask<CommunicationFrame> ReadGroup(uint deviceId, uint groupId, byte protocolVersion,
        Memory<byte> buffer)
    {
        // Checks run in order: known device, supported group, available price data, known group
        // context; each failure returns its own error code.
        if (!m_DeviceDailyMarketService.TryGetValue(deviceId, out var dailyMarketService))
        {
            return CommunicationFrame.CreateError(Function.ReadGroup, ErrorCode.RemoteDeviceNotAvailable, buffer);
        }

        if (m_UnsupportedReadGroups.Contains((ulong)deviceId << 32 | groupId))
        {
            return CommunicationFrame.CreateError(Function.ReadGroup, ErrorCode.RemoteDataProcessingError, buffer);
        }

        // A null cache item means no price data is available, reported as a processing error.
        var cacheItem = await dailyMarketService.GetDailyMarketCacheItem();
        if (cacheItem is null)
        {
            return CommunicationFrame.CreateError(Function.ReadGroup, ErrorCode.RemoteDataProcessingError, buffer);
        }

        if (m_DeviceReadGroupContext.TryGetValue((ulong)deviceId << 32 | groupId, out var readGroupContext))
        {
            var values = new List<ValueWithSerializationInfo>();
            // SerializationInfos and Addresses are read with the same index, so both must list the
            // group's variables in the same order.
            for (int index = 0; index < readGroupContext.SerializationInfos.Length; index++)
            {
                var valueWithSerializationInfo = readGroupContext.SerializationInfos[index];
                var variableAddress = readGroupContext.Addresses[index];
                switch (variableAddress.VariableType)
                {
                    case ExecutableImage.IOBinaryParsingBaseParameters.VariableType.Scalar:
                        // GetSingleValue fails only for an unsupported target type, and that fails
                        // the whole group read.
                        if (!GetSingleValue(cacheItem, valueWithSerializationInfo, variableAddress))
                        {
                            return CommunicationFrame.CreateError(Function.ReadGroup,
                                ErrorCode.RemoteDataProcessingError, buffer);
                        }

                        values.Add(valueWithSerializationInfo);
                        break;
                    case ExecutableImage.IOBinaryParsingBaseParameters.VariableType.Array:
                        // Arrays with any other identifier, and PriceInQH arrays of target types
                        // other than Real and LReal, add no values to the response.
                        if (String.Compare(variableAddress.VariableIdentifier,
                                "priceinqh",
                                StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            if (variableAddress.TargetType == ExecutableImage.StTargetType.Real_T)
                            {
                                int variableDataOffset = variableAddress.DataOffset;
                                // One entry per element with keys priceinqh_001, priceinqh_002 and
                                // so on (index plus one, three digits); an entry is still added
                                // when its key is missing from the cache item.
                                for (uint priceIndex = 0; priceIndex < variableAddress.ArrayLength; priceIndex++)
                                {
                                    var priceValueWithSerializationInfo = new ValueWithSerializationInfo(
                                        variableAddress.TargetType,
                                        variableDataOffset,
                                        (byte)ExecutableImage.IOBinaryParsingBaseParameters.Attributes.NONE);
                                    if (cacheItem.TryGetValue<double>(
                                            string.Format("priceinqh_{0:000}", priceIndex + 1),
                                            out double value))
                                    {
                                        // The cached double is narrowed to a 4-byte float.
                                        priceValueWithSerializationInfo.RealValue = (float)value;
                                    }

                                    values.Add(priceValueWithSerializationInfo);
                                    // Real elements are 4 bytes apart; a DataOffset of 10 places
                                    // elements at 10, 14, 18 and so on.
                                    variableDataOffset += 4;
                                }
                            }
                            else if (variableAddress.TargetType == ExecutableImage.StTargetType.LReal_T)
                            {
                                int variableDataOffset = variableAddress.DataOffset;
                                for (uint priceIndex = 0; priceIndex < variableAddress.ArrayLength; priceIndex++)
                                {
                                    var priceValueWithSerializationInfo = new ValueWithSerializationInfo(
                                        variableAddress.TargetType,
                                        variableDataOffset,
                                        (byte)ExecutableImage.IOBinaryParsingBaseParameters.Attributes.NONE);
                                    if (cacheItem.TryGetValue<double>(
                                            string.Format("priceinqh_{0:000}", priceIndex + 1),
                                            out double value))
                                    {
                                        priceValueWithSerializationInfo.LRealValue = value;
                                    }

                                    values.Add(priceValueWithSerializationInfo);
                                    // LReal elements are 8 bytes apart.
                                    variableDataOffset += 8;
                                }
                            }
                        }

                        break;
                    default:
                        // Other variable types are skipped and contribute nothing to the response.
                        continue;
                }
            }

            // Successful reads are stamped with the server sink's current UTC time.
            return CommunicationFrame.CreateReadGroupResponse(
                commError: false,
                timestamp: m_ServerSink.UtcNow,
                protocolVersion: protocolVersion,
                shortBuffer: buffer,
                serializationInfos: values.ToArray()
            );
        }

        return CommunicationFrame.CreateError(Function.ReadGroup,
            ErrorCode.RemoteDeviceNotAcceptingRequest, buffer);
    }

    /// <summary>
    /// Returns true for Real, LReal and Int32 even when the identifier is missing from the cache
    /// item, leaving the value untouched; returns false only for other target types.
    /// </summary>
    private bool GetSingleValue(IDailyMarketCacheItem dailyMarketCacheItem,
        ValueWithSerializationInfo valueWithSerializationInfo, WattPriceVariable variableAddress)
    {
        switch (valueWithSerializationInfo.ValueType)
        {
            case ExecutableImage.StTargetType.Real_T:
                if (dailyMarketCacheItem.TryGetValue<double>(variableAddress.VariableIdentifier, out double realValue))
                {
                    valueWithSerializationInfo.RealValue = (float)realValue;
                }

                break;
            case ExecutableImage.StTargetType.LReal_T:
                if (dailyMarketCacheItem.TryGetValue<double>(variableAddress.VariableIdentifier, out double lrealValue))
                {
                    valueWithSerializationInfo.LRealValue = lrealValue;
                }

                break;
            case ExecutableImage.StTargetType.Int32_T:
                if (dailyMarketCacheItem.TryGetValue<int>(variableAddress.VariableIdentifier, out int int32Value))
                {
                    valueWithSerializationInfo.Int32Value = int32Value;
                }

                break;
            default:
                return false;
        }

        return true;
    }

    /// <inheritdoc/>
    public ValueTask<CommunicationFrame> WriteGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset)
    {
        // Every write attempt throws instead of returning an error frame.
        throw new NotSupportedException("WattPrice driver does not support writing.");
    }
}
