/*
 * Shape variant holding kind, border thickness and corner radius but no rotation, stored as
 * attributes "t", "bt" and "cr" with defaults Rect, 0 and 0. It has its own SerializationGuid and
 * the default name "shape-obsolete", so it stays a type distinct from Shape.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("10FE5C31-FFFC-443A-99A9-97A7D0F0D728")]
	public class Shape_Obsolete : Control
	{
		private const string SchemaNs = "http://dev.vendor.example/scada/schemas";

		public ShapeKind Kind
		{
			get;
			set;
		}

		public int BorderThickness
		{
			get;
			set;
		}

		public int CornerRadius
		{
			get;
			set;
		}

		public Shape_Obsolete()
		{
		}

		public override string DefaultName
		{
			get
			{
				return "shape-obsolete";
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

            // Reads mirror WriteTo: the same three attribute names with the same defaults.
            Kind = reader.ReadValueAsAttribute(SchemaNs, "t", ShapeKind.Rect);
            BorderThickness = reader.ReadValueAsAttribute(SchemaNs, "bt", 0);
			CornerRadius = reader.ReadValueAsAttribute(SchemaNs, "cr", 0);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			writer.WriteValueAsAttribute(SchemaNs, "t", Kind, ShapeKind.Rect);
			writer.WriteValueAsAttribute(SchemaNs, "bt", BorderThickness, 0);
			writer.WriteValueAsAttribute(SchemaNs, "cr", CornerRadius, 0);
		}
	}
}
