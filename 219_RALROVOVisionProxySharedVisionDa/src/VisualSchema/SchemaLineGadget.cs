/*
 * Models a line, polygon or pipe gadget on a visual schema and persists it as a flat set of
 * attributes added to what the base gadget stores. ReadFrom and WriteTo each call the base class
 * first. They then move every field of one LineGadgetData struct through attributes of the same
 * namespace, using the three private string-conversion pairs for the enum fields. The struct is
 * the only state of its own; only ReadFrom fills it, and Data exposes it read-only. Reading falls
 * back to defaults for missing or unknown values, so stored text outside the known tables becomes
 * the first enum member.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute("55984C0E-7642-43E4-89F9-08C9371B61D8")]
    public class SchemaLineGadget : SchemaGadget
    {

        /// <summary>
        /// Fill pattern stored under fillStyle. Solid is pinned to 0 and the rest count upward from
        /// it, and each member has a matching string in BrushStyleToString and StringToBrushStyle.
        /// </summary>
        public enum BrushStyle
        {
            Solid = 0,
            Clear,
            Horizontal,
            Vertical,
            FDiagonal,
            BDiagonal,
            Cross,
            DiagCross
        }


        /// <summary>
        /// Holds all persisted line settings in one value type. BName, EName and Rangle are stored
        /// under previousGadgetName, nextGadgetName and rightAngle, so existing data depends on
        /// those attribute names, not on these field names.
        /// </summary>
        public struct LineGadgetData
        {
            public int StartX;
            public int StartY;
            public int EndX;
            public int EndY;
            public ushort Thickness;
            public LineKind Kind;
            public BrushStyle FillStyle;
            public PenStyle LineStyle;
            public string BName;
            public string EName;
            public bool StartVertically;
            public bool Rangle;
            public int Radius;
            public int Segments;
            public bool WaterFlow;
            public int ShadesCount;
        }

        /// <summary>
        /// Shape kind stored under lineKind as line, polygon or pipe. Line is 0 and is also what
        /// any unrecognised text reads back as.
        /// </summary>
        public enum LineKind
        {
            Line = 0,
            Polygon,
            Pipe
        }

        /// <summary>
        /// Stroke style stored under lineStyle. Its Clear also maps to the text clear, like
        /// BrushStyle.Clear, which is harmless because each enum has its own converter pair.
        /// </summary>
        public enum PenStyle
        {
            Solid = 0,
            Dash,
            Dot,
            DashDot,
            DashDotDot,
            Clear,
            InsideFrame
        }

        /// <summary>
        /// Holds the default struct (zeros, false, null strings) until ReadFrom fills it; no other
        /// member of the class assigns it.
        /// </summary>
        private LineGadgetData m_LineGadgetData;
        /// <summary>
        /// Returns the struct by value, so callers get a copy: changing fields on the result does
        /// not change this gadget.
        /// </summary>
        public LineGadgetData Data
        {
            get{ return m_LineGadgetData;}
        }
        public SchemaLineGadget()
            : base()
        {  }


        public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            // Reads base state first, and WriteTo writes it first too, so the two methods keep the
            // same order.
            base.ReadFrom(reader);
	
            // Each attribute has a fallback used when it is absent, so partial data still loads:
            // empty strings, 0 and false, except for thickness.
            m_LineGadgetData.BName = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "previousGadgetName", "");
            m_LineGadgetData.EName = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "nextGadgetName", "");
            m_LineGadgetData.StartVertically = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "startVertically", false);
            m_LineGadgetData.StartX = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "startX", 0);
            m_LineGadgetData.StartY = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "startY", 0);
            m_LineGadgetData.EndX = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "endX", 0);
            m_LineGadgetData.EndY = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "endY", 0);
            // Maps the text through a case-sensitive switch. For example "Pipe", or an absent
            // attribute read as "", matches no case and yields LineKind.Line.
            m_LineGadgetData.Kind = StringToLineKind(reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "lineKind",""));
            m_LineGadgetData.LineStyle = StringToPenStyle(reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "lineStyle", ""));
            m_LineGadgetData.FillStyle = StringToBrushStyle(reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "fillStyle", ""));
            m_LineGadgetData.Radius = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "radius", 0);
            m_LineGadgetData.Rangle = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "rightAngle", false);
            m_LineGadgetData.Segments = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "segments", 0);
            m_LineGadgetData.ShadesCount = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "shadesCount", 0);
            // A missing thickness defaults to 1 rather than 0, the only numeric field here with a
            // non-zero fallback.
            m_LineGadgetData.Thickness = reader.ReadValueAsAttribute<ushort>("http://dev.jalmedor.eu/vision-proxy", "thickness", 1);
            m_LineGadgetData.WaterFlow = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "waterFlow", false);
        }

        public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            // Writes the same attribute keys that ReadFrom reads. A new field needs a matching
            // line in both methods, or it will not survive a write followed by a read.
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "previousGadgetName", m_LineGadgetData.BName);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "nextGadgetName", m_LineGadgetData.EName);
            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "startVertically", m_LineGadgetData.StartVertically);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "startX", m_LineGadgetData.StartX);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "startY", m_LineGadgetData.StartY);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "endX", m_LineGadgetData.EndX);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "endY", m_LineGadgetData.EndY);
            // Enums are written as text via the converters below, so renumbering enum members
            // leaves stored data unchanged, but renaming one of the strings does not.
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "lineKind", LineKindToString(m_LineGadgetData.Kind));
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "lineStyle", PenStyleToString(m_LineGadgetData.LineStyle));
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/vision-proxy", "fillStyle", BrushStyleToString(m_LineGadgetData.FillStyle));
            writer.WriteValueAsAttribute<int> ("http://dev.jalmedor.eu/vision-proxy", "radius", m_LineGadgetData.Radius);
            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "rightAngle", m_LineGadgetData.Rangle);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "segments", m_LineGadgetData.Segments);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "shadesCount", m_LineGadgetData.ShadesCount);
            writer.WriteValueAsAttribute<ushort>("http://dev.jalmedor.eu/vision-proxy", "thickness", m_LineGadgetData.Thickness);
            writer.WriteValueAsAttribute<bool>("http://dev.jalmedor.eu/vision-proxy", "waterFlow", m_LineGadgetData.WaterFlow);
        }

        /// <summary>
        /// Inverse of StringToBrushStyle, and the two tables must stay identical: a string written
        /// here that the reader does not know comes back as Solid. A value outside the declared
        /// members, such as (BrushStyle)99, is written as solid.
        /// </summary>
        private string BrushStyleToString(BrushStyle brushStyle)
        {
            switch (brushStyle)  
            {
                case BrushStyle.Solid:
                    return "solid";
                case BrushStyle.Clear:
                    return "clear";
                case BrushStyle.Horizontal:
                    return "horizontal";
                case BrushStyle.Vertical:
                    return "vertical";
                case BrushStyle.FDiagonal:
                    return "fDiagonal";
                case BrushStyle.BDiagonal:
                    return "bDiagonal";
                case BrushStyle.Cross:
                    return "cross";
                case BrushStyle.DiagCross:
                    return "diagCross";
                default:
                    return "solid";
            }
        }

        /// <summary>
        /// Unknown, empty or differently cased text falls to Solid; for example "Cross" is not
        /// "cross" and reads as Solid.
        /// </summary>
        private BrushStyle StringToBrushStyle(string brushStyle)
        {
            switch (brushStyle)
            {
                case "solid":
                    return BrushStyle.Solid;
                case "clear":
                    return BrushStyle.Clear;
                case "horizontal":
                    return BrushStyle.Horizontal;
                case "vertical":
                    return BrushStyle.Vertical;
                case "fDiagonal":
                    return BrushStyle.FDiagonal;
                case "bDiagonal":
                    return BrushStyle.BDiagonal;
                case "cross":
                    return BrushStyle.Cross;
                case "diagCross":
                    return BrushStyle.DiagCross;
                default:
                    return BrushStyle.Solid;
            }
        }

        /// <summary>
        /// Out-of-range values are written as solid, so they load back as PenStyle.Solid.
        /// </summary>
        private string PenStyleToString(PenStyle penStyle)
        {
            switch (penStyle)
            {
                case PenStyle.Solid:
                    return "solid";
                case PenStyle.Dash:
                    return "dash";
                case PenStyle.Dot:
                    return "dot";
                case PenStyle.DashDot:
                    return "dashDot";
                case PenStyle.DashDotDot:
                    return "dashDotDot";
                case PenStyle.Clear:
                    return "clear";
                case PenStyle.InsideFrame:
                    return "insideFrame";
                default:
                    return "solid";
            }
        }

        /// <summary>
        /// Parses lineStyle; anything not in the table, including "" from a missing attribute,
        /// becomes Solid.
        /// </summary>
        private PenStyle StringToPenStyle(string penStyle)
        {
            switch (penStyle)
            {
                case "solid":
                    return PenStyle.Solid;
                case "dash":
                    return PenStyle.Dash;
                case "dot":
                    return PenStyle.Dot;
                case "dashDot":
                    return PenStyle.DashDot;
                case "dashDotDot":
                    return PenStyle.DashDotDot;
                case "clear":
                    return PenStyle.Clear;
                case "insideFrame":
                    return PenStyle.InsideFrame;
                default:
                    return PenStyle.Solid;
            }
        }

        /// <summary>
        /// Out-of-range LineKind values are saved as line.
        /// </summary>
        private string LineKindToString(LineKind lineKind)
        {
            switch (lineKind)
            {
                case LineKind.Line:
                    return "line";
                case LineKind.Polygon:
                    return "polygon";
                case LineKind.Pipe:
                    return "pipe";
                default:
                    return "line";
            }
        }

        /// <summary>
        /// Round-trips with LineKindToString for the three members; any other text becomes Line.
        /// </summary>
        private LineKind StringToLineKind(string lineKind)
        {
            switch (lineKind)
            {
                case "line":
                    return LineKind.Line;
                case "polygon":
                    return LineKind.Polygon;
                case "pipe":
                    return LineKind.Pipe;
                default:
                    return LineKind.Line;
            }
        }

    }
}
