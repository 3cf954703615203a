using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RALROVO.Core2.Rest.ClientAccess
{
    /// <summary>
    /// Defines interface of a generic client that allows
    /// a client application to do message exchange with
    /// the Rest Access Point.
    /// </summary>
    public interface IClientAccessV3 : IDisposable
    {
        /// <summary>
        /// Checks whether a server listens.
        /// </summary>
        /// <returns>Returns true if the server listens; false otherwise.</returns>
        bool CheckServerListens();

        /// <summary>
        /// Executes an asynchronous request.
        /// </summary>
        /// <typeparam name="TRespDataV3">Response data type</typeparam>
        /// <typeparam name="TReqDataV3">Request data type</typeparam>
        /// <param name="request">RequestV3&lt;TReqDataV3&gt; that encapsulates the request parameters</param>
        /// <param name="relativePath">Relative path of the request</param>
        /// <returns>Returns an instance of ResponseV3&lt;TRespDataV3&gt;.</returns>
        Task<ResponseV3<TRespDataV3>> ExecuteRequestAsync<TRespDataV3, TReqDataV3>(RequestV3<TReqDataV3> request, string relativePath)
            where TRespDataV3 : BaseResponseDataV3, new()
            where TReqDataV3 : BaseRequestDataV3;
    }

    /// <summary>
    /// Represents a base client class that allows
    /// a client application to do message exchange with
    /// the Rest Access Point. Manages HttpClient underneath.
    /// </summary>
    public abstract class HttpClientBaseV3 : IClientAccessV3
    {
        HttpClient m_HttpClient;
        Uri m_BaseUri;

        /// <summary>
        /// Executes a asynchronous request.
        /// </summary>
        /// <typeparam name="TRespDataV3">Response data type</typeparam>
        /// <typeparam name="TReqDataV3">Request data type</typeparam>
        /// <param name="request">RequestV3&lt;TReqDataV3&gt; that encapsulates the request parameters</param>
        /// <param name="relativePath">Relative path of the request</param>
        /// <returns>Returns an instance of ResponseV3&lt;TRespDataV3&gt;.</returns>
        public abstract Task<ResponseV3<TRespDataV3>> ExecuteRequestAsync<TRespDataV3, TReqDataV3>(RequestV3<TReqDataV3> request, string relativePath)
            where TRespDataV3 : BaseResponseDataV3, new()
            where TReqDataV3 : BaseRequestDataV3;

        /// <summary>
        /// Initializes the base client instance.
        /// </summary>
        /// <param name="baseUri">The base address to use for the request</param>
        public HttpClientBaseV3(Uri baseUri)
        {
            m_HttpClient = new HttpClient();
            // Keep-alive connections stay open so repeated POSTs can reuse them.
            m_HttpClient.DefaultRequestHeaders.ConnectionClose = false;

            string uriString = baseUri.AbsoluteUri.TrimEnd(new char[] { '/' }) + '/';

            m_BaseUri = new Uri(uriString);
        }

        /// <summary>
        /// Checks whether a server listens.
        /// </summary>
        /// <returns>Returns true if the server listens; false otherwise.</returns>
        public bool CheckServerListens()
        {
            // The socket is IPv4 only, so a host that resolves only to IPv6 fails here.
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    socket.Connect(m_BaseUri.Host, m_BaseUri.Port);
                    return true;
                }
                catch (SocketException se)
                {
                    // Only a refused connection counts as "not listening"; timeouts, unknown hosts
                    // and other socket errors are rethrown to the caller.
                    if (se.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        return false;
                    }
                    else
                    {
                        throw se;
                    }
                }
            }
        }

        /// <summary>
        /// Executes a request.
        /// </summary>
        /// <typeparam name="TRespDataV3">Response data type</typeparam>
        /// <param name="requestSerializer">Writes the request body to the stream.</param>
        /// <param name="contentType">Content type</param>
        /// <param name="relativePath">Relative path of the request</param>
        /// <param name="deserialize">The response deserilizer</param>
        /// <returns>The response</returns>
        protected async Task<ResponseV3<TRespDataV3>> ExecuteRequestAsync<TRespDataV3>(Action<MemoryStream> requestSerializer,
                                                                                        string contentType,
                                                                                        string relativePath,
                                                                                        Func<Stream, ResponseV3<TRespDataV3>> deserialize)
            where TRespDataV3 : BaseResponseDataV3, new()
        {
            using (MemoryStream ms = new MemoryStream(1024))
            {
                requestSerializer(ms);

                // The request body is copied out of the stream before the stream is reused for the
                // reply.
                using (ByteArrayContent content = new ByteArrayContent(ms.ToArray()))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue(contentType);

                    using (var result = await m_HttpClient.PostAsync(new Uri(m_BaseUri, relativePath), content))
                    {
                        // The same memory stream is cleared and refilled with the response body,
                        // so the reply is read fully into memory before deserializing.
                        ms.SetLength(0);
                        await result.Content.CopyToAsync(ms);
                        // The stream is rewound so the deserializer reads from the start.
                        ms.Position = 0;
                        // The HTTP status code is never checked; an error reply body goes to the
                        // deserializer like any other.
                        if (deserialize != null)
                            return deserialize(ms);

                        // we return null if no deserializer was given
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Performs an explicit disposal of the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Performs actual object disposal.
        /// </summary>
        /// <param name="disposing">Indicates whether the method is called from Dispose() or from the finalizer.</param>      
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_HttpClient.Dispose();
            }
        }
    }
}
