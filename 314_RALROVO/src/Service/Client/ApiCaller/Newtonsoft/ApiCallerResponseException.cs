/*
 * Exception carrying a server's ResultV3, thrown by ThrowIfResultIsNotOk when the call succeeded
 * but the server's result code is not Ok.
 */
#nullable enable
using System;
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
    public class ApiCallerResponseException : Exception
    {
        public RALROVO.Core2.Rest.RemoteData.ResultV3 Result;
        
        public ApiCallerResponseException(RALROVO.Core2.Rest.RemoteData.ResultV3 result)
        {
            Result = result;
        }

        public ApiCallerResponseException(RALROVO.Core2.Rest.RemoteData.ResultV3 result, string? message) : base(message)
        {
            Result = result;
        }

    }
}
