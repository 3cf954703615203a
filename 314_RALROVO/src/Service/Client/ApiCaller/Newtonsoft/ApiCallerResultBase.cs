/*
 * Holds the client-side outcome of a call (CallResult, message and optional response), with CallOk
 * true only for CallResult.Ok, and can throw it as an exception when the call failed.
 */
#nullable enable
using System;
using static RALROVO.Service.Client.ApiCaller.Newtonsoft.CallResult;
namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
    public class ApiCallerResultBase<T>
    {
        public readonly bool CallOk;
        public readonly CallResult CallResult; // It isn't a result from a server!
        public readonly string? CallMessage;

        public readonly T? Response;
        
        public ApiCallerResultBase(CallResult callResult, string? callMessage, T? response = default)
        {
            CallResult = callResult;
            CallMessage = callMessage;
            Response = response;
            
            CallOk = CallResult == Ok;
        }

        public void ThrowIfCallFailed(string? contextMessage = null)
        {
            ThrowIfCallFailed<ApiCallerException>(contextMessage);
        }

        public void ThrowIfCallFailed<Tex>(string? contextMessage = null) where Tex : Exception
        {
            if (!CallOk)
            {
                // The context goes before the call message with " - " between them, e.g. "Load"
                // and "Server address is empty." give "Load - Server address is empty."; with no
                // context only the call message remains.
                var message = contextMessage + (string.IsNullOrEmpty(contextMessage) ? string.Empty : " - ") + CallMessage;
                if (typeof(Tex) == typeof(ApiCallerException))
                {
                    throw new ApiCallerException(CallResult, message);
                }
                // Any other exception type is created through a public constructor that takes a
                // single string message.
                throw (Tex) Activator.CreateInstance(typeof (Tex), message)!;
            }
        }
    }
}
