/*
 * Request for one part of a project's data at a time. It carries which part is wanted, a paging
 * window by offset and count, an optional tree id and data point ids, and data versions per
 * module. The project id check is inherited from RequestWithProjectId.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;
using RALROVO.Core.Time;
using RALROVO.Service.Shared;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "getProjectByPartsRequest")]
    public class GetProjectByPartsRequest : RequestWithProjectId
    {
        /// <summary>
        /// Pairs a module type id with a data version string; RetrieveDataVersion looks one up by
        /// module type.
        /// </summary>
        [DataContract(Name = "dataVersionItem")]
        public struct DataVersionItem
        {
            [DataMember(Name = "moduleType")]
            public Guid ModuleType;

            [DataMember(Name = "dataVersion")]
            public string DataVersion;
        }

        public enum PartType
        {
            DataPoints = 0,
            ModuleIntros = 1,
            DataTrees = 2
        }

        [DataMember(Name = "partType")]
        public PartType Part;

        [DataMember(Name = "offset")]
        public int Offset;

        [DataMember(Name = "count")]
        public int Count;

        [DataMember(Name = "treeId")]
        public string TreeId;

        [DataMember(Name = "dpIds")]
        public Guid[] DpIds;

        [DataMember(Name = "dataVersions")]
        public DataVersionItem[] DataVersionItems;

        /// <summary>
        /// Scans the items in array order and returns the DataVersion of the first matching
        /// ModuleType, so with duplicates the earlier entry wins. Null items, an empty array or no
        /// match give null.
        /// </summary>
        public static string RetrieveDataVersion(DataVersionItem[] items, Guid moduleType)
        {
            if (items != null && items.Length > 0)
            { 
                for (int idx = 0; idx < items.Length; idx++)
                {
                    if (items[idx].ModuleType == moduleType)
                    {
                        return items[idx].DataVersion;
                    }
                }
            }

            return null;
        }
    }
}
