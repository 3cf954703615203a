/*
 * Response data for the ping call on top of BaseResponseDataV3: the current UTC time, a readiness
 * flag, a version string and a message, each nullable so it can be left unset.
 */
using System;


#pragma warning disable CA1707 // Identifiers should not contain underscores

namespace RALROVO.Service.Shared.Rest.V3
{
    /******************************************************/
    /******************************************************/
    /*                                                    */
    /*                                                    */
    /*                                                    */
    /*             SEE:    PingOutputV3.cs                */
    /*                                                    */
    /*                                                    */
    /*                                                    */
    /******************************************************/
    /******************************************************/

    public class PingOutputV3 : BaseResponseDataV3
    {
        public DateTime? CurrentTimeUTC { get; set; }
        public bool?     IsReady        { get; set; }
        public string?   Version        { get; set; }
        public string?   Message        { get; set; }
    }
}
