/*
 * Requests subscriptions for a set of projects and data points, and can build a copy narrowed to
 * given projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public class GetSubscriptionRequestV3 : ProjectIdsIncludedRequest
    {
        public Guid[] ProjectIds;
        public Guid[] DpIds;

        public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
        {
            var result = new GetSubscriptionRequestV3();

            // Dp ids are not filtered by project, and the copy shares this array.
            result.DpIds = DpIds;
            // With a null project list, the copy keeps all project ids.
            if (projectIds != null && ProjectIds != null)
                result.ProjectIds = ProjectIds.Where(x => projectIds.Contains(x)).ToArray();
            else
                result.ProjectIds = ProjectIds;
            return result;
        }

        public override List<Guid> GetProjectIdsFromData()
        {
            // Repeated ids are kept here, unlike in the alarm history request.
            if (ProjectIds != null)
                return ProjectIds.ToList();
            else
                return new List<Guid>();
        }
    }
}
