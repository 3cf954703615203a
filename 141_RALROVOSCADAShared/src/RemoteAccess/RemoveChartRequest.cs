using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represents a request for remove chart definition.
    /// </summary>
    [DataContract( Name = "removeChartRequest" )]
    public class RemoveChartRequest : RequestWithProjectId
    {
        /// <summary>
        /// Represents a identifier of chart.
        /// </summary>
        [DataMember( Name = "chartId" )]
        public Guid ChartId;
    }
}
