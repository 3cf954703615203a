/*
 * Represents a requirement on one group prototype, optionally limited to write access, and checks
 * it either against one user's read and write groups or against a set of users. Equals and
 * GetHashCode both use the prototype and the flag, so equal keys collide in hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class FeatureMapKey
    {
        public bool WriteOnly { get; private set; }
        public GroupsParametersPrototype GroupPrototype { get; private set; }

        public FeatureMapKey(GroupsParametersPrototype groupPrototype, bool writeOnly = false)
        {
            this.GroupPrototype = groupPrototype;
            this.WriteOnly = writeOnly;
        }

        public override bool Equals(object obj)
        {
            return obj is FeatureMapKey && (((FeatureMapKey)obj).GroupPrototype == this.GroupPrototype) && (((FeatureMapKey)obj).WriteOnly == this.WriteOnly);
        }

        public bool EvaluateUser(IEnumerable<GroupsParameters> readGroups, IEnumerable<GroupsParameters> writeGroups)
        {
            var group = GroupsParametersManager.Current.FindGroupFromPrototype(GroupPrototype, writeGroups);
            // Write groups are searched first, and a match there satisfies any key; read groups
            // are consulted only when the key is not write-only.
            if (!this.WriteOnly && group == null)
                group = GroupsParametersManager.Current.FindGroupFromPrototype(GroupPrototype, readGroups);

            return (group != null);
        }

        public bool EvaluateOccurrence(IEnumerable<UserRightsParameters> users, IEnumerable<GroupsParameters> internalGroups)
        {
            var group = GroupsParametersManager.Current.FindGroupFromPrototype(this.GroupPrototype, internalGroups);
            if (group != null)
            {
                foreach (var user in users)
                {
                    // Write-only keys pass true to GetUserGroups and others pass null; the first
                    // user whose groups contain the matched group ends the search.
                    if (GroupsEditorHelpers.GetUserGroups(user, this.WriteOnly ? (bool?)true : (bool?)null).Contains(group))
                        return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The two multipliers separate keys that differ only in WriteOnly: a prototype hash of
            // 2 gives -74 versus 2654.
            return this.GroupPrototype.GetHashCode()*(this.WriteOnly ? -37 : 1327);
        }
    }
}
