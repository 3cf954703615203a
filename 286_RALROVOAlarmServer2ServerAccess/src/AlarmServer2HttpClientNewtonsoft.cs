/*
 * Carries requests to the server as JSON over one HttpClient per instance. The public generic
 * ExecuteRequestAsync builds a UTF-8 JSON serializer and a matching deserializer for the request
 * and response types, then hands them to the private overload. That overload buffers the request
 * body in a MemoryStream, posts it, and reuses the same stream to read the response body before
 * deserializing it. The HttpClient lives as long as the instance and is disposed with it.
 */
using RALROVO.Core.Rest.ClientAccess;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.NotificationLibrary.Shared.Persistence;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RALROVO.AlarmServer2.ServerAccess
{
    public class AlarmServer2HttpClientNewtonsoft : IClientAccess
    {
        private HttpClient m_HttpClient;
        private Uri m_BaseUri;

        public AlarmServer2HttpClientNewtonsoft(Uri baseUri, int timeoutInMiliseconds = 30000)
        {
            m_HttpClient = new HttpClient();
            // Keep-alive stays on, so repeated calls can reuse connections.
            m_HttpClient.DefaultRequestHeaders.ConnectionClose = false;
            m_HttpClient.Timeout = TimeSpan.FromMilliseconds(timeoutInMiliseconds);
            var fixedUri = baseUri.AbsoluteUri.TrimEnd('/') + "/";
            m_BaseUri = new Uri(fixedUri);
        }

        /// <summary>
        /// Opens an IPv4 TCP connection to the base host and port: it returns true on connect and
        /// false only when the connection is refused. Any other socket error is rethrown.
        /// </summary>
        public bool CheckServerListens()
        {
            using (var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream,
                    System.Net.Sockets.ProtocolType.Tcp))
            {
                try
                {
                    socket.Connect(m_BaseUri.Host, m_BaseUri.Port);
                    return true;
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    if (ex.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused)
                    {
                        return false;
                    }
                    throw ex; // something bad happened in this place
                }
            }
        }


        public Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>
            (GlobalRequest<TReq> request, string relativePath) where TResp : class, new() where TReq : class
        {
            // The HTTP status code is not inspected; whatever body arrives is parsed as a
            // GlobalResponse of TResp.
            return (ExecuteRequestAsync<TResp>(
                requestSerializer: (MemoryStream stream) => { var requestText = Json.SerializeCustomObject(request); var data = System.Text.Encoding.UTF8.GetBytes(requestText); stream.Write(data, 0, data.Length); },
                contentType: "application/json",
                relativePath: relativePath, deserialize: (MemoryStream stream) => Json.DeserializeCustomObject<GlobalResponse<TResp>>(System.Text.Encoding.UTF8.GetString(stream.ToArray()))
            ));
        }


        private async Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp>(Action<MemoryStream> requestSerializer, string contentType, string relativePath, Func<MemoryStream, GlobalResponse<TResp>> deserialize) where TResp : class
        {
            using (var ms = new MemoryStream(1024))
            {
                requestSerializer(ms);

                using (var stringContent = new ByteArrayContent(ms.ToArray()))
                {
                    stringContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                    using (HttpResponseMessage response = await m_HttpClient.PostAsync(new Uri(m_BaseUri, relativePath), stringContent))
                    {
                        // Clears the request bytes so the response body is not appended after
                        // them.
                        ms.SetLength(0);
                        await response.Content.CopyToAsync(ms);
                        // Rewinds the stream for deserializers that read it from the start.
                        ms.Position = 0;
                        if (deserialize != null)
                        {
                            return deserialize(ms);
                        }
                        // Null is returned only when no deserializer was given.
                        return null;
                    }
                }
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Acts only when disposing is true, releasing the HttpClient and its pooled connections.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_HttpClient.Dispose();
            }
        }
    }
}
