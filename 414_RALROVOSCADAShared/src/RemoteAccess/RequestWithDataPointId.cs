/*
 * Abstract base that adds one data point id to the project id; the inherited validation checks
 * only the project id.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "requestWithDataPointId")]
    public abstract class RequestWithDataPointId : RequestWithProjectId
    {
        /// <summary>
        /// Id datového bodu
        /// </summary>
        [DataMember(Name = "dpId")]
        public Guid DpId;
    }
}
