/*
 * Base class for REST clients. It owns one HttpClient and a base URI that always ends in a slash.
 * Subclasses implement ExecuteRequestAsync by giving the protected helper a request serializer, a
 * content type and a response deserializer; the helper POSTs the serialized body and deserializes
 * the reply. CheckServerListens is a separate TCP reachability probe.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.Core.Rest.ClientAccess {
    public abstract class HttpClientBase : IClientAccess, IDisposable {
        private readonly HttpClient m_HttpClient;
        private readonly Uri m_BaseUri;

        public abstract Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq>(GlobalRequest<TReq> request, string relativePath)
            where TResp : class, new()
            where TReq : class;

        public HttpClientBase(Uri baseUri) {
            m_HttpClient = new HttpClient();
            m_HttpClient.DefaultRequestHeaders.ConnectionClose = false;
            var baseUrl = baseUri.AbsoluteUri.TrimEnd('/') + "/";
            m_BaseUri = new Uri(baseUrl);
        }

        /// <summary>
        /// Makes a plain IPv4 TCP connect to the base host and port. It returns false only for a
        /// refused connection, and any other socket error is rethrown.
        /// </summary>
        public bool CheckServerListens() {
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
                try {
                    s.Connect(this.m_BaseUri.Host, this.m_BaseUri.Port);
                    return true;
                } catch (SocketException e) {
                    if (e.SocketErrorCode == SocketError.ConnectionRefused) return false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses one MemoryStream for both directions: first the serialized request, then, after
        /// SetLength(0), the response body, rewound to position 0 for deserialize. The HTTP status
        /// is not checked, and a null deserialize yields null.
        /// </summary>
        protected async Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp>(Action<MemoryStream> requestSerializer, string contentType, String relativePath, Func<Stream, GlobalResponse<TResp>> deserialize)
            where TResp : class {
            using (var ms = new MemoryStream(1024)) {
                requestSerializer(ms);
                using (var content = new ByteArrayContent(ms.ToArray())) {
                    content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                    using (var result = await m_HttpClient.PostAsync(new Uri(m_BaseUri, relativePath), content)) {
                        ms.SetLength(0);

                        await result.Content.CopyToAsync(ms);

                        ms.Position = 0;
                        if (deserialize != null) {
                            return deserialize(ms);
                        }
                        return null;
                    }
                }
            }
        }

        public void Dispose() {
            Dispose(true);
        }

        protected void Dispose(bool disposing) {
            if (disposing) {
                m_HttpClient.Dispose();
            }
        }
    }
}
