/*
 * Adds the server's own result to the call outcome: when the response is a ResponseV3, its Result
 * is read by reflection and its code is exposed as ResultCode, with ResultOk true only for Ok.
 * Callers can test the code against a set, convert any outcome into a ResultV3, or throw on either
 * a failed call or a non-Ok server result.
 */
#nullable enable
using System;
using System.Net.Http;
using RALROVO.Core2.Rest.RemoteData;
using static RALROVO.Service.Client.ApiCaller.Newtonsoft.CallResult;

namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
    public class ApiCallerResult<T> : ApiCallerResultBase<T>
    {
        public readonly bool ResultOk;
        public readonly V3BaseResultCode? ResultCode;
        
        protected readonly ResultV3? m_ReceivedResultV3;
        
        public ApiCallerResult(CallResult callResult, string? callMessage, T? response = default)
            : base(callResult, callMessage, response)
        {
            m_ReceivedResultV3 = null;
            ResultCode = null;
            
            Type type = typeof (T);

            // Reflection is used because T is only known at run time; only a non-null response of
            // a closed ResponseV3 type, e.g. ResponseV3<X>, is inspected, and any other T leaves
            // ResultCode null.
            if (response is not null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ResponseV3<>))
            {
                var p = type.GetProperty(nameof(ResponseV3<BaseResponseDataV3>.Result));
                if (p != null)
                {
                    m_ReceivedResultV3 = p.GetValue(response) as ResultV3;
                    ResultCode = (V3BaseResultCode?)m_ReceivedResultV3?.Code;
                }
            }
            // A null ResultCode (no response, a non-V3 type or a missing Result) compares unequal
            // to Ok, so ResultOk is false.
            ResultOk = ResultCode == V3BaseResultCode.Ok;
        }
        
        /// <summary>
        /// Returns false for null or empty codes and whenever ResultCode is null, since null equals
        /// none of the given codes.
        /// </summary>
        public bool ResultIn(params V3BaseResultCode[] codes)
        {
            if (codes is not null && codes.Length > 0)
            {
                for (int i = 0; i < codes.Length; i++)
                {
                    V3BaseResultCode code = codes[i];
                    if (code == ResultCode)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
        
        public ResultV3 BuildResultV3(string? context)
        {
            // A successful call reuses the server's ResultV3; each client-side failure maps to its
            // ByClient code with the call message, and an unknown CallResult falls back to
            // internal error with the CallResult name prefixed.
            ResultV3? result = CallResult switch
            {
                Ok => m_ReceivedResultV3,
                InternalError => new ResultV3(V3BaseResultCode.ByClient_InternalError, CallMessage),
                RequestProblem => new ResultV3(V3BaseResultCode.ByClient_RequestProblem, CallMessage),
                TransmitProblem => new ResultV3(V3BaseResultCode.ByClient_TransmitProblem, CallMessage),
                ResponseProblem => new ResultV3(V3BaseResultCode.ByClient_ResponseProblem, CallMessage), 
                _ => new ResultV3(V3BaseResultCode.ByClient_InternalError, $"{CallResult}: {CallMessage}") // Adds context
            };
            // For a successful call this sets the context on the received result instance itself,
            // not on a copy.
            result.InnerResultContext = context;
            return result;
        }
        
        public void ThrowIfResultIsNotOk(string? contextMessage = null)
        {
            // A failed call is thrown first as ApiCallerException, so the server result is checked
            // only after the call succeeded.
            ThrowIfCallFailed(contextMessage); 
            
            if (!ResultOk)
            {
                throw new ApiCallerResponseException(m_ReceivedResultV3!, contextMessage);
            }
        }
}
}
