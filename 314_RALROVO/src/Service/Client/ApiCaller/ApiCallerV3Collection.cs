#nullable enable
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Logging;
using RALROVO.Service.Shared.Rest.V3;
using ApiClient = RALROVO.Service.Client.ApiCaller.Newtonsoft.ApiClient;

namespace RALROVO.Service.Client.ApiCaller
{
    // The collection form of the V3 caller that the service clients (DS3 264, SCADA 014) name: one call
    // returns one page of items (ResponseV3 of IEnumerable); the reader asks page after page, handing back
    // the response's segmentation state, while the response says more data is available.

    /// <summary>
    /// Options of ExecuteReader: records per call (0: the server's default) and a predicate of items to skip.
    /// </summary>
    public class ApiCallerV3CollectionReaderOptions<T>
    {
        public int Count;
        public Predicate<T>? SkipItem;
    }

    public class ApiCallerV3Collection<TReq, TItem> : ApiCallerV3Object<TReq, IEnumerable<TItem>>
    {
        public ApiCallerV3Collection(ApiClient apiClient, string relativeUri, RequestV3<TReq> request, JsonSerializerOptions serializationOptions, CancellationToken cancellationToken)
            : base(apiClient, relativeUri, request, serializationOptions, cancellationToken)
        {
        }

        /// <summary>
        /// Reads all items, page by page, as the enumeration goes. A failed call or a result other than Ok throws.
        /// </summary>
        public IEnumerable<TItem> ExecuteReader(ApiCallerV3CollectionReaderOptions<TItem>? options)
        {
            if (options != null && options.Count > 0)
            {
                m_Request.DataSpecification ??= new RequestDataSpecification();
                m_Request.DataSpecification.Limits = new RequestDataSpecification.RequestLimits { Count = options.Count };
            }
            while (true)
            {
                var result = ExecuteAsync().GetAwaiter().GetResult();
                if (!result.CallOk || !result.ResultOk)
                {
                    var resultV3 = result.BuildResultV3(m_RelativeUri);
                    throw new ResponseExceptionV3(resultV3.Code, resultV3.CodeTxt, "{0}", resultV3.Message);
                }
                foreach (var item in result.Response!.Data ?? Array.Empty<TItem>())
                {
                    if (options?.SkipItem?.Invoke(item) == true)
                        continue;
                    yield return item;
                }
                if (!result.Response.MoreDataAvailable)
                    yield break;
                m_Request.Segmentation = new RequestResponseSegmentation { RequestState = result.Response.Segmentation.RequestState };
            }
        }

        public void LogWarning(string message)
        {
            m_ApiClient.m_Logger?.LogWarning("APICall " + m_ApiClient.ServiceShortName + ":" + m_RelativeUri + " - " + message);
        }
    }
}
