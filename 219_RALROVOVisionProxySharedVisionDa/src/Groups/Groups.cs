/*
 * Wraps a list of Group values as one serializable object, read and written under the names groups
 * and group.
 */
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.Groups
{
    [SerializationGuid ("B5329BDC-67AC-48EF-970D-394F9EF867FC")]
    public struct Groups:IRalrovoSerializable
    {
        public List<Group> GroupsList;

        public string DefaultName => "jalmeDorDataPointGroups";

        public void ReadFrom (IReader reader)
        {
            // If the reader returns null, GroupsList keeps its previous value, which is null on a
            // fresh struct; otherwise the items are copied into a new list.
            var gr = reader.ReadListOfObjects<Group> ("http://schemas.example/vision-proxy", "groups", "group", null);
            if (gr != null)
            {
                GroupsList = new List<Group> ();
                GroupsList.AddRange (gr);
            }
        }
        public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid (GetType());
        public void WriteTo (IWriter writer)
        {
            // A null list writes nothing at all.
            if (GroupsList != null)
                writer.WriteListOfObjects ("http://schemas.example/vision-proxy", "groups", "group",
                    GroupsList);
        }
    }
}
