/*
 * Request that names one chart by ChartId within the project supplied by RequestWithProjectId.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "getChartRequest" )]
    public class GetChartRequest : RequestWithProjectId
    {
        [DataMember( Name = "chartId" )]
        public Guid ChartId;
    }
}
