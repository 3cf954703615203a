/*
 * Carries the same line data as Line (two end points, a thickness and a kind) under its own
 * serialization GUID, with the same DefaultName and the same element names pf, pt, t and k.
 * Construction chains the same way, and the parameterless form gives (0,0) to (0,0) with thickness
 * 0. ReadFrom and WriteTo both defer to the Control base before handling the four elements in one
 * fixed order.
 */
using RALROVO.Core.Persistence.Serialization;
using System.Drawing;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("75CF876E-BCAD-46F4-9B50-2A7F671A9E7F")]
	public class Line_Obsolete : Control
	{
		private Point m_PointFrom;
		private Point m_PointTo;
		private int m_Thickness;
		private LineKind m_Kind;

		public Point PointFrom
		{
			get { return m_PointFrom; }
			set { m_PointFrom = value; }
		}

		public Point PointTo
		{
			get { return m_PointTo; }
			set { m_PointTo = value; }
		}

		public int Thickness
		{
			get { return m_Thickness; }
			set { m_Thickness = value; }
		}

		public LineKind Kind
		{
			get { return m_Kind; }
			set { m_Kind = value; }
		}

		public Line_Obsolete()
			: this(default(Point), default(Point))
		{
		}

		public Line_Obsolete(Point pointFrom, Point pointTo)
		{
			PointFrom = pointFrom;
			PointTo = pointTo;
		}

		public Line_Obsolete(Point pointFrom, Point pointTo, int thickness, LineKind kind)
			: this(pointFrom, pointTo)
		{
			Thickness = thickness;
			Kind = kind;
		}

		#region Implementation of IRalrovoSerializable

		public override string DefaultName
		{
			get { return LineGadgetId; }
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// The fallback passed for kind is LineKind.Line, which need not equal the enum's zero
			// value that a freshly constructed instance holds.
			PointFrom = reader.ReadValueAsElement<Point>("http://dev.scada.example/scada/schemas", "pf", default(Point));
			PointTo = reader.ReadValueAsElement<Point>("http://dev.scada.example/scada/schemas", "pt", default(Point));
			Thickness = reader.ReadValueAsElement<int>("http://dev.scada.example/scada/schemas", "t", 0);
			Kind = reader.ReadValueAsElement<LineKind>("http://dev.scada.example/scada/schemas", "k", LineKind.Line);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			// The defaults passed here repeat those in ReadFrom, so the read and write pair stays
			// consistent.
			writer.WriteValueAsElement<Point>("http://dev.scada.example/scada/schemas", "pf", PointFrom, default(Point));
			writer.WriteValueAsElement<Point>("http://dev.scada.example/scada/schemas", "pt", PointTo, default(Point));
			writer.WriteValueAsElement<int>("http://dev.scada.example/scada/schemas", "t", Thickness, 0);
			writer.WriteValueAsElement<LineKind>("http://dev.scada.example/scada/schemas", "k", Kind, LineKind.Line);
		}

		#endregion
	}
}
