/*
 * A version-check request split per project by the ProjectId of each item. It collects the
 * distinct project ids and can build a copy holding only the items of the given projects.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;

    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Request for remote action getNewVersionInfo.
    /// </summary>
    public class GetNewVersionInfoRequestV3 : ProjectIdsIncludedRequest
    {
        /// <summary>
        /// List of items to be checked for the newer version.
        /// </summary>
        public GetNewVersionInfoRequestV3Item[] ItemList;

        /// <inheritdoc />
        public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
        {
            var result = new GetNewVersionInfoRequestV3();
            if (projectIds != null && ItemList != null)
            {
                // Items with no ProjectId never match, so they are left out of every filtered
                // copy.
                result.ItemList = ItemList.Where(x => x.ProjectId.HasValue && projectIds.Contains(x.ProjectId.Value)).ToArray();
            }
            else
            {
                // If either list is null, the copy shares this same array unfiltered.
                result.ItemList = this.ItemList;
            }

            return result;
        }

        /// <inheritdoc />
        public override List<Guid> GetProjectIdsFromData()
        {
            if (ItemList != null)
            {
                // Items without a ProjectId are skipped. Duplicates are removed.
                return ItemList.Where(x => x.ProjectId != null).Select(x => x.ProjectId.Value).Distinct().ToList();
            }

            // A null ItemList yields an empty list, not null.
            return new List<Guid>();
        }
    }
}
