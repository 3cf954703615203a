/*
 * A gadget that shows either a loaded bitmap or a text label, bound to one attached variable and
 * holding a list of digital-indicator state descriptions. Instances come from the constructor
 * wrapping a generic GadgetBase, from LoadFromXML, or from VirtualClone, and SaveToXML writes the
 * Text, ImageFile, StretchImage and StatesDescription elements that LoadFromXML reads back by
 * name. The bitmap, its path and a loaded flag are kept in step by TouchEditImageLoader, and Paint
 * picks image or text from that flag. State entries added through Add get this gadget as parent
 * and call back through ParrentGadgetChanged and ParrentGeometry.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms.Design;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    /// <summary>
    /// Summary description for TimeProgram
    /// </summary>
    public class TPGGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, IStretch, IAttachedVariables, IVisualAttributes, IDigitalIndicatorValuesParrentGadget
    {

        #region private declaration

        /// <summary>
        /// State descriptions; entries that arrive through Add have their parent set to this
        /// gadget, while a list assigned through the property setter is taken as it is.
        /// </summary>
        private List<DigitalIndicatorValue> m_digitalIndicatorValues;
        private Bitmap m_bitmap;
        private AttachedVariable m_attachedValue;
        private string m_text;
        /// <summary>
        /// Set only by the image loader or by cloning; Paint tests this flag, not whether m_bitmap
        /// is null, to decide between drawing the image and drawing text.
        /// </summary>
        private bool m_bitmapLoaded;
        private string m_bitmapPath;
        private bool m_stretch;
        #endregion

        #region public declaration

        public string Text
        {
            get { return m_text; }
            set
            {
                // The new text is stored first and then GadgetChanged is raised.
                m_text = value;
                GadgetChanged();
            }
        }

        public bool Stretch
        {
            get { return m_stretch; }
            set
            {
                // Turning stretch off with a bitmap present resizes the gadget to the bitmap's
                // pixel size, so a 64 by 32 bitmap makes the gadget 64 wide and 32 high and the
                // unscaled draw in Paint fills the bounds; turning it on leaves the geometry as it
                // is.
                if ((value == false) && (m_bitmap != null))
                {
                    Geometry.Width = m_bitmap.Width;
                    Geometry.Height = m_bitmap.Height;
                }
                m_stretch = value;
                GadgetChanged();
            }
        }

        [Browsable(false)]
        public Bitmap Bitmap
        {
            get { return m_bitmap; }
            // Assigning here changes neither m_bitmapLoaded nor the path, and raises no
            // GadgetChanged.
            set { m_bitmap = value; }
        }

        [EditorAttribute(typeof(FileNameEditor), typeof(UITypeEditor))]
        public string BitmapPath
        {
            get { return m_bitmapPath; }
            set
            {
                // The requested path, bitmap, stretch setting and loaded flag go to SelectBitmap,
                // which can replace the bitmap and flag by ref; the stored path is whatever the
                // loader returns, which need not equal value.
                m_bitmapPath = TouchEditImageLoader.SelectBitmap(this, value, ref m_bitmap, m_stretch, ref m_bitmapLoaded);
                GadgetChanged();
            }
        }

        public AttachedVariable AttachedValue
        {
            get { return m_attachedValue; }
            set { m_attachedValue = value; }
        }

        /// <summary>
        /// constructor which shapes this gadget out of a generic one
        /// </summary>
        public TPGGadget(GadgetBase gb)
            : base(gb)
        {
            m_digitalIndicatorValues = new List<DigitalIndicatorValue>();

            // Properties are assigned through their setters, so GadgetChanged is raised during
            // construction; with the bitmap still null, setting Stretch to true resizes nothing.
            AttachedValue = new AttachedVariable();
            Bitmap = null;
            m_bitmapPath = "";
            Stretch = true;
            Text = "TPG";

            m_bitmapLoaded = false;
        }

        /// <summary>
        /// returns a default instance of this gadget
        /// </summary>
        public static TPGGadget GetDefaultInstance()
        {
            TPGGadget newGadget = new TPGGadget(new GadgetBase());
            return newGadget;
        }

        /// <summary>
        /// Loads this gadget from its Xml definition
        /// </summary>
        public static TPGGadget LoadFromXML(XmlNode node)
        {
            // The base gadget is built from the same node first; child elements are then applied
            // in document order and unknown names are ignored.
            TPGGadget newGadget = new TPGGadget(GadgetBase.LoadFromXml(node));
            string imagePath;
            string tempName;
            foreach (XmlNode currentNode in node.ChildNodes)
            {
                switch (currentNode.Name)
                {
                    case "Value":
                        newGadget.AttachedValue = AttachedVariable.LoadFromXML(currentNode);
                        break;
                    case "StatesDescription":
                        foreach (XmlNode child in currentNode.ChildNodes)
                        {
                            switch (child.Name)
                            {
                                case "State":
                                    newGadget.Add(DigitalIndicatorValue.LoadFromXML(child));
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case "ImageFile":

                        // Only the file name of the stored path is kept, and the image is looked
                        // for in an images folder under the current working directory, so a stored
                        // path ending in pump.bmp becomes that directory plus \images\pump.bmp; an
                        // empty name passes an empty path to the loader.
                        tempName = Path.GetFileName(currentNode.Attributes["Value"].Value);
                        imagePath = "";
                        if (tempName != "")
                        {
                            imagePath = Directory.GetCurrentDirectory() + "\\images\\" + Path.GetFileName(currentNode.Attributes["Value"].Value);
                        }

                        // The loader fills the bitmap and the loaded flag by ref and returns the
                        // path kept on the gadget.
                        newGadget.m_bitmapPath = TouchEditImageLoader.LoadBitmap(imagePath, ref newGadget.m_bitmap, ref newGadget.m_bitmapLoaded);

                        break;
                    case "StretchImage":
                        // Written to the field, not through the Stretch setter, so a false value
                        // does not resize the geometry loaded with the base gadget.
                        newGadget.m_stretch = XmlConvert.ToBoolean(currentNode.Attributes["Value"].Value);
                        break;
                    case "Text":
                        newGadget.Text = currentNode.Attributes["Value"].Value;
                        break;
                    default:
                        break;
                }
            }
            return newGadget;
        }

        /// <summary>
        /// returns the gadget displayble name
        /// </summary>
        public override string ToString()
        {
            string temp = "Time Program";
            return temp;
        }

        /// <summary>
        /// paints this gadget to the passed Graphic Context
        /// </summary>
        /// <param name="g"></param>
        public override void Paint(Graphics g)
        {
            // Base painting comes first, so the image or text is drawn over it.
            base.Paint(g);
            if (m_bitmapLoaded)
            {
                RectangleF paintZone = Geometry.BoundsF;
                if (m_stretch == true)
                {
                    // Stretched mode scales the whole bitmap to the gadget bounds.
                    g.DrawImage(m_bitmap, paintZone);
                }
                else
                {
                    // Unstretched mode draws the bitmap at its own size from the top-left corner,
                    // with the clip narrowed to the bounds so a larger bitmap is cropped; the
                    // earlier clip is put back afterwards.
                    Region oldClip = g.Clip;
                    // The casts drop fractional parts of the float bounds.
                    Rectangle paintRectangle = new Rectangle((int)paintZone.X, (int)paintZone.Y, (int)paintZone.Width, (int)paintZone.Height);

                    g.Clip = new Region(paintZone);
                    g.DrawImageUnscaled(m_bitmap, paintRectangle);
                    g.Clip = oldClip;
                }
            }
            else
            {
                // With no loaded image, an empty path shows Text using the gadget's visual
                // attributes, while a set path shows just its file name, centred in a 12-point
                // monospace font with white and black brushes.
                if (BitmapPath == "")
                {
                    DrawTextField(Text, g, Geometry.BoundsF, VisualAttributes);
                }
                else
                {
                    DrawTextField(Path.GetFileName(m_bitmapPath),
                        Brushes.White,
                        ContentAlignment.MiddleCenter,
                        g,
                        new Font(FontFamily.GenericMonospace, 12),
                        Brushes.Black,
                        Geometry.BoundsF);
                }
            }
        }

        /// <summary>
        /// saves this gadget into its Xml definition
        /// </summary>
        /// <param name="xmlWriter"></param>
        public override void SaveToXML(XmlWriter xmlWriter)
        {
            // Everything is nested in one TPG element; Width and Height on ImageFile are written
            // for the current bitmap, but LoadFromXML reads only the Value attribute.
            xmlWriter.WriteStartElement("TPG");
            base.SaveToXML(xmlWriter);
            AttachedValue.SaveToXML(xmlWriter);

            // The StatesDescription element is written even when the list is empty.
            xmlWriter.WriteStartElement("StatesDescription");

            foreach (DigitalIndicatorValue div in DigitalIndicatorValues)
            {
                div.SaveToXML(xmlWriter);
            }

            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Text");
            xmlWriter.WriteAttributeString("Value", Text);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("ImageFile");
            xmlWriter.WriteAttributeString("Value", BitmapPath);
            if (m_bitmap != null)
            {
                xmlWriter.WriteAttributeString("Width", m_bitmap.Width.ToString());
                xmlWriter.WriteAttributeString("Height", m_bitmap.Height.ToString());
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("StretchImage");
            xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(Stretch));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// returns a virtual clone of this gadget
        /// </summary>
        public override GadgetBase VirtualClone()
        {
            // Path, loaded flag and stretch go straight into the clone's fields, so no image
            // loader runs and no geometry resize happens.
            TPGGadget gClone = new TPGGadget(base.VirtualClone());
            gClone.AttachedValue = AttachedValue.VirtualClone();

            gClone.m_bitmapPath = BitmapPath;
            gClone.m_bitmapLoaded = m_bitmapLoaded;
            // The bitmap is copied only when it is both loaded and non-null; otherwise the clone
            // keeps the null bitmap set by its constructor.
            if ((m_bitmapLoaded == true) && (m_bitmap != null))
            {
                gClone.m_bitmap = (Bitmap)m_bitmap.Clone();
            }
            gClone.m_stretch = Stretch;
            // Text is set through the property, so the clone raises GadgetChanged.
            gClone.Text = Text;
            foreach (DigitalIndicatorValue div in m_digitalIndicatorValues)
            {
                // Each state description is cloned with the new clone passed in as its parent, and
                // added straight to the list rather than through Add, so the clone's entries do not
                // have their parent reassigned here.
                gClone.m_digitalIndicatorValues.Add(div.VirtualClone(gClone));
            }
            return gClone;
        }

        #endregion

        #region region IGadgetValueContainer members

        public object[] GetValueList()
        {
            // One surrogate object stands for the gadget's value list.
            return new object[]{new GadgetValueContainerSurrogate()};
        }

        #endregion

        #region region IGadgetImages members

        public TouchEditImage[] GetImagesList()
        {
            // Without a bitmap the result is null, not an empty array.
            if (Bitmap != null)
            {
                return new TouchEditImage[] { new TouchEditImage(this.Bitmap, this.BitmapPath) };
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region region IStretch members

        public bool GetStretch()
        {
            // Reports true whatever the Stretch property holds, and SetStretch ignores its
            // argument.
            return true;
        }

        public void SetStretch(bool stretch)
        {
        }

        #endregion

        #region region IAttachedVariables members

        [Browsable(false)]
        public List<AttachedVariable> AttachedVariables
        {
            get
            {
                // A new one-item list is built on each read, so adding to or removing from it does
                // not change the gadget.
                return new List<AttachedVariable>() { AttachedValue };
            }
        }

        #endregion

        #region region IVisualAttributes members

        [Browsable(false)]
        public List<VisualAttributes> VisualAttributesList
        {
            get
            {
                // As with AttachedVariables, each read returns a fresh one-item list.
                return new List<VisualAttributes>() { VisualAttributes };
            }
        }

        #endregion

        #region region IDigitalIndicatorValueContainer members

        [EditorAttribute(typeof(DigitalIndicatorValueCustomCollectionEditor), typeof(UITypeEditor))]
        public List<DigitalIndicatorValue> DigitalIndicatorValues
        {
            get { return m_digitalIndicatorValues; }
            // The replacement list is stored as given, without setting any entry's parent.
            set { m_digitalIndicatorValues = value; }
        }

        public void Add(DigitalIndicatorValue div)
        {
            // The parent is set before the entry joins the list, so the entry can reach this
            // gadget once it is listed.
            div.ParrentGadget = this;
            m_digitalIndicatorValues.Add(div);
        }

        #endregion

        #region region IDigitalIndicatorValuesParrentGadget members

        public void ParrentGadgetChanged()
        {
            // State entries call this to report their own changes as changes of this gadget.
            GadgetChanged();
        }

        public RectangleGeometry ParrentGeometry
        {
            get
            {
                // Entries get the gadget's own geometry object, not a copy made here.
                return Geometry;
            }
        }

        #endregion

    }
}
