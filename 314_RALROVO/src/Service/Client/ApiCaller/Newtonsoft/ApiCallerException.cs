/*
 * Exception carrying a client-side CallResult and message, thrown by ThrowIfCallFailed when the
 * call itself did not succeed.
 */
#nullable enable
using System;

namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
    public class ApiCallerException : Exception
    {
        public CallResult CallResult;
        public string? CallMessage;
        
        public ApiCallerException(CallResult callResult, string? callMessage)
        {
            CallResult = callResult;
            CallMessage = callMessage;
        }        
    }
}
