/*
 * A favorites query request that can be split per project. GetProjectIdsFromData reads the project
 * ids from the "pId" entry of Filter. GetFilteredRequestByProject builds a copy whose "pId" entry
 * keeps only the ids in a given list. SimpleValidate rejects a blank EntityType.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using System.Collections.Generic;
    using RALROVO.Core2.Rest.RemoteData;
    using System;
    using System.Linq;

    /// <summary>
    /// Rest request for getFavorites action.
    /// </summary>
    public class GetFavoritesRequestV3 : ProjectIdsIncludedRequest, ISimpleValidatable
    {

        /// <summary>
        /// The entity type to be filtered.
        /// </summary>
        public string EntityType;

        /// <summary>
        /// Filter to be used. It must not be null. Filter item value is list of strings. It is stored as an array.
        /// </summary>
        public Dictionary<string, List<string>> Filter;

        /// <inheritdoc />
        public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
        {
            var result = new GetFavoritesRequestV3
            {
                EntityType = this.EntityType
            };

            // If either Filter or projectIds is null, the copy keeps only EntityType and its
            // Filter stays null.
            if (Filter != null && projectIds != null)
            {
                result.Filter = new Dictionary<string, List<string>>();
                foreach (var item in Filter)
                {
                    // Only the "pId" entry is narrowed. Every other key is added as the same list
                    // object, shared with this request.
                    if (item.Key == "pId")
                    {
                        var values = new List<string>();
                        foreach (var val in item.Value)
                        {
                            // The "D" format needs the hyphenated 36-character form, so braced or
                            // unhyphenated ids are dropped. Example: pId ["A", "B", "x"] with
                            // projectIds [A] keeps ["A"], as the original string.
                            if (Guid.TryParseExact(val, "D", out var valGuid) && projectIds.Contains(valGuid))
                            {
                                values.Add(val);
                            }
                        }

                        // The key is added even when no value survives, giving an empty list.
                        result.Filter.Add(item.Key, values);
                    }
                    else
                    {
                        result.Filter.Add(item.Key, item.Value);
                    }
                }
            }

            return result;
        }

        /// <inheritdoc />
        public override List<Guid> GetProjectIdsFromData()
        {
            List<string> pIds = null;
            // A missing Filter or "pId" entry gives null. A "pId" list with no parsable values
            // gives an empty list instead.
            Filter?.TryGetValue("pId", out pIds);
            if (pIds == null)
            {
                return null;
            }

            // The set removes duplicate ids, so the returned list has no fixed order.
            var result = new HashSet<Guid>();
            foreach (var s in pIds)
            {
                if (Guid.TryParseExact(s, "D", out Guid projId))
                {
                    result.Add(projId);
                }
            }

            return result.ToList();
        }

        /// <inheritdoc />
        public void SimpleValidate(string path, SimpleValidator validator)
        {
            // A value made only of whitespace fails as well as null or empty.
            if (string.IsNullOrWhiteSpace(EntityType))
            {
                validator.Add("EntityType cannot be empty.");
            }
        }
    }
}
