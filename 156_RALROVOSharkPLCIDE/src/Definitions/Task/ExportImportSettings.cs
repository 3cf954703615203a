using System;
using System.Collections.Generic;
using System.Linq;


namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
    using RALROVO.Core.Access.Control;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Collections.Groups;
    using RALROVO.Core.Persistence;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SCADA.Shared.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// User permission on schema item.
    /// </summary>
    public enum SchemaPermission
    {
        /// <summary>
        /// No right
        /// </summary>
        Nothing,
        /// <summary>
        /// Right to view
        /// </summary>
        View,
        /// <summary>
        /// Right to edit
        /// </summary>
        Edit,
        /// <summary>
        /// Right to delete
        /// </summary>
        Delete,
    }

    /// <summary>
    /// Collection of Schemas and SchemaGroups.
    /// </summary>
    [SerializationGuid(ProjectSchemasGuidString)]
    public class ProjectSchemas : IRalrovoSerializable
    {
        /// <summary>
        /// The attribute argument and the public Guid field share this constant, so both always
        /// carry the same value.
        /// </summary>
        private const string ProjectSchemasGuidString = "1FE100D2-2DBE-4737-BB10-7CF2A19123B2";
        /// <summary>
        /// Serialization GUID
        /// </summary>
        public static readonly Guid ProjectSchemasSerializationGuid = new Guid(ProjectSchemasGuidString);

        /// <summary>
        /// XMl namespace (the one the export gives the schemas.config root and the SCADA server's schema module reads
        /// its content in)
        /// </summary>
        public const string SchemasFileXmlNamespace = "http://dev.jalmedor.eu/scada/schemas";
        private Dictionary<Guid, Schema> m_Schemas;
        private List<TaggableGroup<TaggableSchemaItem>> m_SchemaGroups;

        /// <summary>
        /// ctor
        /// </summary>
        public ProjectSchemas()
        {
            this.m_Schemas = new Dictionary<Guid, Schema>();
            this.m_SchemaGroups = new List<TaggableGroup<TaggableSchemaItem>>();
        }

        /// <summary>
        /// All schemas.
        /// </summary>
        public IEnumerable<Schema> Schemas
        {
            // This is a live view of the dictionary values. Adding schemas while enumerating it
            // throws InvalidOperationException.
            get { return this.m_Schemas.Values; }
        }

        /// <summary>
        /// All schema groups.
        /// </summary>
        public List<TaggableGroup<TaggableSchemaItem>> SchemaGroups
        {
            // The live list is returned, so callers can change the groups directly without going
            // through AddSchemaGroup.
            get { return this.m_SchemaGroups; }
        }

        /// <summary>
        /// Schema for specific schema Id
        /// </summary>
        /// <param name="id">schema id</param>
        /// <returns>schema</returns>
        public Schema this[Guid id]
        {
            get
            {
                Schema schemaWithId;
                // An unknown id returns null instead of throwing, so callers must check the
                // result.
                if (this.m_Schemas.TryGetValue(id, out schemaWithId))
                {
                    return schemaWithId;
                }
                return null;
            }
        }

        /// <summary>
        /// Adds schema to project schemas.
        /// </summary>
        /// <param name="schema"></param>
        public void AddSchema(Schema schema)
        {
            // Ids must be unique within the collection. Adding a second schema with an existing id
            // throws ArgumentException.
            this.m_Schemas.Add(schema.Id, schema);
        }

        /// <summary>
        /// Adds schema group.
        /// </summary>
        /// <param name="group">schema group</param>
        public void AddSchemaGroup(TaggableGroup<TaggableSchemaItem> group)
        {
            this.m_SchemaGroups.Add(group);
        }

        /// <summary>
        /// Adds schemas from file.
        /// </summary>
        /// <param name="schemas">list of schemas in file</param>
        internal void AddRange(IEnumerable<Schema> schemas)
        {
            // A null sequence is ignored, so an absent list adds nothing.
            if (schemas != null)
            {
                foreach (var item in schemas)
                {
                    // A duplicate id throws ArgumentException. Schemas added before it in the same
                    // call stay in the dictionary.
                    this.m_Schemas.Add(item.Id, item);
                }
            }
        }

        /// <summary>
        /// Default name for xml element
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "schemaCollection";
            }
        }

        /// <summary>
        /// Reads schemaCollection from Xml file.
        /// </summary>
        /// <param name="reader">IReader</param>
        public void ReadFrom(IReader reader)
        {
            // The dictionary is replaced before reading, so loading into a used instance drops the
            // earlier schemas instead of merging with them.
            this.m_Schemas = new Dictionary<Guid, Schema>();
            var schemas = reader.ReadListOfObjects<Schema>(SchemasFileXmlNamespace, "schemas", "schema");
            // AddRange keys by Id through Dictionary.Add, so two schemas with the same id in one
            // file throw ArgumentException. The read then stops with the dictionary partly filled.
            this.AddRange(schemas);

            // Schema groups are likewise replaced, not appended to. The list is copied from what
            // the reader returns.
            this.m_SchemaGroups = new List<TaggableGroup<TaggableSchemaItem>>(reader.ReadListOfObjects<TaggableGroup<TaggableSchemaItem>>(SchemasFileXmlNamespace, "schemaGroups", "group"));
        }

        /// <summary>
        /// TypeId from attriute SerializationGuidAttribute
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Writes schemaCollection to Xml file.
        /// </summary>
        /// <param name="writer">IWriter</param>
        public void WriteTo(IWriter writer)
        {
            if (m_Schemas != null)
            {
                // The order of written schemas follows the dictionary's enumeration, not
                // necessarily the order in which they were added.
                writer.WriteListOfObjects<Schema>(SchemasFileXmlNamespace, "schemas", "schema", this.m_Schemas.Values);
            }
            if (m_SchemaGroups != null)
            {
                writer.WriteListOfObjects<TaggableGroup<TaggableSchemaItem>>(SchemasFileXmlNamespace, "schemaGroups", "group", this.m_SchemaGroups);
            }
        }
    }

    /// <summary>
    /// Schema class.
    /// </summary>
    [SerializationGuid(SchemaSerializationGuidString)]
    public class Schema : IRalrovoSerializable
    {
        private const string SchemaSerializationGuidString = "590AFEEE-5ACD-403A-AB93-C8BD63699EB0";
        /// <summary>
        /// Id of schema.
        /// </summary>
        public Guid Id { get; private set; }
        /// <summary>
        /// Name of schema.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Ctor.
        /// </summary>
        public Schema()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="name">name</param>
        public Schema(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Default name for xml element
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "schema";
            }
        }

        /// <summary>
        /// TypeId from attriute SerializationGuidAttribute
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Reads schema from Xml file.
        /// </summary>
        /// <param name="reader">IReader</param>
        public void ReadFrom(IReader reader)
        {
            this.Id = reader.ReadValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "id", Guid.Empty);
            // A missing name attribute becomes an empty string, not null.
            this.Name = reader.ReadValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "name", string.Empty);

            // A missing or empty id attribute falls back to Guid.Empty and is rejected here. This
            // keeps every loaded schema usable as a dictionary key in ProjectSchemas.
            if (Id == Guid.Empty)
                throw new ArgumentException("Project.ReadFrom(): invalid project's id.");
        }

        /// <summary>
        /// Writes schema to Xml file.
        /// </summary>
        /// <param name="writer">IWriter</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "id", Id);
            writer.WriteValueAsAttribute(ProjectSchemas.SchemasFileXmlNamespace, "name", Name);
        }
    }

    /// <summary>
    /// PermissionItem for SchemaPermission.
    /// </summary>
    [SerializationGuidAttribute(SchemaPermissionItemGuidString)]
    public class SchemaPermissionItem : PermissionItem
    {
        private const string SchemaPermissionItemGuidString = "317D8EEE-73F8-43E0-A612-AE45FD2385D8";

        /// <summary>
        /// View Item
        /// </summary>
        public static readonly SchemaPermissionItem ViewSchemaItem;
        /// <summary>
        /// Edit Item
        /// </summary>
        public static readonly SchemaPermissionItem EditSchemaItem;
        /// <summary>
        /// Delete Item
        /// </summary>
        public static readonly SchemaPermissionItem DeleteSchemaItem;

        /// <summary>
        /// Prototype items.
        /// </summary>
        public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;

        private SchemaPermission m_SchemaPermission;

        /// <summary>
        /// Static ctor.
        /// </summary>
        static SchemaPermissionItem()
        {
            // The three shared items are created with Allow set to false.
            ViewSchemaItem = new SchemaPermissionItem(SchemaPermission.View, false);
            EditSchemaItem = new SchemaPermissionItem(SchemaPermission.Edit, false);
            DeleteSchemaItem = new SchemaPermissionItem(SchemaPermission.Delete, false);

            AllAvailablePermissionItemPrototypes = new List<PermissionItem>();
            // The list holds clones rather than the shared static items, so changing the Allow
            // flag on a prototype does not change ViewSchemaItem, EditSchemaItem or
            // DeleteSchemaItem.
            AllAvailablePermissionItemPrototypes.Add(ViewSchemaItem.DeepClone());
            AllAvailablePermissionItemPrototypes.Add(EditSchemaItem.DeepClone());
            AllAvailablePermissionItemPrototypes.Add(DeleteSchemaItem.DeepClone());
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public SchemaPermissionItem() : base(string.Empty, false) { }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="name">Name of item</param>
        /// <param name="allow">Allow</param>
        public SchemaPermissionItem(string name, bool allow) : base(name, allow)
        {
            SetSchemaPermission(name);
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="SchemaPermission">SchemaPermission</param>
        /// <param name="allow">Allow</param>
        public SchemaPermissionItem(SchemaPermission SchemaPermission, bool allow) : base(SchemaPermission.ToString(), allow)
        {
            m_SchemaPermission = SchemaPermission;
        }

        private void SetSchemaPermission(string name)
        {
            // Parsing ignores case, so "view", "View" and "VIEW" all map to SchemaPermission.View.
            // A name that matches no member, or an empty name, makes Enum.Parse throw, so an
            // unknown permission name in a file aborts the read.
            m_SchemaPermission = (SchemaPermission)Enum.Parse(typeof(SchemaPermission), name, true);
        }

        /// <summary>
        /// Clone
        /// </summary>
        public override PermissionItem DeepClone()
        {
            // The copy is rebuilt from the enum and the Allow flag, so its Name is the enum's
            // text. For example, an item read with the name "view" clones with the name "View".
            return new SchemaPermissionItem(m_SchemaPermission, Allow);
        }

        /// <summary>
        /// TypeId from attriute SerializationGuidAttribute
        /// </summary>
        public override Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Default Name
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "SchemaPermissionItem";
            }
        }

        /// <summary>
        /// Reads SchemaPermissionItem from Xml file.
        /// </summary>
        /// <param name="reader">IReader</param>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // The enum value is re-derived from the Name that base.ReadFrom just loaded, so it
            // must follow that call. The parameterless constructor leaves the permission at
            // Nothing until this runs.
            SetSchemaPermission(Name);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="anotherItem">item</param>
        /// <returns>True/false.</returns>
        public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
        {
            SchemaPermissionItem anotherSchemaItem = anotherItem as SchemaPermissionItem;

            // Only the permission kind is compared, so View-allowed and View-denied count as equal
            // here. Any item that is not a SchemaPermissionItem, including null, is never equal.
            return anotherSchemaItem != null && m_SchemaPermission == anotherSchemaItem.m_SchemaPermission;
        }
    }

    /// <summary>
    /// Schema Item for TaggableGroup.
    /// </summary>
    [SerializationGuidAttribute(TaggableSchemaItemGuidString)]
    public class TaggableSchemaItem : TaggableItem, IRalrovoSerializable
    {
        private const string TaggableSchemaItemGuidString = "F97D2196-6D2C-4D9D-A933-F000A3278557";

        /// <summary>
        /// Schema
        /// </summary>
        public Schema Schema { get; private set; }

        /// <summary>
        /// Ctor.
        /// </summary>
        public TaggableSchemaItem()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public TaggableSchemaItem(Schema schema)
        {
            Schema = schema;
        }

        /// <summary>
        /// Default Name
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "schemaItem";
            }
        }

        /// <summary>
        /// Reads TaggableSchemaItem from Xml file.
        /// </summary>
        /// <param name="reader">IReader</param>
        public override void ReadFrom(IReader reader)
        {
            // The schema element is read before the base class's data, mirroring WriteTo, which
            // writes the schema first and then calls base.WriteTo. Reordering either method alone
            // breaks round-tripping of existing files.
            Schema = reader.ReadObject<Schema>(ProjectSchemas.SchemasFileXmlNamespace, "schema");

            base.ReadFrom(reader);
        }

        /// <summary>
        /// Writes TaggableSchemaItem to Xml file.
        /// </summary>
        /// <param name="writer">IWriter</param>
        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject(ProjectSchemas.SchemasFileXmlNamespace, "schema", Schema);

            base.WriteTo(writer);
        }

        /// <summary>
        /// Schema
        /// </summary>
        public override object ObjectWithPermission
        {
            // Permissions on a group item apply to the wrapped schema, which is null on an item
            // created with the parameterless constructor that has not been read yet.
            get { return Schema; }
        }
    }
}
