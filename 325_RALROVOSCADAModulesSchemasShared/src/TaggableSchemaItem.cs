/*
 * Wraps a Schema as a taggable item, serializes the schema before the base item's data, and
 * exposes the schema as the object whose permissions apply.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
	[SerializationGuid("F97D2196-6D2C-4D9D-A933-F000A3278557")]
	public class TaggableSchemaItem : TaggableItem, IRalrovoSerializable
	{
		private Schema m_Schema;

		internal Schema Schema { get { return m_Schema; } }

		public TaggableSchemaItem() 
		{
		}

		public TaggableSchemaItem(Schema schema)
		{
			m_Schema = schema;
		}

		public override string DefaultName
		{
			get { return "schemaItem"; }
		}
		/// <summary>
		/// Reads in the same order WriteTo writes: the schema first, then the base data.
		/// </summary>
		public override void ReadFrom(IReader reader)
		{
			m_Schema = reader.ReadObject<Schema>(SchemasService.SchemNamespace, "schema");
		
			base.ReadFrom(reader);
		}
		public override void WriteTo(IWriter writer)
		{
			writer.WriteObject(SchemasService.SchemNamespace, "schema", m_Schema);

			base.WriteTo(writer);
		}

		public override Object ObjectWithPermission { get { return m_Schema; } }

		/// <summary>
		/// Assumes a schema is set.
		/// </summary>
		public override String ToString()
		{
			return String.Format("{0}", m_Schema.Name);
		}
	}
}
