using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RALROVO.Core2.Rest.RemoteData
{
    //NOTE: With TResult has also TResult_DataSpecificationV3 as function return value - filter information, limits, etc.
    public class ResponseV3<T>
    {
        /// <summary>
        /// Result of the remote call. Every call must return it.
        /// </summary>
        public ResultV3 Result { get; set; }

        /// <summary>
        /// Data of response.
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Segmentation information returned to segment the response into the parts transfer over network.
        /// </summary>
        public RequestResponseSegmentation Segmentation { get; set; }

        /// <summary>
        /// Request data model specification, returned in the response.
        /// </summary>
        public ResponseDataSpecification DataSpecification { get; set; }

        /// <summary>
        /// If state is filled then the data response is segmented (transferred in more calls) and the state property must be returned back to the server-side store to get rest of the data in the segmented response.
        /// If state is empty or null, then all data is transfered now.
        /// </summary>
        public bool MoreDataAvailable => !String.IsNullOrEmpty(this.Segmentation?.RequestState);

        /// <summary>
        /// Convenient property that is the state of the previous response. Because we process document step by step and some data delete, so we want the same state at client that was at server about the previous request and state guid (how many entities we returned, etc.).
        /// </summary>
        public bool NoDataChange => (this.Result?.Code == 10);

        /// <summary>
        /// Trace is left out of the JSON when null, so normal responses do not carry it.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public object Trace { get; set; }

        /// <summary>
        /// A default response is already marked OK; callers must replace Result to report failure.
        /// </summary>
        public ResponseV3()
        {
            Result = new ResultV3(V3BaseResultCode.Ok, "OK");
        }

        public ResponseV3(ResultV3 result)
        {
            Result = result;
        }

        public ResponseV3(ResultV3 result, T data) : this(result)
        {
            Data = data;
        }

        public static ResponseV3<T> CatchUnhandledException(Func<ResponseV3<T>> action)
        {
            try
            {
                return action();
            }
            catch (System.Exception e)
            {
                return new ResponseV3<T>(new ResultV3(V3BaseResultCode.InternalError, e.Message));
            }
        }

        /// <summary>
        /// Only synchronous throws from starting the action are caught; an exception inside the
        /// returned task propagates when it is awaited.
        /// </summary>
        public static Task<ResponseV3<T>> CatchUnhandledException(Func<Task<ResponseV3<T>>> action)
        {
            try
            {
                return action();
            }
            catch (System.Exception e)
            {
                return Task.FromResult(new ResponseV3<T>(new ResultV3(V3BaseResultCode.InternalError, e.Message)));
            }
        }
    }
}
