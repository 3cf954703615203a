/*
 * Posts request content to the ping, get/data and save/data endpoints through a supplied
 * HttpClient and parses each response into a RawPayload. Each call first resolves the target URI:
 * the per-call base comes first, then the constructor base, then HttpClient.BaseAddress. The call
 * then builds HttpContent from the IContent, posts it, and wraps the response stream in a
 * ReadContext that uses the response's Content-Encoding. The status code decides which metadata
 * type the body is read as, except that SaveData throws on every non-OK status. The HttpClient is
 * owned by this object and disposed with it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RALROVO.Db.Server.Shared.RawApi.Client
{
    public class RawApiDao : IDisposable
    {
        private readonly HttpClient m_HttpClient;
        private readonly string m_BaseUriString;
        /// <summary>
        /// Returns the Content-Encoding header values as one string, or null when the header is
        /// absent, so ReadContext receives null for uncompressed bodies.
        /// </summary>
        private static string GetContentEncoding(HttpContent content)
        {
            string messageEncoding = null;
            if (content.Headers.ContentEncoding.Count > 0)
            {
                messageEncoding = content.Headers.ContentEncoding.ToString();
            }

            return messageEncoding;
        }
        /// <summary>
        /// With an empty base, ResolveUri falls back to HttpClient.BaseAddress unless a per-call
        /// base is given.
        /// </summary>
        public RawApiDao(HttpClient httpClient) : this(httpClient, string.Empty)
        {
        }

        public RawApiDao(HttpClient httpClient, string baseUriString)
        {
            m_HttpClient = httpClient;
            m_BaseUriString = baseUriString;
        }

        /// <summary>
        /// Clearing first makes repeated calls replace the header instead of adding to it. Any
        /// compression other than Deflate leaves Accept-Encoding empty.
        /// </summary>
        public void SetAcceptEncoding(TransportCompression transportCompression)
        {
            m_HttpClient.DefaultRequestHeaders.AcceptEncoding.Clear();

            if (transportCompression == TransportCompression.Deflate)
            {
                m_HttpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
            }
        }
        /// <summary>
        /// An OK reply is parsed as PingResponse. A 404 gets a synthesized status body, and the
        /// response body is not parsed into the payload. Any other status is parsed as
        /// StatusMessageResponse.
        /// </summary>
        public async Task<RawPayload> Ping(IContent request, string baseUriString)
        {
           
            using HttpContent content = request.CreateHttpContent();

            Uri uri = ResolveUri(baseUriString, RawApiCommand.Ping);

            using HttpResponseMessage response = await m_HttpClient.PostAsync(uri, content);
            ReadContext cx = await ReadContext.CreateReadContext(GetContentEncoding(response.Content), await response.Content.ReadAsStreamAsync());

            RawPayload rawPayload = new RawPayload();
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                rawPayload.ReadFrom<PingResponse>(cx);
                return rawPayload;
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // The message is the enum name "NotFound" and the status is 404.
                rawPayload.Bodies.Add(new RawBody { Metadata = new StatusMessageResponse() { Message = System.Net.HttpStatusCode.NotFound.ToString(), Status = (int)System.Net.HttpStatusCode.NotFound } });
                return rawPayload;
            }
            else
            {
                rawPayload.ReadFrom<StatusMessageResponse>(cx);
                return rawPayload;
            }
        }

        /// <summary>
        /// Uses the base URI given at construction.
        /// </summary>
        public Task<RawPayload> GetData(IContent request)
        {
            return GetData(request, m_BaseUriString);
        }

        /// <summary>
        /// An OK reply is parsed as GetDataResponse. Every other status, 404 included, is parsed as
        /// a StatusMessageResponse body instead of throwing.
        /// </summary>
        public async Task<RawPayload> GetData(IContent request, string baseUriString)
        {
            using HttpContent content = request.CreateHttpContent();
            Uri uri = ResolveUri(baseUriString, RawApiCommand.GetData);
            using HttpResponseMessage response = await m_HttpClient.PostAsync(uri, content);

            var responseStream = await response.Content.ReadAsStreamAsync();

            ReadContext cx = await ReadContext.CreateReadContext(GetContentEncoding(response.Content), responseStream);
            RawPayload rawPayload = new RawPayload();

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                rawPayload.ReadFrom<GetDataResponse>(cx);
                return rawPayload;
            }
            else
            {
                rawPayload.ReadFrom<StatusMessageResponse>(cx);
                return rawPayload;
            }
        }

        public Task<RawPayload> SaveData(IContent request)
        {
            return SaveData(request, m_BaseUriString);
        }

        /// <summary>
        /// Only an OK reply is parsed. Every other status throws HttpRequestException, so callers
        /// never receive a status body for a failed save.
        /// </summary>
        public async Task<RawPayload> SaveData(IContent request, string baseUriString)
        {
            using HttpContent content = request.CreateHttpContent();
            Uri uri = ResolveUri(baseUriString, RawApiCommand.SaveData);
            using HttpResponseMessage response = await m_HttpClient.PostAsync(uri, content);

            ReadContext cx = await ReadContext.CreateReadContext(GetContentEncoding(response.Content), await response.Content.ReadAsStreamAsync());
            RawPayload rawPayload = new RawPayload();

            switch (response.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                    rawPayload.ReadFrom<SaveDataResponse>(cx);
                    return rawPayload;

                case System.Net.HttpStatusCode.InternalServerError:
                    throw new HttpRequestException("Internal server error");

                case System.Net.HttpStatusCode.NotFound:
                    throw new HttpRequestException("404 Not found");

                case System.Net.HttpStatusCode.NotImplemented:
                    throw new HttpRequestException("Not implemented");

                case System.Net.HttpStatusCode.RequestTimeout:
                    throw new HttpRequestException("Request timeout");

                case System.Net.HttpStatusCode.ServiceUnavailable:
                    throw new HttpRequestException("Service unavailable");

                // The message includes the enum name of the unexpected status code.
                default:
                    throw new HttpRequestException($"There was an error during processing of SaveRequest. HttpStatusCode: {response.StatusCode}");
            }
        }

        private Uri? ResolveUri(string? providedUri, Uri command)
        {
            Uri? baseUri = null;
            if (!string.IsNullOrWhiteSpace(providedUri))
            {
                baseUri = new Uri(FixUriEndSlash(providedUri));
            }
            else if (!string.IsNullOrWhiteSpace(m_BaseUriString))
            {
                baseUri = new Uri(FixUriEndSlash(m_BaseUriString));
            }
            else if (m_HttpClient.BaseAddress != null)
            {
                // BaseAddress is reused as is when its original string already ends in a slash.
                baseUri = m_HttpClient.BaseAddress.OriginalString.EndsWith("/") ? m_HttpClient.BaseAddress : new Uri(FixUriEndSlash(m_HttpClient.BaseAddress.OriginalString));
            }

            if (baseUri == null)
            {
                // Reached when none of the three sources supplies a base.
                throw new UriFormatException("Parameter baseUri can't be empty or emptyString!");
            }

            if (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps)
            {
                throw new UriFormatException($"Unsupported URI protocol: {baseUri.Scheme}");
            }

            if (Uri.TryCreate(baseUri, command, out Uri? uri))
            {
                return uri;
            }
            else
            {
                // The message shows only the per-call string, which is empty when a fallback base
                // was used.
                throw new ArgumentException($"Malformed base uri! Passed uri was: {providedUri}");
            }
        }
        /// <summary>
        /// Appends a single '/' only when one is missing: "a/b" becomes "a/b/", and "a/b/" is
        /// unchanged.
        /// </summary>
        private string FixUriEndSlash(string uriString)
        {
            if (!uriString.EndsWith("/"))
            {
                return uriString + '/';
            }

            return uriString;
        }

        /// <summary>
        /// Disposes the HttpClient passed to the constructor.
        /// </summary>
        public void Dispose() => m_HttpClient.Dispose();
    }
}
