using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.TextParser;

public abstract partial class TextParserBase<TDriverSection, TDeviceAddress, TGroupAddress, TVariableAddress>
{
    /// <summary>
    /// Takes the driver section the factory gives, makes the evaluators of its formulas, the
    /// text converters of its variables that name none (LegacyTextParser), each group's metadata
    /// (the matches its formula must find: the highest variable index + 1; whether it holds status
    /// code or data length variables) and the frame buffer, as large as the largest response a
    /// device of the section allows.
    /// </summary>
    protected TextParserBase(IntegrationDriverSection driverSection, INetServerSink serverSink)
    {
        m_FileDriverSection = (TDriverSection)driverSection;
        m_ServerSink = serverSink;
        m_Logger = CreateLogger(serverSink);

        var groupMetadata = new List<GroupMetadata>();
        int maxResponseBuffer = 0;
        foreach (IntegrationDevice device in m_FileDriverSection.Devices)
        {
            if (device.DeviceAddress is TextParserDeviceAddress deviceAddress)
            {
                maxResponseBuffer = Math.Max(maxResponseBuffer, deviceAddress.MaxResponseBuffer);
            }
            foreach (VariableGroup group in device.VariableGroups)
            {
                if (group.GroupAddress is not TextParserGroupAddress groupAddress)
                {
                    continue;
                }
                var metadata = new GroupMetadata { GroupAddress = groupAddress };
                foreach (VariableAddress address in group.VariableAddresses)
                {
                    if (address is not TextParserVariableAddress variableAddress)
                    {
                        continue;
                    }
                    variableAddress.Parser ??= LegacyTextParser.CreateFromVariableAddress(variableAddress);
                    if (variableAddress.Type is TextParserVariableType.ContentLength or TextParserVariableType.StatusCode)
                    {
                        metadata.HasMetadataVariables = true;
                    }
                    else if (variableAddress.Type is >= TextParserVariableType.ParserValue_Uint8 and <= TextParserVariableType.Max_ParserValue)
                    {
                        metadata.MaxMatchCount = (byte)Math.Max(metadata.MaxMatchCount, Math.Min(variableAddress.Index + 1, byte.MaxValue));
                    }
                }
                groupMetadata.Add(metadata);
            }
        }
        m_GroupMetadata = groupMetadata.ToArray();
        m_FrameBuffer = new byte[maxResponseBuffer];

        InitParsers(m_FileDriverSection);
    }

    /// <summary>The section's group of the asked kind (read or write), as every net driver finds it.</summary>
    protected bool TryResolveGroup<TGroup>(uint deviceId, uint groupId, out TGroup group, out TDeviceAddress deviceAddress, out TGroupAddress groupAddress, out ErrorCode errorCode)
        where TGroup : VariableGroup
    {
        return m_FileDriverSection.TryFindGroup(deviceId, groupId, out group, out deviceAddress, out groupAddress, out errorCode);
    }
}
