/*
 * Data-contract record pairing an alarm point id with a metadata item and a Remove flag, as
 * returned by IServer.GetChangedMetadata.
 */
using System.Runtime.Serialization;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.AlarmServer.Shared.Data
{
    [DataContract]
    public struct MetadataChangeItem
    {
        [DataMember]
        public string AlarmPointId;

        [DataMember]
        public bool Remove;

        [DataMember]
        public MetadataItem Item;

        public MetadataChangeItem(string alarmPointId, MetadataItem item, bool remove)
        {
            AlarmPointId = alarmPointId;
            Item = item;
            Remove = remove;
        }
    }
}
