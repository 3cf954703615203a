/*
 * Keeps a project's schemas, the taggable groups that arrange them, a slide show and a rights
 * table, and reads and writes them as one serializable collection. Schemas live both in a list,
 * which keeps insertion order, and in a dictionary keyed by Id for lookup, and each add and remove
 * updates both. The project id and the implicit-domain function are stored and pushed to schemas
 * and groups, both when they are set and when items are added later. WriteTo passes the schemas
 * and groups through a rights filter first, then writes the slide show with the filtered schemas
 * placed in the writer's parameters.
 */
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas.Shared.AutoPlay;
using RALROVO.SCADA.Modules.Schemas.Shared.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    using RALROVO.SCADA.Shared.Data;

    [SerializationGuid(ProjectSchemasGuidString)]
    public class ProjectSchemas : IRalrovoSerializable, IDataVersion
    {
        private const string ProjectSchemasGuidString = "1FE100D2-2DBE-4737-BB10-7CF2A19123B2";

        /// <summary>
        /// Parsed from the same constant the SerializationGuid attribute uses.
        /// </summary>
        public static readonly Guid ProjectSchemasSerializationGuid = new Guid(ProjectSchemasGuidString);
        /// <summary>
        /// ProjectSchemaInfo writes its attributes in this namespace too.
        /// </summary>
        public const string SchemasFileXmlNamespace = "http://dev.jalmedor.eu/scada/schemas";
        private string m_DataVersion;
        public string DataVersion { get => m_DataVersion; set => m_DataVersion = value; }
        /// <summary>
        /// Null unless given through the constructor or the property; WriteTo filters against this
        /// table.
        /// </summary>
        private Core.Access.Control.GenericEffectiveRightsTable m_SchemaRightsTable;

        /// <summary>
        /// m_Schemas and m_SchemasDict must hold the same schemas. The list keeps order for
        /// enumeration and writing, and the dictionary serves Id lookups.
        /// </summary>
        private List<Schema> m_Schemas;
        private Dictionary<Guid, Schema> m_SchemasDict;
        private List<TaggableGroup<TaggableSchemaItem>> m_SchemaGroups;

        private SchemaSlideShow m_SlideShow;
        public SchemaSlideShow SlideShow { get => m_SlideShow; set => m_SlideShow = value; }

        /// <summary>
        /// Null until SetProject is called, so schemas added before that get a null project.
        /// </summary>
        private Guid? m_ProjectId;

        /// <summary>
        /// Null until SetImplicitDomainFunc is called, so groups added before that are handed null
        /// by AddSchemaGroup.
        /// </summary>
        private Func<string> m_GetImplicitDomain = null;

        public ProjectSchemas()
        {
            m_Schemas = new List<Schema>();
            m_SchemasDict = new Dictionary<Guid, Schema>();
            m_SchemaGroups = new List<TaggableGroup<TaggableSchemaItem>>();
            // The constructor starts with an empty slide show, while ReadFrom may replace it with
            // null.
            m_SlideShow = new SchemaSlideShow();
        }

        /// <summary>
        /// Reaches only the schemas already held. Schemas added later pick up the stored id in
        /// AddSchema and AddRange, so either call order puts the schemas on the same project.
        /// </summary>
        public void SetProject(Guid? projectId)
        {
            m_ProjectId = projectId;
            foreach (var schema in m_Schemas)
                schema.SetProject(projectId);
        }

        /// <summary>
        /// Groups added later get the stored function in AddSchemaGroup. Groups loaded by ReadFrom
        /// replace the list without receiving it, so call this again after reading.
        /// </summary>
        public void SetImplicitDomainFunc(Func<string> getImplicitDomain)
        {
            m_GetImplicitDomain = getImplicitDomain;
            if (m_SchemaGroups != null)
            {
                foreach (var group in m_SchemaGroups)
                {
                    // Null entries in the group list are skipped.
                    group?.SetImplicitDomainFunc(getImplicitDomain);
                }
            }
        }

        public ProjectSchemas(string dataVersion) : this()
        {
            m_DataVersion = dataVersion;
        }

        public ProjectSchemas(Core.Access.Control.GenericEffectiveRightsTable schemaRightsTable) : this()
        {
            m_SchemaRightsTable = schemaRightsTable;
        }

        public IEnumerable<Schema> Schemas
        {
            get
            {
                return m_Schemas;
            }
        }

        public List<TaggableGroup<TaggableSchemaItem>> SchemaGroups
        {
            get
            {
                return m_SchemaGroups;
            }
        }

        /// <summary>
        /// Returns null instead of throwing for an unknown Id.
        /// </summary>
        public Schema this[Guid id]
        {
            get
            {
                Schema schema;
                if (m_SchemasDict.TryGetValue(id, out schema))
                    return schema;
                return null;
            }
        }

        public Core.Access.Control.GenericEffectiveRightsTable SchemaRightsTable
        {
            get
            {
                return m_SchemaRightsTable;
            }
            set
            {
                m_SchemaRightsTable = value;
            }
        }

        /// <summary>
        /// A second schema with the same Id makes Dictionary.Add throw, because dictionary keys
        /// must be unique.
        /// </summary>
        public void AddSchema(Schema schema)
        {
            schema.SetProject(m_ProjectId);
            m_Schemas.Add(schema);
            m_SchemasDict.Add(schema.Id, schema);
        }

        public void AddSchemaGroup(TaggableGroup<TaggableSchemaItem> group)
        {
            group.SetImplicitDomainFunc(m_GetImplicitDomain);
            m_SchemaGroups.Add(group);
        }

        /// <summary>
        /// Used by ReadFrom. A null sequence adds nothing, and a duplicate Id throws as in
        /// AddSchema.
        /// </summary>
        internal void AddRange(IEnumerable<Schema> schemas)
        {
            if (schemas != null)
                foreach (var schema in schemas)
                {
                    schema.SetProject(m_ProjectId);
                    m_Schemas.Add(schema);
                    m_SchemasDict.Add(schema.Id, schema);
                }
        }

        /// <summary>
        /// Returns false for an unknown Id; the renaming itself is left to Schema.Rename.
        /// </summary>
        public bool RenameSchema(Guid schemaId, string newName)
        {
            Schema schema;
            if (m_SchemasDict.TryGetValue(schemaId, out schema))
            {
                schema.Rename(newName);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// The schema is first removed from every group and subgroup, so no group keeps pointing to
        /// it. Only then is it removed from the list and the dictionary. Returns false for an
        /// unknown Id.
        /// </summary>
        /// <summary>The ids of the schemas the project lists.</summary>
        public IEnumerable<Guid> GetReferencedSchemas()
        {
            // ToList copies the ids, so the result does not change when schemas are added or
            // removed afterwards.
            return Schemas.Select(s => s.Id).ToList();
        }

        /// <summary>
        /// The images the project's configuration names itself: none (its schemas and slide show name
        /// schemas; the images are named by the schema pages).
        /// </summary>
        public IEnumerable<string> GetReferencedImages()
        {
            return Enumerable.Empty<string>();
        }

        public bool RemoveSchema(Guid schemaId)
        {
            Schema schema;
            if (m_SchemasDict.TryGetValue(schemaId, out schema))
            {
                foreach (var g in m_SchemaGroups)
                    g.RemoveElementFromGroupAndSubgroups(
                        item => item.Schema.Id == schemaId);
                m_Schemas.Remove(schema);
                m_SchemasDict.Remove(schemaId);
                return true;
            }
            return false;
        }

        public string DefaultName
        {
            get
            {
                return "schemaCollection";
            }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing dataVersion reads as empty, which matches how WriteTo writes a null
            // version.
            m_DataVersion = reader.ReadValueAsAttribute<string>(SchemasFileXmlNamespace, "dataVersion", string.Empty);
            var schemas = reader.ReadListOfObjects<Schema>(SchemasFileXmlNamespace, "schemas", "schema");
            // Fresh collections are built before AddRange, so schemas from an earlier read or add
            // do not remain. AddRange stamps each read schema with the current project id.
            m_Schemas = new List<Schema>();
            m_SchemasDict = new Dictionary<Guid, Schema>();
            AddRange(schemas);
            m_SchemaGroups = new List<TaggableGroup<TaggableSchemaItem>>(reader.ReadListOfObjects<TaggableGroup<TaggableSchemaItem>>(SchemasFileXmlNamespace, "schemaGroups", "group"));
            // Unlike the constructor, a file without a slide show leaves SlideShow null, and
            // WriteTo then skips it.
            m_SlideShow = reader.ReadObject<SchemaSlideShow>(SchemasFileXmlNamespace, "slideShow", null);
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void WriteTo(IWriter writer)
        {
            IEnumerable<Schema> filteredSchemas;
            IEnumerable<TaggableGroup<TaggableSchemaItem>> fileteredGroups;

            // With requirePermissions true, the filter is given a single View permission item.
            var requirePermissions = true;

            IList<Core.Access.Control.PermissionItem> permissions;

            if (requirePermissions)
            {
                permissions = new List<Core.Access.Control.PermissionItem>
                {
                    new SchemaPermissionItem(SchemaPermission.View, false)
                };
            }
            else
                permissions = SchemaPermissionItem.AllAvailablePermissionItemPrototypes;

            writer.WriteValueAsAttribute(SchemasFileXmlNamespace, "dataVersion", m_DataVersion ?? string.Empty, String.Empty);
            // FilterData takes the rights table, all schemas and groups, and the permissions, and
            // returns the subsets to write through its out parameters. A null subset is not
            // written.
            TaggableItem.FilterData(
               m_SchemaRightsTable,
               m_Schemas,
               out filteredSchemas,
               m_SchemaGroups,
               out fileteredGroups,
               permissions);

            if (filteredSchemas != null)
                writer.WriteListOfObjects(SchemasFileXmlNamespace, "schemas", "schema", filteredSchemas);
            if (fileteredGroups != null)
                writer.WriteListOfObjects(SchemasFileXmlNamespace, "schemaGroups", "group", fileteredGroups);

            if (m_SlideShow != null)
            {
                // The filtered schemas sit in the writer's shared parameters only while the slide
                // show is written. They are then removed so later objects written with the same
                // writer do not see them.
                writer.SerializationParameters.SetData("filteredSchemas", filteredSchemas);
                writer.WriteObject(SchemasFileXmlNamespace, "slideShow", m_SlideShow);
                writer.SerializationParameters.RemoveData("filteredSchemas");
            }
        }
    }
}
