/*
 * Request listing the items and versions the client holds, with helpers to split it by project and
 * to compare a date against a version stored as ticks.
 */
using RALROVO.Core2.Rest;
using RALROVO.Core2.Rest.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public class GetNewVersionInfoRequestV3 : ProjectIdsIncludedRequest
    {
        public GetNewVersionInfoRequestV3Item[] ItemList;

        public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
        {
            var retVal = new GetNewVersionInfoRequestV3();
            if (projectIds != null && ItemList != null)
            {
                // Items with no ProjectId are dropped when filtering; if projectIds or ItemList is
                // null, the new request shares the same ItemList array.
                retVal.ItemList = ItemList.Where(x => x.ProjectId.HasValue ? projectIds.Contains(x.ProjectId.Value) : false).ToArray();

            }
            else
            {
                retVal.ItemList = ItemList;
            }
            return retVal;
        }

        public override List<Guid> GetProjectIdsFromData()
        {
            // Returns the distinct project ids of the items that have one, or an empty list when
            // ItemList is null.
            return ItemList != null ? ItemList.Where(x=>x.ProjectId.HasValue).Select(x=>x.ProjectId.Value).Distinct().ToList() : new List<Guid>();
        }
    }

    public class GetNewVersionInfoRequestV3Item : GetNewVersionInfoItemBase
    {
        public String Version;

        public bool CheckDateToVersionAsTicks(DateTime date, bool throwExceptionIfVersionIsNotTicks)
        {
            long ticks = 0L;
            if (!string.IsNullOrEmpty(Version) && !long.TryParse(Version, out ticks) && throwExceptionIfVersionIsNotTicks)
            {
                throw new ArgumentOutOfRangeException("version is out of range");

            }
            // A null, empty or non-numeric Version (when not throwing) leaves ticks at 0, so any
            // date after DateTime.MinValue counts as newer. For example, Version "100" with a date
            // of 150 ticks gives true.
            return date.Ticks > ticks;
        }
    }

}
