using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Nt.Extensions
{
	/// <summary>
	/// The span/memory overloads of Stream that the code calls and .NET Framework's Stream lacks.
	/// </summary>
	internal static class StreamSpanExtensions
	{
		public static void Write(this Stream stream, ReadOnlySpan<byte> buffer) => stream.Write(buffer.ToArray(), 0, buffer.Length);

		public static Task WriteAsync(this Stream stream, ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken)
			=> stream.WriteAsync(buffer.ToArray(), 0, buffer.Length, cancellationToken);
	}
}
