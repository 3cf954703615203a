namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using System.Collections.Generic;
    using RALROVO.Core2.Rest.RemoteData;
    using System;
    using System.Linq;

    /// <summary>
    /// Rest request for ModifyFavorites action.
    /// </summary>
    public class ModifyFavoritesRequestV3 : ProjectIdsIncludedRequest, ISimpleValidatable
    {
        /// <summary>
        /// The entity type to be filtered.
        /// </summary>
        public string EntityType;

        /// <summary>
        /// The items to be set. Each item is a dictionary defined by the caller in a request.
        /// This parameter cannot be combined with <see cref="Unset"/>.
        /// </summary>
        public List<Dictionary<string, string>> Set;
        
        /// <summary>
        /// The items to be unset. Each item is a dictionary defined by the caller in a request.
        /// This parameter cannot be combined with <see cref="Set"/>.
        /// </summary>
        public List<Dictionary<string, string>> Unset;
        
        
        /// <summary>
        /// Keeps only items whose "pId" value is in projectIds; items without a "pId" key are
        /// dropped. A null list stays null, so the part request keeps the difference between "not
        /// sent" and "empty".
        /// </summary>
        private List<Dictionary<string, string>> FilterItemsByProjects(List<Dictionary<string, string>> items, HashSet<string> projectIds)
        {
            if (items == null)
            {
                return null;
            }

            var result = new List<Dictionary<string, string>>();
            foreach (var item in items)
            {
                // The lookup relies on the comparer the caller gave the set; here it ignores case,
                // so upper-case and lower-case Guid text both match.
                if (item.TryGetValue("pId", out string pId) && projectIds.Contains(pId))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <inheritdoc />
        public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
        {
            var result = new ModifyFavoritesRequestV3
            {
                EntityType = this.EntityType
            };

            // Ids are formatted in the "D" form and compared without regard to case, so item ids
            // written in that form in either case match. A null projectIds throws here, unlike the
            // other requests.
            var projIdsAsStrings = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var projId in projectIds)
            {
                projIdsAsStrings.Add(projId.ToString("D"));
            }

            result.Set = FilterItemsByProjects(this.Set, projIdsAsStrings);
            result.Unset = FilterItemsByProjects(this.Unset, projIdsAsStrings);

            return result;
        }

        /// <summary>
        /// Adds to the caller's set, so Set and Unset can share one destination and duplicates
        /// merge; items whose "pId" is missing or not in the "D" form are ignored.
        /// </summary>
        private void AddProjectToSet(List<Dictionary<string, string>> items, HashSet<Guid> destProjectIdsSet)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                if (item.TryGetValue("pId", out string pId) && Guid.TryParseExact(pId, "D", out Guid projId))
                {
                    destProjectIdsSet.Add(projId);
                }
            }
        }

        /// <inheritdoc />
        public override List<Guid> GetProjectIdsFromData()
        {
            // Always returns a list, empty when neither Set nor Unset holds a valid project id.
            var result = new HashSet<Guid>();
            AddProjectToSet(this.Set, result);
            AddProjectToSet(this.Unset, result);

            return result.ToList();
        }

        /// <inheritdoc />
        public void SimpleValidate(string path, SimpleValidator validator)
        {
            // Only EntityType is checked; whether Set and Unset are both given is not tested here.
            if (string.IsNullOrWhiteSpace(EntityType))
            {
                validator.Add("EntityType cannot be empty.");
            }
        }
    }
}
