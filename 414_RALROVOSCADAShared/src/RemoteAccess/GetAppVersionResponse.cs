using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    // We don't need more properties within GetAppVersionResponse - OperationContext serves a source of addition info (HTTP code, HTTP status).
    //    * with V3 StatusCode = (V3)HttpStatusCode.OK = 200 always, even when ErrorMessage is not empty
    [DataContract(Name = "getAppVersionResponse")]
    public struct GetAppVersionResponse
    {
        /// <summary>
        /// Under V3 the HTTP status is 200 even when this is set, so clients must check it.
        /// </summary>
        [DataMember(Name = "errMsg")]
        public string ErrorMessage;

        [DataMember(Name = "version")]
        public string Version;
    };
}
