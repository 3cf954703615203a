/*
 * Abstract base for schema elements. It stores placement (a rectangle and a layer), identity
 * (name, id, station name, domain and id) and a style block, and maps them to attributes through
 * virtual ReadFrom and WriteTo that subclasses can override. Its static helpers are shared with
 * Schema and SchemaExtGadgetGraph: they parse hex colour strings to and from Color, convert a
 * four-bit integer to and from FontStyle, and map alignment words to and from the two alignment
 * enums. Colours are stored as six hex digits; the background alpha is kept in a separate
 * bgOpacity attribute and recombined on read.
 */
using System;
using System.Drawing;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    namespace VisualSchema
    {
        /// <summary>
        /// Abstract, so Schema's gadget list holds subclass instances; DefaultName, ReadFrom and
        /// WriteTo are virtual for those subclasses.
        /// </summary>
        public abstract class SchemaGadget
            : IRalrovoSerializable
        {
            #region inner definition
            /// <summary>
            /// Style values held as one struct. ViewData returns a copy, so changing one field
            /// means reading it, changing the copy and assigning it back.
            /// </summary>
            public struct GadgetViewData
            {
                public Int16 Border;
                public Color ForeColor;
                public Color BackColor;
                public Boolean Transparent;
                public String FontName;
                public Int16 FontSize;
                public FontStyle Font_Style;
                public Boolean Visible;
            }

            public enum HorzAlign
            {
                rwLeft, rwRight, rwHCenter
            }

            public enum VertAlign
            {
                rwTop, rwBottom, rwVCenter
            }
            #endregion

            #region fields

            private GadgetViewData m_ViewData;
            /// <summary>
            /// Left, top, width and height are stored as four separate attributes and rebuilt into
            /// this rectangle on read.
            /// </summary>
            private Rectangle m_BoxData;
            private String m_Name;
            private Int32 m_Layer;
            private UInt32 m_Id;
            private String m_StationName;
            private UInt32 m_StationDomain;
            private Guid m_StationId;

            #endregion

            #region properties
            //Style
            public GadgetViewData ViewData
            {
                get { return this.m_ViewData; }
                set { this.m_ViewData = value; }
            }

            /// <summary>
            /// Rectangle is a struct, so changing one coordinate through this property does not
            /// reach the stored field; assign a whole new Rectangle instead.
            /// </summary>
            public Rectangle BoxData
            {
                get { return this.m_BoxData; }
                set { this.m_BoxData = value; }
            }

            public String Name
            {
                get { return this.m_Name; }
                set { this.m_Name = value; }
            }

            public Int32 Layer
            {
                get { return this.m_Layer; }
                set { this.m_Layer = value; }
            }

            public UInt32 Id
            {
                get { return this.m_Id; }
                set { this.m_Id = value; }
            }

            public String StationName
            {
                get { return this.m_StationName; }
                set { this.m_StationName = value; }
            }

            public Guid StationId
            {
                get { return this.m_StationId; }
                set { this.m_StationId = value; }
            }

            public UInt32 StationDomain
            {
                get { return this.m_StationDomain; }
                set { this.m_StationDomain = value; }
            }

            #endregion

            #region methods
            /// <summary>
            /// Leaves every field at its default; values arrive through the properties or ReadFrom.
            /// </summary>
            public SchemaGadget()
            {

            }
            #endregion

            #region ProxyConfigSerializable members

            public virtual string DefaultName
            {
                get { return "schemaGadget"; }
            }

            /// <summary>
            /// Uses the runtime type, so each concrete subclass resolves its own attribute rather
            /// than this base class's.
            /// </summary>
            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
            }

            /// <summary>
            /// Reads all base attributes, and an override that calls this method gets them too.
            /// Missing values give 0 or empty for placement and identity, border 1, font size 10,
            /// opacity 255, black colours and visible false.
            /// </summary>
            public virtual void ReadFrom(IReader reader)
            {
                m_Name = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "name", "");

                Int32 left = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "left", 0);
                Int32 top = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "top", 0);
                Int32 width = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "width", 0);
                Int32 height = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/vision-proxy", "height", 0);

                // The four values become one Rectangle; a negative width or height is kept as
                // read, with no check.
                m_BoxData = new Rectangle(left, top, width, height);

                m_Layer = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "layer", 0);
                m_Id = reader.ReadValueAsAttribute<UInt32>("http://dev.jalmedor.eu/vision-proxy", "id", 0);

                m_StationName = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "stationName", "");
                m_StationId = reader.ReadValueAsAttribute<Guid>("http://dev.jalmedor.eu/vision-proxy", "stationId", Guid.Empty);
                m_StationDomain = reader.ReadValueAsAttribute<UInt32>("http://dev.jalmedor.eu/vision-proxy", "stationDomain", 0);

                // Opacity becomes the background colour's alpha. The default 255 gives an opaque
                // colour; a value outside 0..255 makes Color.FromArgb throw inside StringToColor,
                // which then returns Color.Empty.
                Int32 bgopacity = reader.ReadValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "bgOpacity", 255);

                m_ViewData.BackColor = StringToColor(reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "backgroundColor", "000000"), bgopacity);
                // The foreground has no opacity attribute, so six digits read as fully opaque and
                // eight digits carry their own alpha first.
                m_ViewData.ForeColor = StringToColor(reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "foregroundColor", "000000"));

                m_ViewData.Border = reader.ReadValueAsAttribute<Int16>("http://dev.jalmedor.eu/vision-proxy", "border", 1);
                m_ViewData.FontName = reader.ReadValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "fontName", "");
                m_ViewData.FontSize = reader.ReadValueAsAttribute<Int16>("http://dev.jalmedor.eu/vision-proxy", "fontSize", 10);
                // The stored integer is a bit set that CreateFontStyle decodes; for example, 5
                // gives Bold and Underline.
                m_ViewData.Font_Style = CreateFontStyle(reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "fontStyle", 0));
                m_ViewData.Transparent = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "transparent", false);
                m_ViewData.Visible = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "visible", false);
            }

            /// <summary>
            /// Writes the same attribute names ReadFrom reads, so any change to one method has to
            /// be mirrored in the other.
            /// </summary>
            public virtual void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "name", m_Name);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "left", m_BoxData.Left);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "top", m_BoxData.Top);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "width", m_BoxData.Width);
                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "height", m_BoxData.Height);

                writer.WriteValueAsAttribute<Int32>("http://dev.jalmedor.eu/vision-proxy", "layer", m_Layer);

                writer.WriteValueAsAttribute<UInt32>("http://dev.jalmedor.eu/vision-proxy", "id", m_Id);

                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "stationName", m_StationName);
                writer.WriteValueAsAttribute<Guid>("http://dev.jalmedor.eu/vision-proxy", "stationId", m_StationId);
                writer.WriteValueAsAttribute<uint>("http://dev.jalmedor.eu/vision-proxy", "stationDomain", m_StationDomain);

                // ColorToRgbString drops the background alpha, so it is saved here as a byte;
                // ReadFrom restores it through StringToColor's opacity argument. Example:
                // BackColor ARGB (128, 255, 0, 0) writes bgOpacity 128 and backgroundColor
                // "FF0000".
                writer.WriteValueAsAttribute<Byte>("http://dev.jalmedor.eu/vision-proxy", "bgOpacity", m_ViewData.BackColor.A);

                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "backgroundColor", ColorToRgbString(m_ViewData.BackColor));
                // The foreground alpha is not written, so a semi-transparent ForeColor comes back
                // opaque.
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "foregroundColor", ColorToRgbString(m_ViewData.ForeColor));

                writer.WriteValueAsAttribute<Int16>("http://dev.jalmedor.eu/vision-proxy", "border", m_ViewData.Border);
                writer.WriteValueAsAttribute<String>("http://dev.jalmedor.eu/vision-proxy", "fontName", m_ViewData.FontName);
                writer.WriteValueAsAttribute<Int16>("http://dev.jalmedor.eu/vision-proxy", "fontSize", m_ViewData.FontSize);
                writer.WriteValueAsAttribute<UInt32>("http://dev.jalmedor.eu/vision-proxy", "fontStyle", CompressFontStyle(m_ViewData.Font_Style));
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "transparent", m_ViewData.Transparent);
                writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/vision-proxy", "visible", m_ViewData.Visible);
            }
            #endregion

            #region helpers

            #region constants
            /// <summary>
            /// Bit values of the stored fontStyle integer: 1 bold, 2 italic, 4 underline, 8
            /// strikeout. CreateFontStyle and CompressFontStyle convert between these and
            /// FontStyle.
            /// </summary>
            const uint fsBold = 0x0001;
            const uint fsItalic = 0x0002;
            const uint fsUnderline = 0x0004;
            const uint fsStrikeout = 0x0008;
            #endregion

            /// <summary>
            /// Takes leading '#' characters, then six hex digits (RRGGBB, alpha 255) or eight
            /// (AARRGGBB). Any other length, a non-hex digit or a null string ends in Color.Empty,
            /// because the exception is swallowed. Example: "#FF8000" gives R 255, G 128, B 0,
            /// fully opaque.
            /// </summary>
            internal static Color StringToColor(String rgb)
            {
                try
                {
                    rgb = rgb.TrimStart('#');

                    if (rgb.Length == 6)
                    {
                        return Color.FromArgb(
                            Int32.Parse(rgb.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(4, 2), System.Globalization.NumberStyles.HexNumber));
                    }
                    else if (rgb.Length == 8)
                    {
                        return Color.FromArgb(
                            Int32.Parse(rgb.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(6, 2), System.Globalization.NumberStyles.HexNumber));
                    }
                }
                catch { }

                return Color.Empty;
            }

            /// <summary>
            /// Same parsing, but the alpha comes from opacity every time: with eight digits the
            /// first pair is skipped and only the last six are used. Example: ("80FF0000", 255)
            /// gives opaque red.
            /// </summary>
            internal static Color StringToColor(String rgb, Int32 opacity)
            {
                try
                {
                    rgb = rgb.TrimStart('#');

                    if (rgb.Length == 6)
                    {
                        return Color.FromArgb(opacity,
                            Int32.Parse(rgb.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(4, 2), System.Globalization.NumberStyles.HexNumber));
                    }
                    else if (rgb.Length == 8)
                    {
                        return Color.FromArgb(opacity,
                            Int32.Parse(rgb.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
                            Int32.Parse(rgb.Substring(6, 2), System.Globalization.NumberStyles.HexNumber));
                    }
                }
                catch { }

                return Color.Empty;
            }

            /// <summary>
            /// Six uppercase hex digits, red then green then blue. The alpha is dropped, so
            /// Color.Empty and a fully transparent black both give "000000".
            /// </summary>
            internal static String ColorToRgbString(Color color)
            {
                try
                {
                    return String.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                }
                catch { }

                return "";
            }

            /// <summary>
            /// Eight digits in the AARRGGBB order that the one-argument StringToColor reads back.
            /// </summary>
            internal static String ColorToArgbString(Color color)
            {
                try
                {
                    return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
                }
                catch { }

                return "";
            }

            /// <summary>
            /// Each known bit adds its style, while OR-ing Regular (0) in the other branch leaves f
            /// unchanged; bits above 8 are ignored. Example: 0x0B gives Bold, Italic and Strikeout.
            /// </summary>
            internal static FontStyle CreateFontStyle(UInt32 fontStyle)
            {
                FontStyle f = FontStyle.Regular;

                f |= ((fontStyle & fsBold) == fsBold) ? FontStyle.Bold : FontStyle.Regular;
                f |= ((fontStyle & fsItalic) == fsItalic) ? FontStyle.Italic : FontStyle.Regular;
                f |= ((fontStyle & fsStrikeout) == fsStrikeout) ? FontStyle.Strikeout : FontStyle.Regular;
                f |= ((fontStyle & fsUnderline) == fsUnderline) ? FontStyle.Underline : FontStyle.Regular;

                return f;
            }

            /// <summary>
            /// Inverse of CreateFontStyle, so a round trip keeps exactly these four styles; Regular
            /// compresses to 0.
            /// </summary>
            internal static UInt32 CompressFontStyle(FontStyle fontStyle)
            {
                UInt32 result = 0;

                result |= fontStyle.HasFlag(FontStyle.Bold) ? fsBold : 0;
                result |= fontStyle.HasFlag(FontStyle.Italic) ? fsItalic : 0;
                result |= fontStyle.HasFlag(FontStyle.Strikeout) ? fsStrikeout : 0;
                result |= fontStyle.HasFlag(FontStyle.Underline) ? fsUnderline : 0;

                return result;
            }
            #endregion

            #region util
            /// <summary>
            /// Matching is exact and case-sensitive; null or any unknown word, such as "Left",
            /// falls back to rwLeft.
            /// </summary>
            internal static HorzAlign StringToHorizontalAlignment(String align)
            {
                switch (align)
                {
                    case "left": return HorzAlign.rwLeft;
                    case "right": return HorzAlign.rwRight;
                    case "center": return HorzAlign.rwHCenter;
                    default: return HorzAlign.rwLeft;
                }
            }

            /// <summary>
            /// "center" is shared with the horizontal helper but maps to rwVCenter here; unknown
            /// words and null give rwTop.
            /// </summary>
            internal static VertAlign StringToVerticalAlignment(String align)
            {
                switch (align)
                {
                    case "top": return VertAlign.rwTop;
                    case "bottom": return VertAlign.rwBottom;
                    case "center": return VertAlign.rwVCenter;
                    default: return VertAlign.rwTop;
                }
            }

            /// <summary>
            /// Inverse of StringToHorizontalAlignment; an enum value outside the three named ones
            /// writes "left".
            /// </summary>
            internal static String HorizontalAlignmentToString(HorzAlign align)
            {
                switch (align)
                {
                    case HorzAlign.rwLeft: return "left";
                    case HorzAlign.rwRight: return "right";
                    case HorzAlign.rwHCenter: return "center";
                    default: return "left";
                }
            }

            /// <summary>
            /// Same pattern: out-of-range values write "top", so they read back as rwTop.
            /// </summary>
            internal static String VerticalAlignmentToString(VertAlign align)
            {
                switch (align)
                {
                    case VertAlign.rwTop: return "top";
                    case VertAlign.rwBottom: return "bottom";
                    case VertAlign.rwVCenter: return "center";
                    default: return "top";
                }
            }
            #endregion
        }
    }
}
