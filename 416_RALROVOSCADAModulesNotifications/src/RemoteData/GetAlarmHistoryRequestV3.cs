/*
 * Requests alarm history for a time range, with a list of data point ids per project. As a
 * ProjectIdsIncludedRequest it reports the projects it covers and can build a copy narrowed to
 * given projects, which keeps From and To.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public class GetAlarmHistoryRequestV3 : ProjectIdsIncludedRequest
    {
        public GetAlarmHistoryRequestV3ProjectFilter[] ProjectFilter;

        public DateTime From;
        public DateTime To;

        public GetAlarmHistoryRequestV3()
            : base()
        {
        }

        public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
        {
            var result = new GetAlarmHistoryRequestV3();
            result.From = this.From;
            result.To = this.To;
            // With a null project list or no filters, the copy shares this request's filter array;
            // otherwise filters for projects A and B narrowed to [B] keep only B's entry.
            if (projectIds != null && this.ProjectFilter != null)
                result.ProjectFilter = this.ProjectFilter.Where(x => projectIds.Contains(x.ProjectId)).ToArray();
            else
                result.ProjectFilter = this.ProjectFilter;
            return result;
        }

        public override List<Guid> GetProjectIdsFromData()
        {
            if (ProjectFilter == null)
                return new List<Guid>();
            // Distinct makes two filters for the same project yield one id.
            return ProjectFilter.Select(x => x.ProjectId).Distinct().ToList();
        }
    }



    public class GetAlarmHistoryRequestV3ProjectFilter
    {
        public Guid ProjectId;
        public Guid[] DpIds;
    }
}
