/*
 * Holds a project's schema collection and a write-only summary of its schema counts. It also
 * defines the request contracts for schema, image and data point calls, and the payloads sent back
 * to clients. ProjectSchemas keeps schemas keyed by Id, tag groups that reference them and a slide
 * show. When written, it runs schemas and groups through its rights table and emits only the
 * filtered results. GetUsedProjectsDataPointsResult is filled by repeated AddUsedDp calls, each of
 * which resolves a data point through the server environment and checks view rights.
 * StripToOffsetAndCount then cuts the collected points down to one page before WriteTo emits them.
 */
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Serialization.IO;
using RALROVO.SCADA.Modules.Schemas.AutoPlay;
using RALROVO.SCADA.Modules.Schemas.Rights;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Modules.Schemas
{
    /// <summary>
    /// Write-only summary of a project's total schema count and allowed schema count, emitted as
    /// two attributes.
    /// </summary>
    [SerializationGuidAttribute(ProjectSchemaInfoGuidString)]
    public class ProjectSchemaInfo : IRalrovoSerializable, IDataVersion
    {
        private const string ProjectSchemaInfoGuidString = "AA8818CE-D47D-41FF-9BE5-3DE9F34D7EBF";
        public readonly int TotalSchemasCount;
        public readonly int TotalAllowedSchemasCount;
        private string m_DataVersion;

        public ProjectSchemaInfo(int totalSchemasCount, int totalAllowedSchemasCount)
        {
            TotalSchemasCount = totalSchemasCount;
            TotalAllowedSchemasCount = totalAllowedSchemasCount;
            // The version string is the allowed count, then the total, separated by a comma; for
            // example, 3 allowed of 5 gives "3,5", so it changes whenever either count changes.
            m_DataVersion = string.Format("{0},{1}", totalAllowedSchemasCount, totalSchemasCount);
        }

        public string DefaultName { get { return "projectSchemaInfo"; } }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DataVersion { get => m_DataVersion; set => m_DataVersion = value; }

        public void ReadFrom(IReader reader)
        {
            // Only WriteTo is implemented, so this type cannot be rebuilt from serialized data and
            // any read attempt throws.
            throw new NotSupportedException();
        }

        public void WriteTo(IWriter writer)
        {
            // Both counts are written as attributes in the schemas namespace, with -1 passed as
            // the writer's default value.
            writer.WriteValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "totalAllowedSchemasCount", TotalAllowedSchemasCount, -1);
            writer.WriteValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "totalSchemasCount", TotalSchemasCount, -1);
        }
    }

    /// <summary>
    /// Holds a project's schemas keyed by Id, the tag groups that reference them, a slide show, and
    /// the rights table that WriteTo uses to filter what it emits.
    /// </summary>
    [SerializationGuidAttribute(ProjectSchemasGuidString)]
    public class ProjectSchemas : IRalrovoSerializable, IDataVersion
    {
        public static readonly Guid ProjectSchemasSerializationGuid = new Guid(ProjectSchemasGuidString);

        private const string ProjectSchemasGuidString = "1FE100D2-2DBE-4737-BB10-7CF2A19123B2";
        public const string SchemasFileXmlNamespace = "http://dev.vendor.example/scada/schemas";
        private string m_DataVersion;

        /// <summary>
        /// Set only by the rights-table constructor or the SchemaRightsTable property; it stays
        /// null after the other constructors and after ReadFrom.
        /// </summary>
        private GenericEffectiveRightsTable m_SchemaRightsTable;
        /// <summary>
        /// Keyed by Schema.Id; because entries are added with Dictionary.Add, a second schema with
        /// an Id already present throws ArgumentException.
        /// </summary>
        private Dictionary<Guid, Schema> m_Schemas;
        private List<TaggableGroup<TaggableSchemaItem>> m_SchemaGroups;
        private SchemaSlideShow m_SlideShow;

        public string DataVersion { get => m_DataVersion; set => m_DataVersion = value; }

        public SchemaSlideShow SlideShow { get => m_SlideShow; set => m_SlideShow = value; }

        /// <summary>
        /// Every collection and the slide show start non-null here; the other two constructors
        /// chain to this one before setting their own field.
        /// </summary>
        public ProjectSchemas()
        {
            m_Schemas = new Dictionary<Guid, Schema>();
            m_SchemaGroups = new List<TaggableGroup<TaggableSchemaItem>>();
            m_SlideShow = new SchemaSlideShow();
        }

        public ProjectSchemas(string dataVersion)
            : this()
        {
            DataVersion = dataVersion;
        }

        public ProjectSchemas(GenericEffectiveRightsTable schemaRightsTable)
            : this()
        {
            m_SchemaRightsTable = schemaRightsTable;
        }

        public IEnumerable<Schema> Schemas => m_Schemas.Values;
        public List<TaggableGroup<TaggableSchemaItem>> SchemaGroups => m_SchemaGroups;

        /// <summary>
        /// Returns null instead of throwing when no schema has the given Id.
        /// </summary>
        public Schema this[Guid id]
        {
            get
            {
                Schema schema;
                if (m_Schemas.TryGetValue(id, out schema))
                    return schema;
                else
                    return null;
            }
        }

        public GenericEffectiveRightsTable SchemaRightsTable { get => m_SchemaRightsTable; set => m_SchemaRightsTable = value; }

        public void AddSchema(Schema schema)
        {
            m_Schemas.Add(schema.Id, schema);
        }

        public void AddSchemaGroup(TaggableGroup<TaggableSchemaItem> group)
        {
            m_SchemaGroups.Add(group);
        }

        /// <summary>
        /// A null sequence is ignored, but a duplicate Id, whether within the sequence or against
        /// stored schemas, throws from Dictionary.Add.
        /// </summary>
        internal void AddRange(IEnumerable<Schema> schemas)
        {
            if (schemas != null)
                foreach (var schema in schemas)
                    m_Schemas.Add(schema.Id, schema);
        }

        /// <summary>
        /// Returns false and changes nothing when the Id is unknown; the rename itself is done by
        /// the schema object.
        /// </summary>
        public bool RenameSchema(Guid schemaId, string newName)
        {
            if (m_Schemas.ContainsKey(schemaId))
            {
                m_Schemas[schemaId].Rename(newName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Group entries pointing at the schema are purged from every group and its subgroups
        /// before the dictionary entry goes, so groups are not left referencing a removed schema;
        /// an unknown Id returns false without touching the groups.
        /// </summary>
        public bool RemoveSchema(Guid schemaId)
        {
            if (m_Schemas.ContainsKey(schemaId))
            {
                foreach (var group in m_SchemaGroups)
                    group.RemoveElementFromGroupAndSubgroups(item => item.Schema.Id == schemaId);
                m_Schemas.Remove(schemaId);
                return true;
            }
            return false;
        }

        public string DefaultName { get { return "schemaCollection"; } }

        public void ReadFrom(IReader reader)
        {
            // A missing dataVersion attribute reads as an empty string.
            m_DataVersion = reader.ReadValueAsAttribute(SchemasFileXmlNamespace, "dataVersion", string.Empty);
            var schemas = reader.ReadListOfObjects<Schema>(SchemasFileXmlNamespace, "schemas", "schema");
            // The dictionary is replaced rather than cleared, so schemas held before the read are
            // dropped.
            m_Schemas = new Dictionary<Guid, Schema>();
            AddRange(schemas);
            m_SchemaGroups = new List<TaggableGroup<TaggableSchemaItem>>(
                reader.ReadListOfObjects<TaggableGroup<TaggableSchemaItem>>(SchemasFileXmlNamespace, "schemaGroups", "group"));
            // The slide show becomes null when the element is absent, whereas the default
            // constructor always creates one.
            m_SlideShow = reader.ReadObject<SchemaSlideShow>(SchemasFileXmlNamespace, "slideShow", null);
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void WriteTo(IWriter writer)
        {
            // A null DataVersion is written as an empty string, matching what ReadFrom yields for
            // a missing attribute.
            writer.WriteValueAsAttribute(SchemasFileXmlNamespace, "dataVersion", DataVersion ?? string.Empty, string.Empty);
            IEnumerable<TaggableGroup<TaggableSchemaItem>> wrGrp;
            // The rights table and every schema permission prototype decide which schemas and
            // groups are written; each output sequence may come back null, and a null one skips
            // its list element.
            Shared.Data.TaggableItem.FilterData(m_SchemaRightsTable, m_Schemas.Values, out IEnumerable<Schema> wrSchemas, m_SchemaGroups, out wrGrp, SchemaPermissionItem.AllAvailablePermissionItemPrototypes);
            if (wrSchemas != null)
                writer.WriteListOfObjects(SchemasFileXmlNamespace, "schemas", "schema", wrSchemas);
            if (wrGrp != null)
                writer.WriteListOfObjects(SchemasFileXmlNamespace, "schemaGroups", "group", wrGrp);
            if (m_SlideShow != null)
            {
                // The filtered schema list sits in SerializationParameters only while the slide
                // show is written, so the slide show's serialization can look it up; it is removed
                // afterwards so later objects written with this writer do not see it.
                writer.SerializationParameters.SetData("filteredSchemas", wrSchemas);
                writer.WriteObject(SchemasFileXmlNamespace, "slideShow", m_SlideShow);
                writer.SerializationParameters.RemoveData("filteredSchemas");
            }
        }
    }

    #region Network classes
    /// <summary>
    /// These contracts carry the project Id from RequestWithProjectId plus their own fields; the
    /// DataMember names fix the field names on the wire.
    /// </summary>
    [DataContract(Name = "getSchemaRequest")]
    public class GetSchemaRequest : RequestWithProjectId
    {
        [DataMember(Name = "schemaId")] public Guid SchemaId;
    }

    [DataContract(Name = "getSchemaImageRequest")]
    public class GetSchemaImageRequest : RequestWithProjectId
    {
        [DataMember(Name = "resource")] public string Resource;
    }

    [DataContract(Name = "getSchemaImageResult")]
    public class GetSchemaImageResult
    {
        [DataMember(Name = "contentType")] public string ContentType;
        [DataMember(Name = "data")] public byte[] Data;
    }


    [DataContract(Name = "getDataOccurrencesRequest")]
    public class GetDataOccurrencesRequest : RequestWithProjectId
    {
        [DataMember(Name = "dpIds")] public List<Guid> DpIds;
    }

    [DataContract(Name = "getSchemaValuesRequest")]
    public class GetSchemaValuesRequest : RequestWithProjectId
    {
        [DataMember(Name = "schemaId")] public Guid SchemaId;
        [DataMember(Name = "changeTimeLimit")] public DateTime ChangeTimeLimit;
        /// <summary>
        /// Offset and Count are paging fields of the request.
        /// </summary>
        [DataMember(Name = "offset")] public int Offset;
        [DataMember(Name = "count")] public int Count;
    }

    [DataContract(Name = "getSchemaDataPointsRequest")]
    public class GetSchemaDataPointsRequest : RequestWithProjectId
    {
        [DataMember(Name = "schemaId")] public Guid SchemaId;
        [DataMember(Name = "offset")] public int Offset;
        [DataMember(Name = "count")] public int Count;
    }
    #endregion

    #region Management
    [DataContract(Name = "removeSchemaRequest")]
    public class RemoveSchemaRequest : RequestWithProjectId
    {
        [DataMember(Name = "schemaId")] public Guid SchemaId;
    }

    [DataContract(Name = "removeAllSchemasRequest")]
    public class RemoveAllSchemasRequest : RequestWithProjectId { }

    [DataContract(Name = "removeImageRequest")]
    public class RemoveImageRequest : RequestWithProjectId
    {
        [DataMember(Name = "fileName")] public string FileName;
    }

    [DataContract(Name = "removeAllImagesRequest")]
    public class RemoveAllImagesRequest : RequestWithProjectId { }

    [DataContract(Name = "cleanImagesRequest")]
    public class CleanImagesRequest : RequestWithProjectId { }

    [DataContract(Name = "getProjectAllImagesRequest")]
    public class GetProjectAllImagesRequest : RequestWithProjectId { }
    #endregion


    #region Send to client

    /// <summary>
    /// Write-only pairing of a data point Id with property names; the names list is left out when
    /// null.
    /// </summary>
    [SerializationGuidAttribute("E49ECECF-2637-452A-91F9-593F429F887B")]
    public struct DataPointUsedProperties : IRalrovoSerializable
    {
        public Guid DpId;
        public List<string> PropertyNames;

        public void ReadFrom(IReader reader)
        {
            throw new NotSupportedException();
        }

        public string DefaultName
        {
            get { return "dataPointUsedProperties"; }
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "dpId", DpId, Guid.Empty);
            if (PropertyNames != null)
            {
                writer.WriteListOfValues("http://dev.vendor.example/scada/datapoints", "propNames", "propName", PropertyNames);
            }
        }
    }

    /// <summary>
    /// Groups DataPointUsedProperties entries under a project Id; like that struct, it is
    /// write-only.
    /// </summary>
    [SerializationGuidAttribute("8C961140-03C3-486B-AA86-EB8937398CD5")]
    public struct ProjectUsedProperties : IRalrovoSerializable
    {
        public Guid ProjectId;
        public List<DataPointUsedProperties> DataPointProperties;

        public string DefaultName
        {
            get { return "projectUsedProperties"; }
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void ReadFrom(IReader reader)
        {
            throw new NotSupportedException();
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "projId", ProjectId, Guid.Empty);
            if (DataPointProperties != null)
            {
                writer.WriteListOfObjects("http://dev.vendor.example/scada/datapoints", "dpProps", "dpp", DataPointProperties);
            }
        }
    }

    /// <summary>
    /// A project Id with descriptors of the data points it uses; unlike the two structs above, it
    /// can be read back.
    /// </summary>
    [SerializationGuidAttribute("18B228E7-8F4F-4796-8A71-940652C34C8A")]
    public struct ProjectUsedDataPoints : IRalrovoSerializable
    {
        public Guid ProjectId;
        public List<DataPointDescriptor> DataPoints;

        public string DefaultName
        {
            get { return "projectUsedDataPoints"; }
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "projId", Guid.Empty);
            var data = reader.ReadListOfObjects<DataPointDescriptor>("http://dev.vendor.example/scada/datapoints", "dps", "dp");
            // Reset first so that an absent list reads as null rather than keeping an earlier
            // value.
            DataPoints = null;
            if (data != null)
            {
                DataPoints = new List<DataPointDescriptor>(data);
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "projId", ProjectId, Guid.Empty);
            if (DataPoints != null)
            {
                writer.WriteListOfObjects("http://dev.vendor.example/scada/datapoints", "dps", "dp", DataPoints);
            }
        }
    }

    /// <summary>
    /// A project Id with one DataPointValues object, read and written as a child element.
    /// </summary>
    [SerializationGuidAttribute("3A2E855E-6709-46AD-990B-D91E3AB8D95D")]
    public struct ProjectDataPointValues : IRalrovoSerializable
    {
        public Guid ProjectId;
        public Shared.Data.DataPointValues DPValues;

        public string DefaultName
        {
            get { return "projectDataPointValues"; }
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "projId", Guid.Empty);
            DPValues = reader.ReadObject<Shared.Data.DataPointValues>("http://dev.vendor.example/scada/datapoints", "dpVals");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "projId", ProjectId, Guid.Empty);
            writer.WriteObject("http://dev.vendor.example/scada/datapoints", "dpVals", DPValues);
        }
    }

    /// <summary>
    /// Paged list of data points used across projects: the AddUsedDp methods collect descriptors
    /// per project, StripToOffsetAndCount cuts them to the requested page and sets the totals, and
    /// WriteTo emits the result.
    /// </summary>
    [SerializationGuidAttribute("489CE779-A13A-4B58-A065-99985D84E2E0")]
    public class GetUsedProjectsDataPointsResult : IRalrovoSerializable
    {
        private List<ProjectUsedDataPoints> m_ProjectUsedDp;
        public IEnumerable<ProjectUsedDataPoints> ProjectUsedDp => m_ProjectUsedDp;
        public int Count => m_Count;
        public int TotalCount => m_TotalCount;
        public int Offset => m_Offset;
        public int NextOffset => m_NextOffset;

        private int m_Count;
        private int m_Offset;
        private int m_TotalCount;
        private int m_NextOffset;

        /// <summary>
        /// Only the four-argument constructor sets these, and AddUsedDpAsync depends on them; an
        /// instance built with the parameterless constructor leaves them null.
        /// </summary>
        private RALROVO.SCADA.Shared.Plugins.IServerEnvironment m_ServerEnvironment;
        private RALROVO.Core.Access.Client.ServerCredentials m_Credentials;

        /// <summary>
        /// Leaves every field unset; ReadFrom fills the paging values and the project list.
        /// </summary>
        public GetUsedProjectsDataPointsResult()
        {

        }

        public GetUsedProjectsDataPointsResult(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment, int offset, int count)
        {
            m_Count = count;
            m_Offset = offset;
            m_ServerEnvironment = serverEnvironment;
            m_Credentials = credentials;
        }

        /// <summary>
        /// Synchronous wrapper that blocks the caller until AddUsedDpAsync has finished.
        /// </summary>
        public void AddUsedDp(Guid projectId, Guid dpId)
        {
            System.Threading.Tasks.Task.WaitAll(AddUsedDpAsync(projectId, dpId));
        }
        public async System.Threading.Tasks.Task AddUsedDpAsync(Guid projectId, Guid dpId)
        {
            // The list is created on first use, so ProjectUsedDp is null until something is added
            // or read.
            if (m_ProjectUsedDp == null)
            {
                m_ProjectUsedDp = new List<ProjectUsedDataPoints>();
            }
            // The lookup is skipped when this project already lists the data point, so each data
            // point appears at most once per project.
            if (m_ProjectUsedDp.FindIndex(x => x.ProjectId == projectId && x.DataPoints.FindIndex(d => d.Dp.Id == dpId) >= 0) == -1)
            {
                RALROVO.SCADA.Shared.RemoteAccess.DataPointDescriptor dpDesc = default(RALROVO.SCADA.Shared.RemoteAccess.DataPointDescriptor);
                RALROVO.SCADA.Shared.Data.DataPoint dp = null;
                try
                {
                    // The data point is looked up inside the server's data operation for the
                    // project. It is kept only with view permission, and two more permissions
                    // become the descriptor's flags for action properties and alarm actions.
                    await m_ServerEnvironment.DoOperationWithDataAsync(m_Credentials, projectId, delegate (RALROVO.SCADA.Shared.Data.DataOperationContext operationContext)
                    {
                        dp = operationContext.ProjectData[dpId];
                        if (dp != null)
                        {
                            // Without view permission, dp is reset to null, so nothing is added
                            // below.
                            if (operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                            {
                                dpDesc = new RALROVO.SCADA.Shared.RemoteAccess.DataPointDescriptor(dp, operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.UseActionPropertiesItem), operationContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ExecuteAlarmActionsItem));
                            }
                            else
                                dp = null;
                        }
                    });
                }
                catch
                {

                }
                // Exceptions from the data operation are caught and ignored; an add happens only
                // when dp is non-null at this point.
                if (dp != null)
                {
                    // When no entry matches, Find returns the default struct, whose ProjectId is
                    // Guid.Empty, so the comparison below separates a found project from a missing
                    // one.
                    var projs = m_ProjectUsedDp.Find(x => x.ProjectId == projectId);
                    if (projs.ProjectId == projectId)
                    {
                        if (projs.DataPoints == null)
                        {
                            projs.DataPoints = new List<RALROVO.SCADA.Shared.RemoteAccess.DataPointDescriptor>();
                        }
                        // The struct copy holds the same List reference as the stored entry, so
                        // this Add updates the entry inside m_ProjectUsedDp.
                        projs.DataPoints.Add(dpDesc);
                    }
                    else
                    {
                        // The first data point for a project starts a new entry holding just that
                        // descriptor.
                        m_ProjectUsedDp.Add(new ProjectUsedDataPoints
                        {
                            ProjectId = projectId,
                            DataPoints = new List<RALROVO.SCADA.Shared.RemoteAccess.DataPointDescriptor>()
                                {
                                    dpDesc
                                }
                        });
                    }
                }
            }

        }

        /// <summary>
        /// Keeps only the points from position Offset up to Offset+Count, counted across projects
        /// in list order. It sets TotalCount to every collected point and NextOffset to the next
        /// page start, or -1. Example: with Offset 3 and Count 4, project A has 2 points and
        /// project B has 5. A is skipped (curOffset 2), then B skips 1 and takes 4, so curOffset
        /// reaches 7. That equals the total of 7, so NextOffset becomes -1.
        /// </summary>
        public void StripToOffsetAndCount()
        {
            if (m_ProjectUsedDp != null)
            {
                int curOffset = 0;
                m_TotalCount = 0;
                // The total counts every collected point before any are dropped.
                m_ProjectUsedDp.ForEach(x => { m_TotalCount += x.DataPoints.Count; });
                List<ProjectUsedDataPoints> data = new List<ProjectUsedDataPoints>();
                foreach (var projDps in m_ProjectUsedDp)
                {
                    // A project lying wholly before the window only advances the running position.
                    if (curOffset + projDps.DataPoints.Count <= m_Offset)
                    {
                        curOffset += projDps.DataPoints.Count;
                    }
                    else
                    {
                        // Skip drops this project's points that fall before the window; Take is
                        // capped by Count and by what remains of the window, so a page spanning
                        // several projects holds a partial entry for each.
                        data.Add(new ProjectUsedDataPoints { ProjectId = projDps.ProjectId, DataPoints = new List<RALROVO.SCADA.Shared.RemoteAccess.DataPointDescriptor>(projDps.DataPoints.Skip(Math.Max(0, m_Offset - curOffset)).Take(Math.Min(m_Count, m_Offset + m_Count - curOffset))) });
                        // Advances past the skipped points and the points actually taken, which
                        // can be fewer than requested when the project runs out.
                        curOffset += Math.Max(0, m_Offset - curOffset) + Math.Min(Math.Min(m_Count, m_Offset + m_Count - curOffset), projDps.DataPoints.Count - Math.Max(0, m_Offset - curOffset));
                        // Stops once the end of the window is reached, so later projects are
                        // dropped from the page.
                        if (curOffset >= m_Offset + m_Count)
                        {
                            break;
                        }
                    }
                }
                // -1 marks the last page; otherwise NextOffset is the first position not returned.
                if (curOffset >= m_TotalCount)
                {
                    m_NextOffset = -1;
                }
                else
                {
                    m_NextOffset = curOffset;
                }
                // The collected list is replaced by the page, so calling this method twice would
                // page the already stripped data.
                m_ProjectUsedDp = data;
            }
        }

        public string DefaultName => "getUsedProjectsDataPointsResult";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            m_Offset = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "offset", 0);
            m_Count = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "count", 0);
            m_TotalCount = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "totalCount", 0);
            // Absent attributes read as 0, including nextOffset, whereas StripToOffsetAndCount
            // uses -1 to mean that no page follows.
            m_NextOffset = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/datapoints", "nextOffset", 0);
            var data = reader.ReadListOfObjects<ProjectUsedDataPoints>("http://dev.vendor.example/scada/datapoints", "projects", "p");
            m_ProjectUsedDp = null;
            if(data != null)
            {
                m_ProjectUsedDp = new List<ProjectUsedDataPoints>(data);
            }
        }

        public void WriteTo(IWriter writer)
        {
            // The paging attributes are written with 0 as their default, matching ReadFrom; the
            // project list is left out when null.
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "offset", m_Offset, 0);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "count", m_Count, 0);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "totalCount", m_TotalCount, 0);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/datapoints", "nextOffset", m_NextOffset, 0);
            if (m_ProjectUsedDp != null)
            {
                writer.WriteListOfObjects("http://dev.vendor.example/scada/datapoints", "projects", "p", m_ProjectUsedDp);
            }
        }
    }
    #endregion
}
