/*
 * Lets a message processor ask, by identifier and offset, for a parser together with writable
 * target bytes or readable source bytes, plus the offset to continue from. Both methods use the
 * Try pattern, returning a bool alongside their out values.
 */
using System;
using RALROVO.SharkPLC.ExecutableImage.Communications;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    public interface IMessageProcessorAdapter
    {
        bool TryGetTarget(ushort identifier,int offset,out IGenericParser parser,out Span<byte> target,out int nextOffset);
        bool TryGetSource(ushort identifier, int offset,out IGenericParser parser,out ReadOnlySpan<byte> source,out int nextOffset);
    }
}
