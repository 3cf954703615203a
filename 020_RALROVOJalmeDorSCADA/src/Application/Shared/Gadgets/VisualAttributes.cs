/*
 * Holds the look of one gadget (font, text and background colors, text alignment, border flag and
 * layer) and shows it in the property grid. Every setter except Layer, and any in-place change to
 * either color holder, goes through VisualAttributesChanged, which tells the parent gadget and
 * then the OnVisualAttributesChanged subscribers. LoadFromXML and SaveToXML read and write the
 * same element names inside a "VisualAttributes" element, and StringToContentAlignment,
 * StringToBorderStyle and BorderStyleToString convert the text forms. VirtualClone builds an
 * independent copy with its own font and color holders.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation;
using System.Xml;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
    /// <summary>
    /// The type converter attribute sets how the property grid shows and expands a VisualAttributes
    /// value.
    /// </summary>
    [TypeConverter(typeof(VisualAttributesTypeConverter))]
    [Description("Expand to change the visual attributes.")]
    public class VisualAttributes
    {
        /// <summary>
        /// The Font setter disposes the font stored here before replacing it, so this field is
        /// treated as owned by the instance.
        /// </summary>
        Font m_font;
        /// <summary>
        /// Mutable color holder; its ColorChanged event is wired to m_ColorChanged so that in-place
        /// color edits also raise change notification.
        /// </summary>
        TouchEditColor m_backgroundColor;
        ContentAlignment m_textAlignment;
        bool m_borderVisibility;
        TouchEditColor m_textColor;
        /// <summary>
        /// Optional owner; when not null it gets GadgetChanged on each notified change.
        /// </summary>
        GadgetBase m_parrentGadget;
        /// <summary>
        /// Unlike the other values, changing the layer raises no change notification.
        /// </summary>
        int m_layer;

        // Event Handler
        public event EventHandler OnVisualAttributesChanged;

        /// <summary>
        /// Gets or sets the TextAlignment
        /// </summary>
        public ContentAlignment TextAlignment
        {
            set
            {
                m_textAlignment = value;
                VisualAttributesChanged();
            }
            get
            {
                return m_textAlignment;
            }
        }

        /// <summary>
        /// Gets or sets the ParrentGadget
        /// </summary>
        [Browsable(false)]
        public GadgetBase ParrentGadget
        {
            set { m_parrentGadget = value; }
            get { return m_parrentGadget; }
        }

        /// <summary>
        /// Gets or sets the color of the text.
        /// </summary>
        public Color TextColor
        {
            get { return m_textColor.Color; }
            set
            {
                // The value is written into the existing TouchEditColor rather than replacing it,
                // so the ColorChanged subscription made in the constructor stays attached.
                m_textColor.Color = value;
                VisualAttributesChanged();
            }
        }

        /// <summary>
        /// Gets the text brush
        /// </summary>
        [Browsable(false)]
        public SolidBrush TextBrush
        {
            // Each read makes a new brush from the current text color, and the instance keeps no
            // reference to it.
            get { return new SolidBrush(m_textColor.Color); }
        }

        /// <summary>
        /// Gets the background brush
        /// </summary>
        [Browsable(false)]
        public SolidBrush BackgroundBrush
        {
            get { return new SolidBrush(m_backgroundColor.Color); }
        }

        /// <summary>
        /// Gets or sets the font
        /// </summary>
        public Font Font
        {
            set
            {
                // The previous font is disposed before the new one is stored, so callers must not
                // keep using the old Font object after assigning a new one.
                if (m_font != null)
                {
                    m_font.Dispose();
                }

                m_font = value;
                VisualAttributesChanged();
            }
            get
            {
                return m_font;
            }
        }

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        public TouchEditColor BackgroundColor
        {
            get { return m_backgroundColor; }
            set
            {
                m_backgroundColor = value;
                // The new holder is subscribed so that later edits made directly on it still raise
                // VisualAttributesChanged.
                m_backgroundColor.ColorChanged += new EventHandler(m_ColorChanged);

                VisualAttributesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating weather the border should be visible or not
        /// </summary>
        public bool BorderVisibility
        {
            set
            {
                m_borderVisibility = value;
                VisualAttributesChanged();
            }
            get
            {
                return m_borderVisibility;
            }
        }

        /// <summary>
        /// Gets or sets the layer of the gadget
        /// </summary>
        [ReadOnly(true)]
        public int Layer
        {
            get { return m_layer; }
            // Plain assignment: neither the parent gadget nor the event subscribers learn of a
            // layer change.
            set { m_layer = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualAttributes"/> class.
        /// </summary>
        /// <param name="font">The font.</param>
        /// <param name="backgroundckColor">Color of the backgroundck.</param>
        /// <param name="textColor">Color of the text.</param>
        /// <param name="textAlignment">The text alignment.</param>
        /// <param name="borderVisibility">if set to <c>true</c> [border visibility].</param>
        /// <param name="layer">The layer.</param>
        public VisualAttributes(System.Drawing.Font font, TouchEditColor backgroundckColor, TouchEditColor textColor,
            ContentAlignment textAlignment, bool borderVisibility, int layer)
        {
            m_font = font;
            m_backgroundColor = backgroundckColor;
            m_textAlignment = textAlignment;
            m_borderVisibility = borderVisibility;
            m_textColor = textColor;
            m_layer = layer;

            // Both holders are subscribed here; replacing the background through BackgroundColor
            // subscribes the new holder, while TextColor changes the existing holder in place.
            m_textColor.ColorChanged += new EventHandler(m_ColorChanged);
            m_backgroundColor.ColorChanged += new EventHandler(m_ColorChanged);

        }

        /// <summary>
        /// Forwards any color-holder change into the common notification path.
        /// </summary>
        void m_ColorChanged(object sender, EventArgs e)
        {
            VisualAttributesChanged();
        }

        /// <summary>
        /// Gets the properies inter section.
        /// </summary>
        /// <param name="vaList">The va list.</param>
        /// <returns></returns>
        public static VisualAttributes GetProperiesInterSection(VisualAttributes[] vaList)
        {
            VisualAttributes va = GetDefaultInstance();

            return va;
        }

        /// <summary>
        /// Gets the default instance.
        /// </summary>
        /// <returns></returns>
        public static VisualAttributes GetDefaultInstance()
        {
            // Defaults: bold Arial at 20 pixels, white background, black text, centered text,
            // border shown, layer 0.
            return new VisualAttributes(new Font("Arial", 20, FontStyle.Bold, GraphicsUnit.Pixel),
                                        new TouchEditColor(Color.White),
                                        new TouchEditColor(Color.Black),
                                        ContentAlignment.MiddleCenter,
                                        true, 0);
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="attributes_node">The attributes_node.</param>
        /// <returns></returns>
        public static VisualAttributes LoadFromXML(XmlNode attributes_node)
        {
            // These values apply to any element that is missing from the node; they differ from
            // GetDefaultInstance, for example a 12-pixel bold "MS Sans Serif" font.
            Font font;
            TouchEditColor textColor = new TouchEditColor(Color.FromName("Black"));
            TouchEditColor backgroundColor = new TouchEditColor(Color.FromName("White"));
            ContentAlignment textAlignment = ContentAlignment.MiddleCenter;
            bool borderVisibility = true;
            int layer = 0;

            GraphicsUnit fontUnit = GraphicsUnit.Pixel;
            float fontSize = 12;
            string fontStyle = "MS Sans Serif";
            bool fontBold = true;
            bool fontItalic = false;
            bool fontStrikeout = false;
            bool fontUnderline = false;

            // Children are matched by exact element name. Unknown names are ignored and order does
            // not matter. If an element appears twice, the later one wins.
            foreach (XmlNode currentNode in attributes_node.ChildNodes)
            {
                // XmlException and FormatException are caught, such as a malformed number or boolean
                // from XmlConvert. The error is shown and that element keeps its default value; other
                // exception types propagate to the caller.
                try
                {
                    switch (currentNode.Name)
                    {
                        case ("FontSize"):
                            fontSize = XmlConvert.ToSingle(currentNode.InnerText);
                            break;
                        case ("FontFace"):
                            fontStyle = currentNode.InnerText;
                            break;
                        case ("FontUnit"):
                            // Unit text outside these seven names leaves fontUnit at its previous
                            // value, which is Pixel unless an earlier FontUnit element set it.
                            switch (currentNode.InnerText)
                            {
                                case "Display": fontUnit = GraphicsUnit.Display; break;
                                case "Document": fontUnit = GraphicsUnit.Document; break;
                                case "Inch": fontUnit = GraphicsUnit.Inch; break;
                                case "Millimeter":fontUnit = GraphicsUnit.Millimeter ; break;
                                case "Pixel": fontUnit = GraphicsUnit.Pixel; break;
                                case "Point": fontUnit = GraphicsUnit.Point; break;
                                case "World": fontUnit = GraphicsUnit.World ; break;
                            }
                            break;
                        case("FontBold"):
                            fontBold = XmlConvert.ToBoolean(currentNode.InnerText);
                            break;
                        case ("FontItalic"):
                            fontItalic = XmlConvert.ToBoolean(currentNode.InnerText);
                            break;
                        // This element name is the same string that SaveToXML writes, so the two
                        // must change together or the strikeout flag is lost on reload.
                        case ("FontSrikeout"):
                            fontStrikeout = XmlConvert.ToBoolean(currentNode.InnerText);
                            break;
                        case ("FontUnderline"):
                            fontUnderline = XmlConvert.ToBoolean(currentNode.InnerText);
                            break;
                        case ("TextColor"):
                            textColor = TouchEditColor.LoadFromXML(currentNode);
                            break;
                        case ("BackgroundColor"):
                            backgroundColor = TouchEditColor.LoadFromXML(currentNode);
                            break;
                        case ("TextAlignment"):
                            // A missing element keeps MiddleCenter, but text that is present and
                            // unrecognized becomes TopLeft.
                            textAlignment = StringToContentAlignment(currentNode.InnerText);
                            break;
                        case ("Border"):
                            // Only the text "None" turns the border off; any other text turns it
                            // on.
                            borderVisibility = StringToBorderStyle(currentNode.InnerText);
                            break;
                        case ("Layer"):
                            layer = XmlConvert.ToInt32(currentNode.InnerText);
                            break;
                    }
                }
                catch (XmlException ex)
                {
                    MessageBox.Show(ex.ToString(), "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (FormatException ex)
                {
                    MessageBox.Show(ex.ToString(), "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // The flags are combined bit by bit; for example, bold and underline both true give
            // Bold | Underline.
            FontStyle theStyle = FontStyle.Regular;

            if (fontBold) theStyle |= FontStyle.Bold;
            if (fontItalic) theStyle |= FontStyle.Italic;
            if (fontStrikeout) theStyle |= FontStyle.Strikeout;
            if (fontUnderline) theStyle |= FontStyle.Underline;
            
            // The font is built only after the loop, so every font element adds to it whatever its
            // position among the children.
            font = new Font(fontStyle, fontSize, theStyle, fontUnit);

            return new VisualAttributes(font, backgroundColor, textColor, textAlignment, borderVisibility, layer);
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="xmlWriter">The XML writer.</param>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            // Fonts in other units are turned into pixel size at the screen's vertical DPI before
            // saving. For example, 12 points at 96 DPI gives 96 × 12 / 72 = 16 pixels. The
            // assignment goes through the Font setter, so the old font is disposed and change
            // notification fires during the save.
            if (Font.Unit != GraphicsUnit.Pixel)
            {
                Control control = new Control();
                Graphics g = control.CreateGraphics();
                float ff = g.DpiY * this.Font.SizeInPoints / 72;

                Font = new Font(Font.FontFamily.Name, ff,
                    Font.Style, GraphicsUnit.Pixel, this.Font.GdiCharSet, this.Font.GdiVerticalFont);
            }

            xmlWriter.WriteStartElement("VisualAttributes");
              
            xmlWriter.WriteStartElement("FontSize");
            // XmlConvert writes an invariant-culture number that XmlConvert.ToSingle in
            // LoadFromXML reads back.
            xmlWriter.WriteString(XmlConvert.ToString(this.Font.Size));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("FontFace");
            xmlWriter.WriteString(this.Font.FontFamily.Name);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("FontUnit");
            // After the conversion above this is always "Pixel", which is one of the names
            // LoadFromXML recognizes.
            xmlWriter.WriteString(this.Font.Unit.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("FontBold");
            xmlWriter.WriteString(XmlConvert.ToString(this.Font.Bold));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("FontItalic");
            xmlWriter.WriteString(XmlConvert.ToString(this.Font.Italic));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("FontSrikeout");
            xmlWriter.WriteString(XmlConvert.ToString(this.Font.Strikeout));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("FontUnderline");
            xmlWriter.WriteString(XmlConvert.ToString(this.Font.Underline));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("TextColor");
            // The color is written inside its own wrapper element, and LoadFromXML passes that
            // same wrapper node to TouchEditColor.LoadFromXML.
            m_textColor.SaveToXML(xmlWriter);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("BackgroundColor");
            m_backgroundColor.SaveToXML(xmlWriter);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("TextAlignment");
            // The enum name matches the case labels in StringToContentAlignment, so every
            // ContentAlignment value survives a save and reload.
            xmlWriter.WriteString(this.TextAlignment.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Border");
            // Writes "None" or "FixedSingle", both of which StringToBorderStyle maps back to the
            // same boolean.
            xmlWriter.WriteString(BorderStyleToString(this.BorderVisibility));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Layer");
            xmlWriter.WriteString(XmlConvert.ToString(this.Layer));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Strings to content alignment.
        /// </summary>
        /// <param name="align">The align.</param>
        /// <returns></returns>
        static ContentAlignment StringToContentAlignment(string align)
        {
            // Matching is exact and case-sensitive; any other string, including an empty one,
            // gives TopLeft.
            switch (align)
            {
                case "BottomCenter":
                    return ContentAlignment.BottomCenter;
                case "BottomLeft":
                    return ContentAlignment.BottomLeft;
                case "BottomRight":
                    return ContentAlignment.BottomRight;
                case "MiddleCenter":
                    return ContentAlignment.MiddleCenter;
                case "MiddleLeft":
                    return ContentAlignment.MiddleLeft;
                case "MiddleRight":
                    return ContentAlignment.MiddleRight;
                case "TopCenter":
                    return ContentAlignment.TopCenter;
                case "TopLeft":
                    return ContentAlignment.TopLeft;
                case "TopRight":
                    return ContentAlignment.TopRight;
                default:
                    return ContentAlignment.TopLeft;
            }
        }

        /// <summary>
        /// Strings to border style.
        /// </summary>
        /// <param name="border">The border.</param>
        /// <returns></returns>
        static bool StringToBorderStyle(string border)
        {
            // "Fixed3D" and any unknown text count as a visible border, so a loaded "Fixed3D" is
            // written back as "FixedSingle".
            switch (border)
            {
                case "FixedSingle" : return true;
                case "Fixed3D" : return true;
                case "None" :return false;
            }
            return true;
        }

        /// <summary>
        /// Borders the style to string.
        /// </summary>
        /// <param name="border">if set to <c>true</c> [border].</param>
        /// <returns></returns>
        static string BorderStyleToString(bool border)
        {
            if (border == false)
                return "None";
            else
                return "FixedSingle";
        }

        /// <summary>
        /// Visualattributeses the changed.
        /// </summary>
        void VisualAttributesChanged()
        {
            // The parent gadget is told first, then the event subscribers; both steps are skipped
            // when nothing is attached.
            if (m_parrentGadget != null)
                m_parrentGadget.GadgetChanged();

            if (OnVisualAttributesChanged != null)
                OnVisualAttributesChanged(this, new EventArgs());
        }

        /// <summary>
        /// Virtuals the clone.
        /// </summary>
        /// <returns></returns>
        public VisualAttributes VirtualClone()
        {
            // The font is cloned because the Font setter disposes the previous font; a shared Font
            // would let either instance dispose the other's font.
            Font f = (m_font.Clone() as Font);
            TouchEditColor bgc =m_backgroundColor.VirtualClone();
            TouchEditColor txc =m_textColor.VirtualClone();
            ContentAlignment ta =m_textAlignment;
            bool bv  =m_borderVisibility;

            // The copy has no parent gadget and no event subscribers; its constructor subscribes
            // it to its own cloned color holders.
            return new VisualAttributes(f, bgc, txc, ta, bv, this.m_layer);
        }
    }
}
