/*
 * Defines a gadget that shows one of its state entries as an image or as text, plus three property
 * classes that describe a scale: two tick sets and one label set. The gadget owns its
 * DigitalIndicatorValue list and passes itself to each entry as parent through Add, so entries can
 * reach its geometry and report changes back through ParrentGadgetChanged. XML comes in through
 * the static LoadFromXML/LoadFromXml factories and goes out through SaveToXML, with the same child
 * element names on both sides. VirtualClone builds deep copies in the same nested way. The scale
 * classes parse each field on its own, so a malformed value keeps its default and loading carries
 * on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml;

using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using System.ComponentModel;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    /// <summary>
    /// A gadget whose state entries also serve as its value list, image source, stretch setting,
    /// variable set and visual attribute set for the shared gadget interfaces. Paint always draws
    /// entry 0 of the list.
    /// </summary>
    public class DigitalIndicatorGadget : GadgetBase, IEnumerable<DigitalIndicatorValue>, IEnumerable,
        IGadgetValueContainer, IGadgetImages, IStretch, IAttachedVariables, IVisualAttributes, IDigitalIndicatorValuesParrentGadget
    {
        /// <summary>
        /// State entries in load order; entries added through Add have ParrentGadget pointing at
        /// this gadget.
        /// </summary>
        private List<DigitalIndicatorValue> m_digitalIndicatorValues;
        /// <summary>
        /// Variable read from the "Value" element; it is set in the constructor, so it is non-null
        /// unless replaced through the property.
        /// </summary>
        private AttachedVariable m_attachedValue;

        public AttachedVariable AttachedValue
        {
            get { return m_attachedValue; }
            set { m_attachedValue = value; }
        }


        /// <summary>
        /// Starts with an empty state list and a fresh AttachedVariable; LoadFromXML and
        /// VirtualClone both build on this by passing in an already populated GadgetBase.
        /// </summary>
        public DigitalIndicatorGadget (GadgetBase gb)
            :base(gb)
        {
            m_digitalIndicatorValues = new List<DigitalIndicatorValue>();
            m_attachedValue = new AttachedVariable();
        }

        /// <summary>
        /// The default instance has a default GadgetBase and no states, so Paint draws nothing
        /// until a state is added.
        /// </summary>
        public static DigitalIndicatorGadget GetDefaultInstance()
        {
            DigitalIndicatorGadget res = new DigitalIndicatorGadget(new GadgetBase());

            return res;
        }

        public override string ToString()
        {
            string res = "Digital Indicator";
            return res;
        }

        /// <summary>
        /// Reads a node whose children are "Value" (the attached variable) and "StatesDescription"
        /// (a list of "State" elements); other child names are skipped. States go through Add, so
        /// each one gets this gadget as parent. A later "Value" overwrites an earlier one, and
        /// several StatesDescription blocks append to the same list.
        /// </summary>
        public static new DigitalIndicatorGadget LoadFromXML(XmlNode node)
        {
            DigitalIndicatorGadget res = new DigitalIndicatorGadget(GadgetBase.LoadFromXml(node));
            foreach (XmlNode subNode in node.ChildNodes)
            {
                switch (subNode.Name)
                {
                    case "Value":
                        res.AttachedValue = AttachedVariable.LoadFromXML(subNode);
                        break;
                    case "StatesDescription":
                        {
                            foreach (XmlNode nd in subNode.ChildNodes)
                            {
                                switch (nd.Name)
                                {
                                    case "State":
                                        {
                                            res.Add(DigitalIndicatorValue.LoadFromXML(nd));
                                        }
                                        break;
                                }
                            }
                        }
                        break;



                }

            }
            return res;
        }

        /// <summary>
        /// Fonts use the mean of the two factors: scaleX 2.0 and scaleY 1.0 give 1.5. Geometry
        /// scaling is left to the base call.
        /// </summary>
        public override void Resize(double scaleX, double scaleY)
        {
            base.Resize(scaleX, scaleY);
            foreach (DigitalIndicatorValue val in m_digitalIndicatorValues)
            {
                val.ResizeFont((scaleX + scaleY) / 2);
            }
        }

        /// <summary>
        /// With no states nothing is drawn, not even the base part. Otherwise entry 0's visual
        /// attributes are copied onto the gadget before base.Paint, so the base part is drawn with
        /// that state's attributes.
        /// </summary>
        public override void Paint(Graphics g)
        {
            if (DigitalIndicatorValues.Count != 0)
            {
                VisualAttributes = DigitalIndicatorValues[0].VisualAttributes;
                DigitalIndicatorValue sel = DigitalIndicatorValues[0];
                VisualAttributes = sel.VisualAttributes;
                base.Paint(g);

                // A loaded bitmap takes precedence over text. With Stretch it is scaled to the
                // full geometry. Otherwise it is drawn at native size from the top-left corner,
                // clipped to the geometry, and the previous clip is put back afterwards so later
                // drawing is not clipped.
                if (sel.BitmapLoaded)
                {
                    RectangleF rect = new RectangleF((float)Geometry.X, (float)Geometry.Y, (float)Geometry.Width, (float)Geometry.Height);
                    if (sel.Stretch)
                        g.DrawImage(sel.Bitmap, rect);
                    else
                    {
                        Region oldClip = g.Clip;

                        // Casting to int truncates, so X 10.7 becomes 10 and Width 50.9 becomes
                        // 50.
                        Rectangle destRect = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
                        g.Clip = new Region(rect);
                        g.DrawImageUnscaled(sel.Bitmap, destRect);

                        g.Clip = oldClip;


                    }
                }
                else
                {
                    // No bitmap is loaded. An empty path means a text state, drawn with the
                    // state's own attributes. A non-empty path whose bitmap did not load shows
                    // only the file name, centred in a 12-point monospace font.
                    if (sel.BitmapPath == "")
                        DrawTextField(sel.Text, g, Geometry.BoundsF, sel.VisualAttributes);
                    else
                        DrawTextField(System.IO.Path.GetFileName(sel.BitmapPath), Brushes.White, ContentAlignment.MiddleCenter, g, new Font(FontFamily.GenericMonospace, 12), Brushes.Black, this.Geometry.BoundsF);
                }
            }
        }

        /// <summary>
        /// Writes a DigitalIndicator element holding the base data, the attached variable and a
        /// StatesDescription list in list order, which is the child layout LoadFromXML reads.
        /// </summary>
        public override void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("DigitalIndicator");
            base.SaveToXML(xmlWriter);
            AttachedValue.SaveToXML(xmlWriter);

            xmlWriter.WriteStartElement("StatesDescription");
            foreach (DigitalIndicatorValue val in this.DigitalIndicatorValues)
            {
                val.SaveToXML(xmlWriter);
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The new gadget is passed to each state's clone, so the copy's states are tied to the
        /// copy rather than to this gadget. Entries are added to the field directly rather than
        /// through Add.
        /// </summary>
        public override GadgetBase VirtualClone()
        {
            DigitalIndicatorGadget res = new DigitalIndicatorGadget(base.VirtualClone());
            res.m_attachedValue = m_attachedValue.VirtualClone();
            foreach (DigitalIndicatorValue val in m_digitalIndicatorValues)
            {
                res.m_digitalIndicatorValues.Add(val.VirtualClone(res));
            }
            return res;
        }



        #region IEnumerable<DigitalIndicatorValue> Members

        /// <summary>
        /// Both enumerators walk the live list, so changing the states during a foreach throws, as
        /// it does for any List&lt;T&gt;.
        /// </summary>
        public IEnumerator<DigitalIndicatorValue> GetEnumerator()
        {
            return (IEnumerator<DigitalIndicatorValue>)m_digitalIndicatorValues.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)m_digitalIndicatorValues.GetEnumerator();
        }

        #endregion
        #region IGadgetValueContainer members

        /// <summary>
        /// Array of the states in list order; an empty list gives a zero-length array.
        /// </summary>
        public object[] GetValueList()
        {
            object[] res = new object[m_digitalIndicatorValues.Count];
            for (int i = 0; i < m_digitalIndicatorValues.Count; ++i)
                res[i] = m_digitalIndicatorValues[i];
            return res;
        }
        #endregion

        #region IGadgetImages Members

        /// <summary>
        /// Only states whose Bitmap is non-null contribute, each paired with its path, in list
        /// order.
        /// </summary>
        public TouchEditImage[] GetImagesList()
        {
            List<TouchEditImage> res = new List<TouchEditImage>();
            foreach (DigitalIndicatorValue div in DigitalIndicatorValues)
            {
                if (div.Bitmap != null)
                    res.Add(new TouchEditImage(div.Bitmap, div.BitmapPath));
            }
            return res.ToArray();
        }

        #endregion

        #region IStretch Members

        /// <summary>
        /// True only when every state stretches, and also true for an empty list. States with
        /// Stretch true, false, true give false.
        /// </summary>
        public bool GetStretch()
        {
            foreach (DigitalIndicatorValue div in DigitalIndicatorValues)
            {
                if (div.Stretch == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same flag to every state, so a later GetStretch returns the value that was
        /// set; with no states it still returns true even after setting false.
        /// </summary>
        public void SetStretch(bool stretch)
        {
            foreach (DigitalIndicatorValue div in DigitalIndicatorValues)
            {
                div.Stretch = stretch;
            }
        }

        #endregion
        #region IAttachedVariables Members

        /// <summary>
        /// AttachedValue is always first. Each state's VariableToShow follows only when it is
        /// non-null and has a non-empty name. The list is built fresh on every read, so adding to
        /// it does not change the gadget.
        /// </summary>
        [Browsable(false)]
        public List<AttachedVariable> AttachedVariables
        {
            get 
            {
                List<AttachedVariable> res = new List<AttachedVariable>();
                res.Add(AttachedValue);

                foreach(DigitalIndicatorValue div in m_digitalIndicatorValues)
                {
                    if(div.VariableToShow != null && div.VariableToShow.VariableName != "")
                        res.Add(div.VariableToShow);
                }

                return res;    
            }
        }

        #endregion

        #region IVisualAttributes Members
        /// <summary>
        /// One entry per state, in list order; like AttachedVariables it is hidden from the
        /// property grid and rebuilt on each read.
        /// </summary>
        [Browsable(false)]
        public List<VisualAttributes> VisualAttributesList
        {
            get 
            {
                List<VisualAttributes> res = new List<VisualAttributes>();
                foreach (DigitalIndicatorValue div in m_digitalIndicatorValues)
                {
                    res.Add(div.VisualAttributes);
                }

                return res;
            }
        }
        #endregion

        #region IDigitalIndicatorValuesParrentGadget Members
        /// <summary>
        /// Edited in the property grid through the custom collection editor. The setter stores the
        /// given list as is and does not set ParrentGadget on its items the way Add does.
        /// </summary>
        [Editor(typeof(RALROVO.JalmeDor.SCADA.BasicGadgets.DigitalIndicatorValueCustomCollectionEditor), typeof(UITypeEditor)),]

        public List<DigitalIndicatorValue> DigitalIndicatorValues
        {
            get { return m_digitalIndicatorValues; }
            set { m_digitalIndicatorValues = value; }
        }

        /// <summary>
        /// The parent is set before the entry joins the list, so the entry can use ParrentGeometry
        /// and ParrentGadgetChanged as soon as it is reachable.
        /// </summary>
        public void Add(DigitalIndicatorValue div)
        {
            div.ParrentGadget = this;
            m_digitalIndicatorValues.Add(div);
        }

        /// <summary>
        /// Called by entries to raise this gadget's change notification through
        /// GadgetBase.GadgetChanged.
        /// </summary>
        public void ParrentGadgetChanged()
        {
            base.GadgetChanged();
        }

        /// <summary>
        /// Exposes the base geometry to entries through the parent interface.
        /// </summary>
        public RectangleGeometry ParrentGeometry
        {
            get 
            {
                return base.Geometry;
            }
        }

        #endregion
    }

    /// <summary>
    /// Settings for one set of scale ticks: on/off, count, colour, width and length. These values
    /// are only stored, serialized and copied here.
    /// </summary>
    [TypeConverter(typeof(RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation.RectangleGeometryTypeConverter)),
    System.ComponentModel.Description("Expand to change the rectangle values.")]
    public class TickDefinition
    {
        private bool m_Enabled;

        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
        private int m_Count;

        public int Count
        {
            get { return m_Count; }
            set { m_Count = value; }
        }

        /// <summary>
        /// Colour kept in a TouchEditColor. The Color property reads and writes through it, so it
        /// must not be null; the constructor sets it to black.
        /// </summary>
        private TouchEditColor m_Color;

        public Color Color
        {
            get { return m_Color.Color; }
            set { m_Color.Color = value; }
        }
        private double m_Width;

        public double Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }
        private double m_Length;

        public double Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        public TickDefinition()
        {
            m_Color = new TouchEditColor(Color.Black);
        }
        /// <summary>
        /// Each recognised child is parsed on its own inside try. A value that XmlConvert rejects,
        /// such as Count "abc", is dropped and that field keeps its default (0, false or black).
        /// Unknown children are ignored.
        /// </summary>
        public static TickDefinition LoadFromXml(XmlNode location_node)
        {
            TickDefinition res = new TickDefinition();
            foreach (XmlNode node in location_node.ChildNodes)
            {
                try
                {
                    switch (node.Name)
                    {
                        case "Enabled": res.Enabled = XmlConvert.ToBoolean(node.InnerText);
                            break;
                        case "Count": res.Count = XmlConvert.ToInt32(node.InnerText);
                            break;
                        // The Color node itself is passed to TouchEditColor, matching the Color
                        // wrapper element that SaveToXML writes around the colour.
                        case "Color": res.m_Color = TouchEditColor.LoadFromXML(node);
                            break;
                        case "Width": res.Width = XmlConvert.ToDouble(node.InnerText);
                            break;
                        case "Length": res.Length = XmlConvert.ToDouble(node.InnerText);
                            break;
                        default:
                            break;
                    }
                }
                catch { }
            }
            return res;
        }

        /// <summary>
        /// Numbers and booleans go through XmlConvert, which writes culture-independent text, so
        /// the XmlConvert parsing in LoadFromXml reads them back on any locale.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TickDefinition");
            xmlWriter.WriteElementString("Enabled", XmlConvert.ToString(m_Enabled));
            xmlWriter.WriteElementString("Count", XmlConvert.ToString(m_Count));
            xmlWriter.WriteStartElement("Color");
            m_Color.SaveToXML(xmlWriter);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteElementString("Width", XmlConvert.ToString(m_Width));
            xmlWriter.WriteElementString("Length", XmlConvert.ToString(m_Length));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The object initializer runs the constructor first, so the clone gets its own
        /// TouchEditColor and only the colour value is copied through the Color setter.
        /// </summary>
        public TickDefinition VirtualClone()
        {
            return new TickDefinition { Color = this.m_Color.Color, Count = this.m_Count, Enabled = this.m_Enabled, Length = this.m_Length, Width = this.m_Width };
        }


    }

    /// <summary>
    /// Settings for scale labels: value range Min to Max, label count, radius, colour and size.
    /// Values are stored, serialized and copied only.
    /// </summary>
    [TypeConverter(typeof(RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation.RectangleGeometryTypeConverter)),
        System.ComponentModel.Description("Expand to change the rectangle values.")]
    public class ScaleLabelDefinition
    {
        private bool m_Enabled;

        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
        private double m_Min;

        public double Min
        {
            get { return m_Min; }
            set { m_Min = value; }
        }
        private double m_Max;

        public double Max
        {
            get { return m_Max; }
            set { m_Max = value; }
        }
        private int m_Count;

        public int Count
        {
            get { return m_Count; }
            set { m_Count = value; }
        }
        private double m_Radius;

        public double Radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }
        private TouchEditColor m_Color;

        public Color Color
        {
            get { return m_Color.Color; }
            set { m_Color.Color = value; }
        }
        private double m_Size;

        public double Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public ScaleLabelDefinition()
        {
            m_Color = new TouchEditColor(Color.Black);
        }
        /// <summary>
        /// Same per-field parsing as TickDefinition.LoadFromXml. A bad value leaves only that field
        /// at its default, so Min stays 0 if its text fails to parse while Max still loads.
        /// </summary>
        public static ScaleLabelDefinition LoadFromXml(XmlNode location_node)
        {
            ScaleLabelDefinition res = new ScaleLabelDefinition();
            foreach (XmlNode node in location_node.ChildNodes)
            {
                try
                {
                    switch (node.Name)
                    {
                        case "Enabled": res.Enabled = XmlConvert.ToBoolean(node.InnerText);
                            break;
                        case "Min": res.Min = XmlConvert.ToDouble(node.InnerText);
                            break;
                        case "Max": res.Max = XmlConvert.ToDouble(node.InnerText);
                            break;
                        case "Count": res.Count = XmlConvert.ToInt32(node.InnerText);
                            break;
                        case "Radius": res.Radius = XmlConvert.ToDouble(node.InnerText);
                            break;
                        case "Color": res.m_Color = TouchEditColor.LoadFromXML(node);
                            break;
                        case "Size": res.Size = XmlConvert.ToDouble(node.InnerText);
                            break;
                        default:
                            break;
                    }
                }
                catch { }
            }
            return res;
        }

        /// <summary>
        /// Writes the same element names that LoadFromXml matches, with the colour wrapped in a
        /// Color element.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ScaleLabelDefinition");
            xmlWriter.WriteElementString("Enabled", XmlConvert.ToString(m_Enabled));
            xmlWriter.WriteElementString("Min", XmlConvert.ToString(m_Min));
            xmlWriter.WriteElementString("Max", XmlConvert.ToString(m_Max));
            xmlWriter.WriteElementString("Count", XmlConvert.ToString(m_Count));
            xmlWriter.WriteElementString("Radius", XmlConvert.ToString(m_Radius));
            xmlWriter.WriteStartElement("Color");
            m_Color.SaveToXML(xmlWriter);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteElementString("Size", XmlConvert.ToString(m_Size));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The constructor gives the clone its own TouchEditColor, and the colour value is copied
        /// into it, so changing one colour does not affect the other.
        /// </summary>
        public ScaleLabelDefinition VirtualClone()
        {
            return new ScaleLabelDefinition { Color = this.m_Color.Color, Count = this.m_Count, Enabled = this.m_Enabled, Max = this.m_Max, Min = this.m_Min, Radius = this.m_Radius, Size = this.m_Size };
        }
    }



    /// <summary>
    /// Describes a whole scale: radius, an optional arc with its width, two tick sets and one label
    /// set. The nested definitions are created up front, so a new or partly loaded scale has no
    /// null sub-definitions.
    /// </summary>
    [TypeConverter(typeof(RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation.RectangleGeometryTypeConverter)),
        System.ComponentModel.Description("Expand to change the rectangle values.")]
    public class ScaleDefinition
    {
        private double m_Radius;

        public double Radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }
        private bool m_ShowArc;

        public bool ShowArc
        {
            get { return m_ShowArc; }
            set { m_ShowArc = value; }
        }
        private double m_ArcWidth;

        public double ArcWidth
        {
            get { return m_ArcWidth; }
            set { m_ArcWidth = value; }
        }
        private TickDefinition m_TickOne = new TickDefinition();

        public TickDefinition TickOne
        {
            get { return m_TickOne; }
            set { m_TickOne = value; }
        }
        private TickDefinition m_TickTwo = new TickDefinition();

        public TickDefinition TickTwo
        {
            get { return m_TickTwo; }
            set { m_TickTwo = value; }
        }
        private ScaleLabelDefinition m_Label = new ScaleLabelDefinition();

        public ScaleLabelDefinition Label
        {
            get { return m_Label; }
            set { m_Label = value; }
        }

        /// <summary>
        /// TickDefinition elements are assigned by position: the first goes to TickOne and the
        /// second to TickTwo, matching the order SaveToXML writes. first_tick toggles, so a third
        /// element would overwrite TickOne and a fourth TickTwo. A missing element leaves the
        /// default TickDefinition in place.
        /// </summary>
        public static ScaleDefinition LoadFromXml(XmlNode location_node)
        {
            bool first_tick = true;
            ScaleDefinition res = new ScaleDefinition();
            foreach (XmlNode node in location_node.ChildNodes)
            {
                // A failure anywhere inside one child, including inside a nested LoadFromXml,
                // skips only that child.
                try
                {
                    switch (node.Name)
                    {
                        case "Radius": res.Radius = XmlConvert.ToDouble(node.InnerText);

                            break;
                        case "ShowArc": res.ShowArc = XmlConvert.ToBoolean(node.InnerText);

                            break;
                        case "ArcWidth": res.ArcWidth = XmlConvert.ToDouble(node.InnerText);

                            break;

                        case "TickDefinition":
                            if (first_tick)
                            {
                                res.TickOne = TickDefinition.LoadFromXml(node);
                            }
                            else
                            {
                                res.TickTwo = TickDefinition.LoadFromXml(node);
                            }
                            first_tick = !first_tick;

                            break;

                        case "ScaleLabelDefinition":
                            res.Label = ScaleLabelDefinition.LoadFromXml(node);

                            break;

                        default:
                            break;
                    }
                }
                catch { }
            }
            return res;
        }

        /// <summary>
        /// TickOne is written before TickTwo. Both use the TickDefinition element name, so
        /// LoadFromXml tells them apart only by this order.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ScaleDefinition");
            xmlWriter.WriteElementString("Radius", XmlConvert.ToString(m_Radius));
            xmlWriter.WriteElementString("ShowArc", XmlConvert.ToString(m_ShowArc));
            xmlWriter.WriteElementString("ArcWidth", XmlConvert.ToString(m_ArcWidth));

            m_TickOne.SaveToXML(xmlWriter);
            m_TickTwo.SaveToXML(xmlWriter);
            m_Label.SaveToXML(xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Deep copy: each nested definition is cloned, so edits to the copy's ticks or label do
        /// not reach this scale.
        /// </summary>
        public ScaleDefinition VirtualClone()
        {
            return new ScaleDefinition
            {
                ArcWidth = this.m_ArcWidth,
                Label = this.m_Label.VirtualClone(),
                Radius = this.m_Radius,
                ShowArc = this.m_ShowArc,
                TickOne = this.m_TickOne.VirtualClone(),
                TickTwo = this.m_TickTwo.VirtualClone()
            };
        }
    }
}
