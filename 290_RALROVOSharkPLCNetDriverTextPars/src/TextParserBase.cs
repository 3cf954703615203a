/*
 * Shared base for text parser drivers: ReadGroup resolves device and group ids, then hands the
 * read to a subclass's ReadRequest. InitParsers builds at most one evaluator per kind (XPath,
 * JPath, regex) from the section's definitions. Every group of that kind shares the evaluator.
 * TryGetEvaluator selects a group's formula on it before each evaluation. GetGroupMetadata
 * supplies the group's cached match settings, and WriteValueFromEvaluator copies a result into a
 * variable. Writes are answered with an error.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.JPath;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.XPath;
using RALROVO.SharkPLC.NetDriver.Shared;
using RALROVO.SharkPLC.NetDriver.TextParser.Evaluators;
using Microsoft.Extensions.Logging;
using Task = System.Threading.Tasks.Task;

namespace RALROVO.SharkPLC.NetDriver.TextParser;

public abstract partial class TextParserBase<TDriverSection, TDeviceAddress, TGroupAddress, TVariableAddress> : INetDriver
    where TDriverSection : TextParserBaseSection
    where TDeviceAddress : TextParserDeviceAddress
    where TGroupAddress : TextParserGroupAddress
    where TVariableAddress : TextParserVariableAddress
{
    /// <summary>
    /// Per-group cache searched by GetGroupMetadata, each entry keyed by the group address
    /// reference.
    /// </summary>
    private GroupMetadata[] m_GroupMetadata;

    protected readonly INetServerSink m_ServerSink;
    protected readonly ILogger m_Logger;
    protected INetChannel m_Channel;

    // all data of specific FileDriverSections
    protected TDriverSection m_FileDriverSection;

    /// <summary>
    /// One evaluator per kind, shared by all groups; each stays null when the section defines none
    /// of that kind.
    /// </summary>
    private XPathEvaluator m_XPathEvaluator;
    private JPathEvaluator m_JPathEvaluator;
    private RegexEvaluator m_RegexEvaluator;

    // Shared buffer for local file operations - preallocated to eliminate GC pressure
    protected readonly Memory<byte> m_FrameBuffer;

    protected abstract ILogger CreateLogger(INetServerSink serverSink);

    public abstract void SetChannel(INetChannel channel);

    /// <summary>
    /// Port monitor entries are filed under the parent channel's id, while ChannelId reports the
    /// channel's own id.
    /// </summary>
    protected uint PortMonitorChannelId => m_Channel.ParentChannelId;
    public uint ChannelId => m_Channel.ChannelId;

    /// <summary>
    /// Each definition is registered under its position in the section's array, so an evaluator's
    /// formulas are numbered 0, 1, 2 in definition order.
    /// </summary>
    protected virtual void InitParsers(TextParserBaseSection fileDriverSection)
    {
        if ( fileDriverSection.XPathEvaluators.Length != 0)
        {
            m_XPathEvaluator = new XPathEvaluator((byte)fileDriverSection.XPathEvaluators.Length);

            for (byte i = 0; i < fileDriverSection.XPathEvaluators.Length; i++)
            {
                XPathDefinition item = fileDriverSection.XPathEvaluators[i];
                m_XPathEvaluator.InitParser(i, item.XPath);
            }
        }

        if (fileDriverSection.JPathEvaluators.Length != 0)
        {
            m_JPathEvaluator = new JPathEvaluator((byte)fileDriverSection.JPathEvaluators.Length);

            for (byte i = 0; i < fileDriverSection.JPathEvaluators.Length; i++)
            {
                JPathDefinition item = fileDriverSection.JPathEvaluators[i];
                m_JPathEvaluator.Init(i, item.JPath);
            }
        }

        if (m_FileDriverSection.RegexEvaluators.Length != 0)
        {
            m_RegexEvaluator = new RegexEvaluator((byte)fileDriverSection.RegexEvaluators.Length);

            for (byte i = 0; i < fileDriverSection.RegexEvaluators.Length; i++)
            {
                RegexDefinition item = fileDriverSection.RegexEvaluators[i];
                m_RegexEvaluator.Init(i, item.Pattern, item.Flags);
            }
        }
    }

    /// <summary>
    /// Selecting the formula mutates the shared evaluator, so this must run right before each
    /// ProcessFormula; another group may have selected a different formula on the same instance in
    /// between.
    /// </summary>
    protected bool TryGetEvaluator(TextParserGroupAddress groupAddress, out TextEvaluatorBase parser)
    {
        switch (groupAddress.EvaluatorType)
        {
            case TextEvaluatorType.RegularExpression:
                parser = m_RegexEvaluator;
                break;

            case TextEvaluatorType.XPath:
                parser = m_XPathEvaluator;
                break;

            case TextEvaluatorType.JPath:
                parser = m_JPathEvaluator;
                break;

            default:
                parser = null;
                return false;
        }

        // A kind with no definitions was never created, so the group has nothing to evaluate and
        // false is returned.
        if (parser == null)
        {
            return false;
        }

        parser.SelectFormula(groupAddress.FormulaId);
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected GroupMetadata GetGroupMetadata(TextParserGroupAddress groupAddress)
    {
        // Linear search using reference equality
        for (var i = 0; i < m_GroupMetadata.Length; i++)
        {
            if (ReferenceEquals(m_GroupMetadata[i].GroupAddress, groupAddress))
            {
                return m_GroupMetadata[i];
            }
        }
        // With no match, a zeroed struct comes back: null GroupAddress, MaxMatchCount 0 and
        // CheckOverlap false, and those values go on to ProcessFormula.
        return default; // Should never happen
    }

    /// <summary>
    /// An unknown device or group id is answered with the resolver's error code, and ReadRequest is
    /// never called.
    /// </summary>
    public async ValueTask<CommunicationFrame> ReadGroup(
        uint deviceId,
        uint groupId,
        byte protocolVersion,
        Memory<byte> buffer)
    {
        if (!this.TryResolveGroup<ReadOnlyVariableGroup>(deviceId, groupId, out var readGroup, out var deviceAddress, out var groupAddress, out var errorCode))
        {
            return CommunicationFrame.CreateError(function: Function.ReadGroupResponse, errorCode: errorCode, shortBuffer: buffer);
        }

        return await ReadRequest(
            deviceAddress: deviceAddress,
            groupAddress: groupAddress,
            readGroup: readGroup,
            protocolVersion: protocolVersion,
            buffer: buffer);
    }

    /// <summary>
    /// A driver that takes no writes (a local text file) answers a write with an error.
    /// </summary>
    public virtual ValueTask<CommunicationFrame> WriteGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset)
    {
        // Returns an already completed ValueTask, with no Task allocated.
        return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.WriteGroup, ErrorCode.UnrecognizedFunctionCode, buffer));
    }

    protected abstract ValueTask<CommunicationFrame> ReadRequest(
        TextParserDeviceAddress deviceAddress,
        TextParserGroupAddress groupAddress,
        ReadOnlyVariableGroup readGroup,
        byte protocolVersion,
        Memory<byte> buffer);

    /// <summary>
    /// The result is looked up by the variable's Index and SubIndex, and only a found result is
    /// converted into the serialization info; either failure sets commError, which this method
    /// never clears.
    /// </summary>
    protected static void WriteValueFromEvaluator(
        TextEvaluatorBase parser,
        TextParserVariableAddress address,
        ValueWithSerializationInfo serializationInfo,
        ref bool commError)
    {
        if (!parser.GetResult(address.Index, address.SubIndex, out string valueText)
            || !LegacyTextParser.TryProcessEvaluatorValue(address, serializationInfo, valueText))
        {
            commError = true;
        }
    }

    /// <summary>
    /// Nothing here to release, so stopping completes at once.
    /// </summary>
    public virtual Task Stop() => Task.CompletedTask;

    /// <summary>
    /// Cached metadata of a variable group, used when evaluating its frames.
    /// </summary>
    protected struct GroupMetadata
    {
        /// <summary>
        /// Compared by reference in GetGroupMetadata, so it must be the same instance the group is
        /// read with.
        /// </summary>
        public TextParserGroupAddress GroupAddress;

        /// <summary>
        /// Passed to ProcessFormula as matchCount; as a byte it ranges 0 to 255.
        /// </summary>
        public byte MaxMatchCount;

        public bool CheckOverlap;
        public bool HasMetadataVariables;
    }
}
