/*
 * A per-project list of TorsaRix profiles that can be serialized and merged with another instance
 * of the same type. ReadFrom and WriteTo handle the list under the store-db namespace, Merge
 * appends another configuration's profiles, and GetProfile finds one by id. Because this is a
 * struct, Merge changes the instance it runs on. When Merge is called through IMergeable on a
 * boxed value, the change lands in that box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

// ReSharper disable once CheckNamespace

namespace RALROVO.SCADA.History.BasicPack.Shared
{
    [SerializationGuid("7B2FEC5C-4BC4-4314-8C04-4C9CBAE8BF1A")]
    public struct ProjectTorsaRixConfiguration : IMergeableAndSerializable
    {
        public TorsaRixProfile[] Profiles;

        public void ReadFrom(IReader reader)
        {
            var profiles = reader.ReadListOfObjects<TorsaRixProfile>(TorsaRixProfile.TorsaRixConfigurationProfileXmlNamespace,"profiles","profile");
            // The null-conditional keeps Profiles null when the reader returns no list.
            this.Profiles = profiles?.ToArray();
        }

        public void WriteTo(IWriter writer)
        {
            if (Profiles != null)
            {
                writer.WriteListOfAbstractObjects(TorsaRixProfile.TorsaRixConfigurationProfileXmlNamespace, "profiles",
                    "profile", Profiles);
            }
        }

        public string DefaultName =>
            "rcwdbCfgForProj";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public static Guid PluginDataTypeId => SerializationGuidAttribute.GetTypeGuid(typeof(ProjectTorsaRixConfiguration));

        public bool Merge(IMergeable other)
        {
            // Only another ProjectTorsaRixConfiguration merges; any other type returns false and
            // leaves Profiles untouched.
            if (other is ProjectTorsaRixConfiguration)
            {
                var otherConfiguration = (ProjectTorsaRixConfiguration) other;

                // Appends the other configuration's profiles after this one's without checking
                // ids. For example, [A] merged with [B, A2] gives [A, B, A2] even if A and A2
                // share an id, and two null arrays give an empty array.
                var mergedProfiles = new List<TorsaRixProfile>(Profiles ?? new TorsaRixProfile[0]);
                if (otherConfiguration.Profiles != null)
                {
                    mergedProfiles.AddRange(otherConfiguration.Profiles);
                }
                Profiles = mergedProfiles.ToArray();

                return true;
            }
            else
            {
                return false;
            }
        }

        public TorsaRixProfile GetProfile(string profileId)
        {
            // Returns the first profile whose Id matches by string equality. A null or empty
            // array, or no match, gives null.
            return this.Profiles?.Length > 0
                ? this.Profiles.FirstOrDefault(i => i.Id == profileId)
                : null;
        }
    }
}
