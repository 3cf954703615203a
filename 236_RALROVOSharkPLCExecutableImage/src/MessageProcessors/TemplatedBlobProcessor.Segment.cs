using System;
using System.Text;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    public partial class TemplatedBlobProcessor
    {
        /// <summary>
        /// The template text of a segment as UTF-8, from the string or the bytes it was made of.
        /// </summary>
        public partial struct Segment
        {
            public ReadOnlySpan<byte> Utf8Content => m_StringContent != null ? Encoding.UTF8.GetBytes(m_StringContent) : m_Utf8Content.Span;

            public int GetUtf8ContentLength() => m_StringContent != null ? Encoding.UTF8.GetByteCount(m_StringContent) : m_Utf8Content.Length;

            public bool TryWriteUtf8Content(Span<byte> destination, out int bytesWritten)
            {
                ReadOnlySpan<byte> content = Utf8Content;
                bytesWritten = 0;
                if (content.Length > destination.Length)
                {
                    return false;
                }
                content.CopyTo(destination);
                bytesWritten = content.Length;
                return true;
            }
        }
    }
}
