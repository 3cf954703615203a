/*
 * Defines a schema line control as two end points plus a thickness and a kind, and persists those
 * four values through the serialization framework. The constructors chain, so the four-argument
 * form sets the points through the two-argument form first, and the parameterless form yields a
 * line from (0,0) to (0,0) with thickness 0. ReadFrom and WriteTo each let the Control base handle
 * its own data first, then handle the elements pf, pt, t and k in the same order.
 */
using RALROVO.Core.Persistence.Serialization;
using System.Drawing;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("1885369A-2F01-40A7-814C-1CFFD7E895D9")]
    public class Line : Control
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

        /// <summary>
        /// Both end points become default(Point), that is (0,0); Thickness stays 0 and Kind keeps
        /// the enum's zero value.
        /// </summary>
        public Line() : this(default(Point), default(Point))
        {
        }

        public Line(Point pointFrom, Point pointTo)
        {
            PointFrom = pointFrom;
            PointTo = pointTo;
        }

        public Line(Point pointFrom, Point pointTo, int thickness, LineKind kind)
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

            // The element names and fallbacks here must match those in WriteTo, or schemas written
            // earlier will not map back onto these properties.
            PointFrom = reader.ReadValueAsElement<Point>("http://dev.scada.example/scada/schemas", "pf", default(Point));
            PointTo = reader.ReadValueAsElement<Point>("http://dev.scada.example/scada/schemas", "pt", default(Point));
            Thickness = reader.ReadValueAsElement<int>("http://dev.scada.example/scada/schemas", "t", 0);
            Kind = reader.ReadValueAsElement<LineKind>("http://dev.scada.example/scada/schemas", "k", LineKind.Line);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsElement<Point>("http://dev.scada.example/scada/schemas", "pf", PointFrom, default(Point));
            writer.WriteValueAsElement<Point>("http://dev.scada.example/scada/schemas", "pt", PointTo, default(Point));
            writer.WriteValueAsElement<int>("http://dev.scada.example/scada/schemas", "t", Thickness, 0);
            writer.WriteValueAsElement<LineKind>("http://dev.scada.example/scada/schemas", "k", Kind, LineKind.Line);
        }

        #endregion
    }
}
