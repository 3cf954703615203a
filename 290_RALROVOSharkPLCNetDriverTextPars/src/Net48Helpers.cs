using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace RALROVO.SharkPLC.NetDriver.TextParser;

/// <summary>
/// The HTTP content over memory the web text parser sends (.NET Framework's System.Net.Http has
/// none): the bytes as they are, with their length.
/// </summary>
internal sealed class ReadOnlyMemoryContent : HttpContent
{
    private readonly ReadOnlyMemory<byte> m_Content;

    public ReadOnlyMemoryContent(ReadOnlyMemory<byte> content)
    {
        m_Content = content;
    }

    protected override System.Threading.Tasks.Task SerializeToStreamAsync(Stream stream, TransportContext context)
    {
        var bytes = m_Content.ToArray();
        return stream.WriteAsync(bytes, 0, bytes.Length);
    }

    protected override bool TryComputeLength(out long length)
    {
        length = m_Content.Length;
        return true;
    }
}

/// <summary>
/// Encoding.TryGetBytes, which .NET Framework lacks: false (nothing written) when the text does
/// not fit.
/// </summary>
internal static class TextParserEncodingExtensions
{
    public static bool TryGetBytes(this Encoding encoding, string chars, Span<byte> bytes, out int bytesWritten)
    {
        var encoded = encoding.GetBytes(chars);
        if (encoded.Length > bytes.Length)
        {
            bytesWritten = 0;
            return false;
        }
        encoded.CopyTo(bytes);
        bytesWritten = encoded.Length;
        return true;
    }
}
