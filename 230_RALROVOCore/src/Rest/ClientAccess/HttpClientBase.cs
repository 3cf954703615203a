/*
 * Sends a serialized request body by HTTP POST to a path under a base URI and hands the response
 * body to a caller-supplied deserializer. Subclasses implement the generic ExecuteRequestAsync and
 * pass their own serialize and deserialize steps to the protected overload. Each instance creates
 * one HttpClient in its constructor and disposes it in Dispose. CheckServerListens probes the base
 * URI's host and port with a plain TCP connect.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.Core.Rest.ClientAccess
{
    public abstract class HttpClientBase : IClientAccess, IDisposable
    {
        /// <summary>
        /// UTF-8 that writes no byte order mark and throws on invalid bytes. Subclasses use it to
        /// encode request bodies.
        /// </summary>
        public static readonly Encoding UTF8NoBOMEncoding = new UTF8Encoding(false, /*throwOnInvalidBytes=*/ true);
        
        private HttpClient m_HttpClient;
        private Uri m_BaseUri;
        
        public  abstract Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath) where TResp : class, new() where TReq : class;

        public HttpClientBase(Uri baseUri)
        {
            m_HttpClient = new HttpClient();
            m_HttpClient.DefaultRequestHeaders.ConnectionClose = false;

            string urlCore = baseUri.AbsoluteUri.TrimEnd('/') + "/";
            m_BaseUri = new Uri(urlCore);
        }

        public bool CheckServerListens()
        {
            // Opens an IPv4 TCP socket only to see whether a connection is accepted. No HTTP
            // traffic is sent.
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    s.Connect(m_BaseUri.Host, m_BaseUri.Port);
                    return true;
                }
                catch(SocketException ex)
                {
                    // Only a refused connection counts as "not listening". Every other socket
                    // error propagates to the caller.
                    if(ex.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        return false;
                    }

                    throw ex;
                }
            }
        }

        protected async Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp>(Action<MemoryStream> requestSerializer, string contentType, string relativePath, Func<Stream, GlobalResponse<TResp>> deserialize) where TResp : class
        { 
            // One memory stream holds the request bytes first and is then reused for the response
            // body.
            using (MemoryStream ms = new MemoryStream(1024))
            { 
                requestSerializer(ms);

                using (var content = new ByteArrayContent(ms.ToArray()))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue(contentType);

                    using (HttpResponseMessage respMsg = await m_HttpClient.PostAsync(new Uri(m_BaseUri, relativePath), content))
                    {
                        // Clears the request bytes before copying the response in, then rewinds so
                        // the deserializer reads from the start. The HTTP status code is not
                        // inspected here.
                        ms.SetLength(0);
                        await respMsg.Content.CopyToAsync(ms);

                        ms.Position = 0;

                        if (null != deserialize)
                        {
                            return deserialize(ms);
                        }

                        return null;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_HttpClient.Dispose();
            }
        }
    }
}
