/*
 * Request and response types for a simple ping: the input holds a readiness-check flag, and the
 * output holds an optional server UTC time and readiness flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RALROVO.Core.Rest.RemoteData
{
    #region DTOs
    using V3;
    using Persistence.Serialization;

    public class PingInput
    {
        public bool ReadyCheck { get; set; }
    }

    public class PingOutput
    { 
        public DateTime? CurrentTimeUTC { get; set; }

        public bool? IsReady { get; set; }
    }    
    #endregion //DTOs
}
