/*
 * Writes each segment of a byte sequence to a stream in order, then gives back the empty remainder
 * at the sequence's end.
 */
namespace RALROVO.Core.Nt.Extensions;

using System;
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public static class StreamExtensions
{
    /// <summary>
    /// Reassigns the caller's sequence to its empty tail, so it reads as fully written.
    /// </summary>
    public static void Write(this Stream stream, ref ReadOnlySequence<byte> sequence)
    {
        if (sequence.IsSingleSegment)
        {
            stream.Write(sequence.First.Span);
        }
        else
        {
            var enumerator = sequence.GetEnumerator();
            
            while(enumerator.MoveNext())
            {
                var memory = enumerator.Current;

                stream.Write(memory.Span);
            }
        }

        sequence = sequence.Slice(sequence.End);
    }

    /// <summary>
    /// Async methods cannot take ref parameters, so the empty remainder is returned instead;
    /// callers should keep the returned value.
    /// </summary>
    public static async ValueTask<ReadOnlySequence<byte>> WriteAsync(this Stream stream, ReadOnlySequence<byte> sequence, CancellationToken cancellationToken = default)
    {
        if (sequence.IsSingleSegment)
        {
            await stream.WriteAsync(sequence.First, cancellationToken);
        }
        else
        {
            foreach(var memory in sequence)
            {
                await stream.WriteAsync(memory, cancellationToken);
            }
        }

        return sequence.Slice(sequence.End);
    }
}
