#nullable enable
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Logging;
using RALROVO.Service.Client.ApiCaller.Newtonsoft;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.Service.Client.ApiCaller
{
    // Written from the DS3 client 264's callers: the collection form of ApiCallerV3Object (one page
    // per call) and a reader that follows the response's segmentation state page by page.

    public class ApiCallerV3CollectionReaderOptions<TItem>
    {
        /// <summary>How many items the reader gives at most (0 or less: all).</summary>
        public int Count;

        /// <summary>An item for which it returns true is left out (null: none).</summary>
        public Predicate<TItem>? SkipItem;
    }

    public class ApiCallerV3Collection<TReq, TItem>
    {
        readonly ApiClient m_ApiClient;
        readonly string m_RelativeUri;
        readonly RequestV3<TReq> m_Request;
        readonly JsonSerializerOptions m_SerializationOptions;
        readonly CancellationToken m_CancellationToken;

        public ApiCallerV3Collection(ApiClient apiClient, string relativeUri, RequestV3<TReq> request, JsonSerializerOptions serializationOptions, CancellationToken cancellationToken)
        {
            m_ApiClient = apiClient;
            m_RelativeUri = relativeUri;
            m_Request = request;
            m_SerializationOptions = serializationOptions;
            m_CancellationToken = cancellationToken;
        }

        public System.Threading.Tasks.Task<ApiCallerResult<ResponseV3<IEnumerable<TItem>>>> ExecuteAsync()
        {
            return new ApiCallerV3Object<TReq, IEnumerable<TItem>>(m_ApiClient, m_RelativeUri, m_Request, m_SerializationOptions, m_CancellationToken).ExecuteAsync();
        }

        /// <summary>
        /// Reads page after page (the request goes again with the state the last response gave)
        /// while the server has more data and fewer than options.Count items were given; a failed
        /// call throws ResponseExceptionV3 with its result.
        /// </summary>
        public IEnumerable<TItem> ExecuteReader(ApiCallerV3CollectionReaderOptions<TItem> options)
        {
            int given = 0;
            while (true)
            {
                var result = ExecuteAsync().GetAwaiter().GetResult();
                if (!result.ResultOk)
                {
                    var resultV3 = result.BuildResultV3(m_RelativeUri);
                    throw new ResponseExceptionV3(resultV3.Code, ((V3BaseResultCode)resultV3.Code).ToString(), "{0}", resultV3.Message ?? m_RelativeUri);
                }
                var response = result.Response!;
                if (response.Data != null)
                {
                    foreach (var item in response.Data)
                    {
                        if (options.SkipItem != null && options.SkipItem(item))
                            continue;
                        yield return item;
                        if (options.Count > 0 && ++given >= options.Count)
                            yield break;
                    }
                }
                if (!response.MoreDataAvailable)
                    yield break;
                m_Request.Segmentation = new RequestResponseSegmentation { RequestState = response.Segmentation.RequestState };
            }
        }

        public void LogWarning(string message)
        {
            m_ApiClient.m_Logger?.LogWarning(message);
        }
    }
}
