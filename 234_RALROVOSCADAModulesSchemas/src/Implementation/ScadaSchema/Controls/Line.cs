/*
 * Defines two schema controls that each describe a straight segment between two WPF points, with a
 * thickness and a LineKind. Both save these four values through the RALROVO serializer after the
 * base Control's own data. In the four-argument constructor the endpoints are set first, then
 * thickness and kind. ReadFrom and WriteTo use the same namespace, element names and fallback
 * values, so an edit to one must be repeated in the other. Line_Obsolete repeats Line member for
 * member and differs only in its SerializationGuid.
 */
using System.Windows;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	#region Line schema gadgets

    /// <summary>
    /// This GUID is what separates Line from Line_Obsolete, which shares every element name and the
    /// same DefaultName.
    /// </summary>
    [SerializationGuid("1885369A-2F01-40A7-814C-1CFFD7E895D9")]
    public class Line : Control
    {
        /// <summary>
        /// Endpoints in WPF Point coordinates; both are (0,0) after the parameterless constructor.
        /// </summary>
        private Point m_PointFrom;
        private Point m_PointTo;
        /// <summary>
        /// No range check: zero, negative or any other int is stored as given.
        /// </summary>
        private int m_Thickness;
        /// <summary>
        /// Stays at the zero value of LineKind unless the four-argument constructor, the setter or
        /// ReadFrom sets it.
        /// </summary>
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
        /// Both endpoints start at (0,0) and thickness at 0.
        /// </summary>
        public Line()
            : this(new Point(), new Point())
        {
        }

        public Line(Point pointFrom, Point pointTo)
        {
            PointFrom = pointFrom;
            PointTo = pointTo;
        }

        /// <summary>
        /// Chains to the two-point constructor, so the endpoints are set before thickness and kind.
        /// </summary>
        public Line(Point pointFrom, Point pointTo, int thickness, LineKind kind)
            : this(pointFrom, pointTo)
        {
            Thickness = thickness;
            Kind = kind;
        }

        /// <summary>
        /// LineGadgetId comes from Control; PQGraphActualValues uses the same id as the element
        /// name for each stored graph line.
        /// </summary>
        public override string DefaultName
        {
            get { return LineGadgetId; }
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// The base Control reads its data first; then pf, pt, t and k are read, falling back to
        /// (0,0), (0,0), 0 and LineKind.Line when absent.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            PointFrom = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "pf", new Point());
            PointTo = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "pt", new Point());
            Thickness = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "t", 0);
            Kind = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "k", LineKind.Line);
        }

        /// <summary>
        /// The fourth argument of each write is the same fallback ReadFrom uses, for example 0 for
        /// thickness and LineKind.Line for kind.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "pf", PointFrom, new Point());
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "pt", PointTo, new Point());
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "t", Thickness, 0);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "k", Kind, LineKind.Line);
        }

        #endregion
    }

    /// <summary>
    /// Please do not use
    /// </summary>
    [SerializationGuid("75CF876E-BCAD-46F4-9B50-2A7F671A9E7F")]
    public class Line_Obsolete : Control
    {
        /// <summary>
        /// The members below match Line's one for one, including element names, fallbacks and
        /// DefaultName.
        /// </summary>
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
            : this(new Point(), new Point())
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

        public override string DefaultName
        {
            get { return LineGadgetId; }
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Reads the same pf, pt, t and k elements with the same fallbacks as Line.ReadFrom.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            PointFrom = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "pf", new Point());
            PointTo = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "pt", new Point());
            Thickness = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "t", 0);
            Kind = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "k", LineKind.Line);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "pf", PointFrom, new Point());
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "pt", PointTo, new Point());
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "t", Thickness, 0);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "k", Kind, LineKind.Line);
        }

        #endregion
    }
	#endregion
}
