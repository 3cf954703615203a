/*
 * Change notifications for a project's schemas: ResultSchemasChange is tagged "schemas" for the
 * collection as a whole. ResultSchemaDataChange is tagged "schemaData" and also carries the Id of
 * the schema whose data changed.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Modules.Schemas;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;

namespace RALROVO.SCADA.Server.Data
{
    [SerializationGuidAttribute("B452DB24-CD78-4BAA-B4DE-72139667A924")]
    public sealed class ResultSchemasChange : ResultWithProjIdAbstractChange
    {
        public ResultSchemasChange()
            : base("schemas")
        {
        }

        public ResultSchemasChange(string version, Guid projectId)
            : base("schemas", version, projectId)
        {
        }
    }

    [SerializationGuidAttribute("60AA17CA-C842-417F-B32B-6EB1BDC342C9")]
    public sealed class ResultSchemaDataChange : ResultWithProjIdAbstractChange
    {
        /// <summary>
        /// Set by the three-argument constructor or by ReadFrom; otherwise it stays Guid.Empty.
        /// </summary>
        public Guid SchemaId;

        public ResultSchemaDataChange()
            : base("schemaData")
        {
        }

        public ResultSchemaDataChange(string version, Guid projectId, Guid schemaId)
            : base("schemaData", version, projectId)
        {
            SchemaId = schemaId;
        }

        public override void ReadFrom(IReader reader)
        {
            // Base fields are read first and schemaId after them, mirroring the order in WriteTo;
            // a missing schemaId attribute reads as Guid.Empty.
            base.ReadFrom(reader);
            SchemaId = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/projects/changes", "schemaId", Guid.Empty);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/projects/changes", "schemaId", SchemaId);
        }
    }
}
