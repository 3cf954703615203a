/*
 * Describes a history query for a set of series that share one date range, lets the base request
 * split it by project, and checks it before use. Both project methods read the project id from
 * each series' provider parameters and skip any series where a link on that path is null.
 */
using RALROVO.Core2.Rest.RemoteData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public class GetHistoryRequestV3 : ProjectIdsIncludedRequest, ISimpleValidatable
    {
        public GetHistoryRequestV3() : base() { }
        public CommonSeriesHistoryParameters CommonSeriesParameters { get; set; }

        public List<HistoryRecord> Series { get; set; }

        public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
        {
            // The new request shares the same CommonSeriesParameters instance rather than a copy.
            // It keeps only series whose project id is in projectIds, so series with no project id
            // are dropped, and Series ends up empty when none match.
            return new GetHistoryRequestV3
            {
                CommonSeriesParameters = CommonSeriesParameters,
                Series = Series.Where(o => o?.Provider?.Parameters?.ProjectId != null && projectIds.Contains(o.Provider.Parameters.ProjectId.Value)).ToList()
            };
        }

        public override List<Guid> GetProjectIdsFromData()
        {
            // Duplicates are kept: two series in the same project yield that id twice.
            return Series.Where(o => o?.Provider?.Parameters?.ProjectId != null).Select(o => o.Provider.Parameters.ProjectId.Value).ToList();
        }

        public void SimpleValidate(string path, SimpleValidator validator)
        {
            // Both checks run independently, so one call can add two messages; From equal to To
            // passes.
            if (CommonSeriesParameters.From > CommonSeriesParameters.To)
            {
                validator.Add("Date 'From' cannot be greater than date 'To'.");
            }
            if (Series == null || Series.Count == 0)
            {
                validator.Add("Series cannot be null or empty");
            }
        }
    }

    public class CommonSeriesHistoryParameters
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    public class HistoryRecord
    {
        [JsonProperty(PropertyName = "seriesParameters")]
        public CommonSeriesHistoryParameters SeriesHistoryParameters { get; set; }

        public string ClientReference { get; set; }

        public HistoryProvider Provider { get; set; }
    }

    public class HistoryProvider
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? Id { get; set; }

        public HistoryProviderParameters Parameters { get; set; }

        public class HistoryProviderParameters
        {
            public Guid? ProjectId { get; set; }
            public Guid? DataPointId { get; set; }
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string PropertyName { get; set; }
        }
    }
}
