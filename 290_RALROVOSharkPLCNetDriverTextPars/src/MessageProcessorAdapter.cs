using System;
using System.Runtime.CompilerServices;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.TextParser;

/// <summary>
/// This struct is passed by value, so every copy refers to the same GroupContext and therefore to
/// the same serialization buffers.
/// </summary>
public readonly struct MessageProcessorAdapter<TGroupAddress, TVariableAddress>(
    GroupContext<TGroupAddress, TVariableAddress> groupContext) : IMessageProcessorAdapter
    where TGroupAddress : TextParserGroupAddress
    where TVariableAddress : TextParserVariableAddress
{
    public readonly GroupContext<TGroupAddress, TVariableAddress> GroupContext = groupContext;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool IMessageProcessorAdapter.TryGetSource(ushort identifier, int offset, out IGenericParser parser, out ReadOnlySpan<byte> source, out int nextOffset)
    {
        var success = ResolveIdentifier(identifier, offset, out parser, out var valueSpan, out nextOffset);
        source = valueSpan;
        return success;
    }

    /// <summary>
    /// Resolves the span of the variable that receives the message processor value for the given identifier.
    /// </summary>
    /// <param name="identifier">Variable identifier of this message processor input.</param>
    /// <param name="offset">Index in the identifier map to start searching from; 0 for the first request.</param>
    /// <param name="parser">Outputs the parser to use for this input.</param>
    /// <param name="target">Returns the span for message processor input.</param>
    /// <param name="nextOffset">The offset to pass back when requesting the next input.</param>
    /// <returns>True if the input exists, or false if no further input was found.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool IMessageProcessorAdapter.TryGetTarget(ushort identifier, int offset, out IGenericParser parser, out Span<byte> target, out int nextOffset)
        => ResolveIdentifier(identifier, offset, out parser, out target, out nextOffset);

    // This is a shared 'partial' implementation for the TryGet* implementations of the IMessageProcessorAdapter.
    private bool ResolveIdentifier(
        ushort identifier,
        int offset,
        out IGenericParser parser,
        out Span<byte> valueSpan,
        out int nextOffset)
    {
        // IdentifierMap is indexed in parallel with Addresses and SerializationInfos. Searching
        // from offset lets one identifier map to several variables, each returned in order on
        // successive calls.
        var index = Array.IndexOf(GroupContext.GroupAddress.IdentifierMap, identifier, offset);
        if (index >= 0)
        {
            var variableAddress = (TextParserVariableAddress)GroupContext.Addresses[index];

            parser = variableAddress.Parser;
            valueSpan = GroupContext.SerializationInfos[index].GetValueSpan();
            // Passing nextOffset back continues the search after this match. For example, if the
            // identifier sits at indexes 2 and 5, calls with offset 0, 3 and 6 return 2, then 5,
            // then false.
            nextOffset = index + 1;

            return true;
        }

        parser = null;
        valueSpan = default;
        // A result of -1 marks the end of the matches and must not be passed back as an offset.
        nextOffset = -1;
        return false;
    }
}
