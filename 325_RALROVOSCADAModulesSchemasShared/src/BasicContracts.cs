/*
 * Defines the data-contract request and result types the schema module exchanges remotely. The
 * Name in each DataContract and DataMember fixes the wire name, so renaming a C# member keeps the
 * format but changing a Name string changes it. Most requests derive from RequestWithProjectId and
 * add only the schema, image, file or data point ids they target. The four empty ones carry
 * nothing beyond that base. The V3 values request instead derives from ProjectIdIncludedRequest
 * and declares its own project id member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    [DataContract(Name = "getSchemaRequest")]
    public class GetSchemaRequest : RequestWithProjectId
    {
        [DataMember(Name = "schemaId")]
        public Guid SchemaId;
    }

    [DataContract(Name = "getSchemaImageRequest")]
    public class GetSchemaImageRequest : RequestWithProjectId
    {
        [DataMember(Name = "resource")]
        public String Resource;
    }

    /// <summary>
    /// Pairs the raw image bytes in Data with the ContentType string that describes them, so the
    /// two are filled together.
    /// </summary>
    [DataContract(Name = "getSchemaImageResult")]
    public class GetSchemaImageResult
    {
        [DataMember(Name = "contentType")]
        public String ContentType;
        [DataMember(Name = "data")]
        public Byte[] Data;
    }

    [DataContract(Name = "getDataOccurrencesRequest")]
    public class GetDataOccurrencesRequest : RequestWithProjectId
    {
        [DataMember(Name = "dpIds")]
        public List<Guid> DpIds;
    }

    [DataContract(Name = "getSchemaValuesRequest")]
    public class GetSchemaValuesRequest : RequestWithProjectId
    {
        [DataMember(Name = "schemaId")]
        public Guid SchemaId;
        /// <summary>
        /// ChangeTimeLimit, Offset and Count are the filter and paging window for one schema's
        /// values. Offset and Count are plain Int32 with no range check here, so negative values
        /// pass through unchanged.
        /// </summary>
        [DataMember(Name = "changeTimeLimit")]
        public DateTime ChangeTimeLimit;
        [DataMember(Name = "offset")]
        public Int32 Offset;
        [DataMember(Name = "count")]
        public Int32 Count;
    }

    [DataContract(Name = "getSchemaValuesRequestV3")]
    public class GetSchemaValuesRequestV3 : Core2.Rest.RemoteData.ProjectIdIncludedRequest
    {
        /// <summary>
        /// The project id is a serialized member of this type under the wire name "projId" rather
        /// than inherited. GetProjectId returns it so code working with the base type can read the
        /// project from this request.
        /// </summary>
        [DataMember(Name = "projId")]
        public Guid ProjectId;
        [DataMember(Name = "schemaId")]
        public Guid SchemaId;
        [DataMember(Name = "changeTimeLimit")]
        public DateTime ChangeTimeLimit;
        [DataMember(Name = "offset")]
        public Int32 Offset;
        [DataMember(Name = "count")]
        public Int32 Count;

        public override Guid GetProjectId()
        {
            return ProjectId;
        }
    }

    [DataContract(Name = "getSchemaDataPointsRequest")]
    public class GetSchemaDataPointsRequest : RequestWithProjectId
    {
        [DataMember(Name = "schemaId")]
        public Guid SchemaId;
        [DataMember(Name = "offset")]
        public Int32 Offset;
        [DataMember(Name = "count")]
        public Int32 Count;
    }

    [DataContract(Name = "removeSchemaRequest")]
    public class RemoveSchemaRequest : RequestWithProjectId
    {
        [DataMember(Name = "schemaId")]
        public Guid SchemaId;
    }

    /// <summary>
    /// Empty body: the request names only the project supplied by RequestWithProjectId.
    /// </summary>
    [DataContract(Name = "removeAllSchemasRequest")]
    public class RemoveAllSchemasRequest : RequestWithProjectId
    {

    }

    [DataContract(Name = "removeImageRequest")]
    public class RemoveImageRequest : RequestWithProjectId
    {
        [DataMember(Name = "fileName")]
        public String FileName;
    }

    [DataContract(Name = "removeAllImagesRequest")]
    public class RemoveAllImagesRequest : RequestWithProjectId
    {

    }

    [DataContract(Name = "cleanImagesRequest")]
    public class CleanImagesRequest : RequestWithProjectId
    {

    }

    [DataContract(Name = "getProjectAllImagesRequest")]
    public class GetProjectAllImagesRequest : RequestWithProjectId
    {

    }
}
