/*
 * Sends typed requests to a REST server as UTF-8 JSON over HTTP POST and turns the JSON reply back
 * into a typed response. The constructor builds one HttpClient and normalizes the base URI. Every
 * call goes through the public generic ExecuteRequestAsync, which hands a serializer and a
 * deserializer to the private overload that owns the stream and the HTTP exchange.
 * CheckServerListens is a separate synchronous probe that opens a raw TCP connection to the base
 * URI's host and port.
 */
using RALROVO.Core.Rest.ClientAccess;
using RALROVO.Core.Rest.RemoteData;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.NotificationGate.ServerAccess
{
    public class ClientAccessHttpClientNewtonsoft : IClientAccess, IDisposable
    {
        /// <summary>
        /// Created once in the constructor, reused for every request and disposed in Dispose.
        /// </summary>
        private HttpClient m_HttpClient = null;

        private Uri m_BaseUri;

        public ClientAccessHttpClientNewtonsoft(Uri baseUri, TimeSpan? timeout = null)
        {
            #region Create HttpClient
            m_HttpClient = new HttpClient();
            // Keeps connections open between requests instead of asking the server to close them
            // after each response.
            m_HttpClient.DefaultRequestHeaders.ConnectionClose = false;
            if (timeout.HasValue)
            {
                m_HttpClient.Timeout = timeout.Value;
            }
            #endregion

            #region Set BaseUri for relative uri
            string baseUriAsString = baseUri.AbsoluteUri.TrimEnd('/') + "/";
            m_BaseUri = new Uri(baseUriAsString);
            #endregion
        }

        public bool CheckServerListens()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    socket.Connect(m_BaseUri.Host, m_BaseUri.Port);

                    return true;
                }
                catch (SocketException se)
                {
                    // Only a refused connection counts as not listening; timeouts, unreachable
                    // hosts and other socket errors reach the caller as exceptions.
                    if (se.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        return false;
                    }

                    throw se;
                }
            }
        }

        public Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
            where TResp : class, new()
            where TReq : class
        {
            return ExecuteRequestAsync(
                stream =>
                {
                    string json =
                        JsonConvert.SerializeObject(request, typeof(GlobalRequest<TReq>), Formatting.None, new JsonSerializerSettings());
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    stream.Write(bytes, 0, bytes.Length);
                },
                @"application/json",
                relativePath,
                (stream) =>
                {
                    string json = Encoding.UTF8.GetString(stream.ToArray());
                    var deserializedObject = JsonConvert.DeserializeObject(json, typeof(GlobalResponse<TResp>), new JsonSerializerSettings());
                    // If the JSON is the literal null, the cast yields null and the caller
                    // receives null.
                    var result = deserializedObject as GlobalResponse<TResp>;
                    return result;
                });
        }

        private async Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp>(Action<MemoryStream> requestSerializer, string contentType, string relativePath, Func<MemoryStream, GlobalResponse<TResp>> deserialize)
            where TResp : class
        {
            using (MemoryStream ms = new MemoryStream(1024))
            {
                requestSerializer(ms);
                using (ByteArrayContent content = new ByteArrayContent(ms.ToArray()))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                    // The status code is not checked, so whatever body the server sends is passed
                    // on to deserialize.
                    using (HttpResponseMessage response = await m_HttpClient.PostAsync(new Uri(m_BaseUri, relativePath), content))
                    {
                        // The same stream is reused for the reply, and truncating it drops the
                        // request bytes so they are not mixed into the response body.
                        ms.SetLength(0);
                        await response.Content.CopyToAsync(ms);
                        ms.Position = 0;

                        if (deserialize != null)
                        {
                            var result = deserialize(ms);
                            return result;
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
