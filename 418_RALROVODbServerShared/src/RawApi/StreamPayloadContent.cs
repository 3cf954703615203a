/*
 * Builds a request body in a pooled memory stream, optionally deflate-compressed, and exposes it
 * as HttpContent. Text goes through a UTF-8 StreamWriter, either into a DeflateStream or straight
 * into the memory stream. Appends are allowed until the content is finished. Finishing disposes
 * the writer and the deflate stream, which flushes their buffered bytes into the memory stream and
 * leaves it open. CreateHttpContent finishes the content, rewinds to 0 and wraps the memory stream
 * with a text/plain utf-8 type, plus a deflate Content-Encoding when compressing.
 */
using Microsoft.IO;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace RALROVO.Db.Server.Shared.RawApi
{
    public class StreamPayloadContent : IContent, IDisposable
    {
        /// <summary>
        /// One static manager is shared by every instance, so buffers are pooled across all
        /// payloads.
        /// </summary>
        private static readonly RecyclableMemoryStreamManager m_RecyclableStreamManager = new RecyclableMemoryStreamManager();

        private readonly Stream m_WorkingStream;
        private readonly Stream m_CompressionStream;
        private readonly RecyclableMemoryStream m_SerializationStream;
        private readonly StreamWriter m_StreamWriter;
        private readonly bool m_CloseSerializationStreamOnDispose;
        private bool m_DisposedValue;
        private bool m_ContentFinished;
        private readonly TransportCompression m_Compression;
        internal Stream CompressionStream_ForTestsOnly => m_CompressionStream;

        public Stream SerializationStream => m_SerializationStream;


        public StreamPayloadContent(bool closeSerializationStreamOnDispose, TransportCompression compression)
        {
            m_ContentFinished = false;
            m_Compression = compression;
            m_SerializationStream = m_RecyclableStreamManager.GetStream();

            if (compression == TransportCompression.Deflate)
            {
                // leaveOpen lets disposing the DeflateStream write its final block without closing
                // the memory stream that is read afterwards.
                m_WorkingStream = m_CompressionStream = new DeflateStream(m_SerializationStream, CompressionLevel.Optimal, leaveOpen: true);
            }
            else
            {
                m_WorkingStream = m_SerializationStream;
                m_CompressionStream = null;
            }

            // UTF8Encoding(false) writes no byte-order mark. The 4096-character buffer holds text
            // until flush. leaveOpen keeps the working stream open when the writer is disposed.
            m_StreamWriter = new StreamWriter(m_WorkingStream, new UTF8Encoding(false), 4096, leaveOpen: true);
            m_CloseSerializationStreamOnDispose = closeSerializationStreamOnDispose;
        }
        public HttpContent CreateHttpContent()
        {
            // Refused in this mode because disposing this object would close the stream that the
            // returned HttpContent reads from.
            if (m_CloseSerializationStreamOnDispose)
            {
                throw new InvalidOperationException("Cannot use this function with CloseSerializationStreamOnDispose");
            }

            // Must finish before reading. Otherwise text still buffered in the writer and the
            // final deflate block would be missing from the body.
            FinishContentAndSetPosition(position: 0);

            StreamContent httpContent = new StreamContent(m_SerializationStream);

            GetMetadata(out MediaTypeHeaderValue contentType, out string? contentEncoding);
            httpContent.Headers.ContentType = contentType;

            if (!string.IsNullOrWhiteSpace(contentEncoding))
            {
                httpContent.Headers.ContentEncoding.Add(contentEncoding);
            }


            return httpContent;
        }

        public void GetMetadata(out MediaTypeHeaderValue contentType, out string contentEncoding)
        {
            contentType = new MediaTypeHeaderValue("text/plain") { CharSet = "utf-8" };
            contentEncoding = m_Compression switch
            {
                TransportCompression.Deflate => "deflate",
                _ => null,
            };
        }

        /// <summary>
        /// Finishing happens once, and later calls only reposition. A null position leaves the
        /// stream position unchanged.
        /// </summary>
        public void FinishContentAndSetPosition(long? position)
        {
            if (!m_ContentFinished)
            {
                m_ContentFinished = true;
                m_StreamWriter.Dispose();
                m_CompressionStream?.Dispose();
            }

            if (position.HasValue)
            {
                m_SerializationStream.Position = position.Value;
            }
        }

        /// <summary>
        /// Any Append after finishing throws InvalidOperationException.
        /// </summary>
        private void CheckFinishedContent()
        {
            if (m_ContentFinished)
            {
                throw new InvalidOperationException($"Content finished.");
            }
        }

        public void Append(string text)
        {
            CheckFinishedContent();
            m_StreamWriter.Write(text);
        }

        public void Append(char ch)
        {
            CheckFinishedContent();
            m_StreamWriter.Write(ch);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_DisposedValue)
            {
                if (disposing)
                {
                    // Same finishing as FinishContentAndSetPosition, so disposing flushes the
                    // writer even if the content was never sent.
                    if (!m_ContentFinished)
                    {
                        m_ContentFinished = true;
                        m_StreamWriter.Dispose();
                        m_CompressionStream?.Dispose();
                    }

                    // The memory stream is closed only in this mode. Otherwise it stays open for
                    // the HttpContent that wraps it.
                    if (m_CloseSerializationStreamOnDispose)
                    {
                        m_SerializationStream.Dispose();
                    }
                }

                m_DisposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }

}
