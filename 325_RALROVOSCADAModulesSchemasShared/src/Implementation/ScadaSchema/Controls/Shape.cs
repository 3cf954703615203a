/*
 * Describes drawn shape controls by kind, border thickness, corner radius and, for Shape,
 * rotation. Each value is stored as a short attribute after the Control base data, and the
 * defaults are Rect and 0 for reading and writing alike. Shape_Obsolete keeps the older layout
 * without rotation, under its own serialization GUID and the name "shape-obsolete", so schemas
 * that store that type can still be read.
 */
using RALROVO.SCADA.Shared;
using RALROVO.Core.Persistence.Serialization;
using System.Xml.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("21C4D8D2-11B3-4968-8885-54259B7708DA")]
	public class Shape : Control
    {
		/// <summary>
		/// Stored as attribute "t" with Rect as the default.
		/// </summary>
		public ShapeKind Kind { get; set; }

		public int BorderThickness { get; set; }

		public int CornerRadius { get; set; }

	    /// <summary>
	    /// Stored as attribute "r", which Shape_Obsolete lacks. A missing attribute reads as 0.
	    /// </summary>
	    public int Rotation { get; set; }

		#region methods
		public Shape()
            : base()
        {
        }
		#endregion methods

		#region IRalrovoSerializable Members

		public override string DefaultName
		{
			// Returns ShapeGadgetId, which is not declared in this class.
			get { return ShapeGadgetId; }
		}

		public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
			Kind = reader.ReadValueAsAttribute<ShapeKind>(ScadaConstants.CurrentNamespaceUri, "t", ShapeKind.Rect);
			BorderThickness = reader.ReadValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "bt", 0);
			CornerRadius = reader.ReadValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "cr", 0);
	        Rotation = reader.ReadValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "r", 0);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			// Each write passes the same default that ReadFrom uses, so a value left at its
			// default reads back unchanged.
			writer.WriteValueAsAttribute<ShapeKind>(ScadaConstants.CurrentNamespaceUri, "t", Kind, ShapeKind.Rect);
			writer.WriteValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "bt", BorderThickness, 0);
			writer.WriteValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "cr", CornerRadius, 0);
			writer.WriteValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "r", Rotation, 0);
		}

		#endregion
    }

	/// <summary>
	/// The same layout as Shape without the rotation attribute.
	/// </summary>
	[SerializationGuid("10FE5C31-FFFC-443A-99A9-97A7D0F0D728")]
	public class Shape_Obsolete : Control
	{
		public ShapeKind Kind {get; set;}

		public int BorderThickness {get; set;}

		public int CornerRadius {get; set;}

		#region methods
		
		public Shape_Obsolete()
			: base()
		{
		}
		
		#endregion methods

		#region IRalrovoSerializable Members

		public override string DefaultName
		{
			get { return "shape-obsolete"; }
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			Kind = reader.ReadValueAsAttribute<ShapeKind>(ScadaConstants.CurrentNamespaceUri, "t", ShapeKind.Rect);
			BorderThickness = reader.ReadValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "bt", 0);
			CornerRadius = reader.ReadValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "cr", 0);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute<ShapeKind>(ScadaConstants.CurrentNamespaceUri, "t", Kind, ShapeKind.Rect);
			writer.WriteValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "bt", BorderThickness, 0);
			writer.WriteValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "cr", CornerRadius, 0);
		}

		#endregion
	}
}
