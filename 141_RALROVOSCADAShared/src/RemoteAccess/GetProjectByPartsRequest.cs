/*
 * Requests a project piece by piece. Part picks data points, module intros or data trees, and
 * Offset and Count page through that part, with TreeId and DpIds travelling along.
 * DataVersionItems pair module types with data version strings, and RetrieveDataVersion looks one
 * of them up.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Time;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "getProjectByPartsRequest" )]
    public class GetProjectByPartsRequest : RequestWithProjectId
    {
        public enum PartType
        {
            DataPoints,
            ModuleIntros,
            DataTrees
        }

        [DataMember( Name = "partType" )]
        public PartType Part;

        [DataMember( Name = "offset" )]
        public int Offset;

        [DataMember( Name = "count" )]
        public int Count;

        [DataMember( Name = "treeId" )]
        public string TreeId;

        [DataMember( Name = "dpIds" )]
        public Guid[] DpIds;

        [DataContract( Name = "dataVersionItem" )]
        public struct DataVersionItem
        {
            [DataMember( Name = "moduleType" )]
            public Guid ModuleType;
            [DataMember( Name = "dataVersion" )]
            public string DataVersion;
        }



        [DataMember( Name = "dataVersions" )]
        public DataVersionItem[] DataVersionItems;



        /// <summary>
        /// Searches the array in order and returns the version of the first item whose ModuleType
        /// matches. A null array, an empty array or no match gives null, and when module types
        /// repeat the earlier entry wins.
        /// </summary>
        public static string RetrieveDataVersion( DataVersionItem[] items, Guid moduleType )
        {
            if ( items != null && items.Length != 0 )
            {
                for ( int i = 0 ; i < items.Length ; i++ )
                {
                    if ( items[ i ].ModuleType == moduleType )
                    {
                        return items[ i ].DataVersion;
                    }
                }
            }

            return null;
        }
    }
}
