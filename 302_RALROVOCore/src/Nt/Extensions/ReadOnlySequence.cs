namespace RALROVO.Core.Nt.Extensions;

using System;
using System.Buffers;

public static class ReadOnlySequence
{
    /// <summary>
    /// Get a <see cref="ReadOnlySpan{T}"/> from the <see cref="ReadOnlySequence{T}"/>.
    /// </summary>
    /// <typeparam name="T">Element type.</typeparam>
    /// <param name="sequence">Source <see cref="ReadOnlySequence{T}"/>.</param>
    /// <param name="backupBuffer">Buffer to copy to if <see cref="ReadOnlySequence{T}"/> does not have a contingous segment.</param>
    public static ReadOnlySpan<T> GetNextChunk<T>(this ReadOnlySequence<T> sequence, Span<T> backupBuffer)
    {
        var toSlice = backupBuffer.Length;

        var span = sequence.First.Span;

        // When the first segment already holds a full chunk it is returned without copying;
        // otherwise the chunk spans segments.
        if (span.Length >= toSlice)
        {
            return span.Slice(0, toSlice);
        }

        // Slice throws if the sequence is shorter than backupBuffer, so callers need at least that
        // many elements.
        var slice = sequence.Slice(0, toSlice);
       
        slice.CopyTo(backupBuffer);
      
        // The returned span aliases backupBuffer and changes if the buffer is reused.
        return backupBuffer;
    }
}
