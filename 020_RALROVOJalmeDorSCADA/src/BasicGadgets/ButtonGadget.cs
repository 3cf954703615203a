/*
 * Gadget that shows a bitmap or a text label, keeps a panel link, and saves and loads itself as a
 * Button XML element. Image files go through TouchEditImageLoader, which fills m_bitmap and
 * m_bitmapLoaded by reference. Paint draws the bitmap stretched or clipped to the box; with no
 * path set it draws the text, and with a path set but no bitmap loaded it draws the file name. The
 * Text, BitmapPath and Stretch setters report each change through GadgetChanged, while loading and
 * cloning write the fields directly.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.ComponentModel;

using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.AccessoryClasses;
using System.Drawing.Design;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class ButtonGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, IStretch, IVisualAttributes
    {
        private string m_text;

        private Bitmap m_bitmap;
        private bool m_stretch;
        private string m_bitmapPath;
        private PanelLink m_referedPanel;
        /// <summary>
        /// Paint decides whether to draw the image from this flag, not from whether m_bitmap is
        /// non-null.
        /// </summary>
        private bool m_bitmapLoaded;

        [Browsable(false)]
        public Bitmap Bitmap
        {
            get
            {
                return m_bitmap;
            }
            set
            {
                m_bitmap = value;
            }
        }

        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
        public string BitmapPath
        {
            get
            {
                return m_bitmapPath;
            }
            set
            {
                // The loader gets the current stretch setting and may replace both the bitmap and
                // the loaded flag through ref. Its return value becomes the stored path.
                m_bitmapPath = TouchEditImageLoader.SelectBitmap((GadgetBase)this, value, ref m_bitmap, m_stretch, ref m_bitmapLoaded);
                GadgetChanged();
            }
        }

        public bool Stretch
        {
            get
            {
                return m_stretch;
            }
            set
            {
                // Turning stretch off while a bitmap is present resizes the box to the bitmap's
                // pixel size, for example 64 by 48. Turning it on keeps the current size.
                if (!value&&m_bitmap!=null)
                {
                    Geometry.Width = m_bitmap.Width;
                    Geometry.Height = m_bitmap.Height;
                }
                m_stretch = value;
                GadgetChanged();
            }
        }

        [Editor(typeof(PanelListEditor), typeof(UITypeEditor))]
        public PanelLink ReferedPanel
        {
            get
            {
                return m_referedPanel;
            }
            set
            {
                m_referedPanel = value;
            }
        }

        public string Text
        {
            get { return this.m_text; }
            set
            {
                this.m_text = value;
                GadgetChanged();
            }
        }

        /// <summary>
        /// m_bitmap is null when Stretch is set, so construction never resizes the geometry. Each
        /// setter here also calls GadgetChanged.
        /// </summary>
        public ButtonGadget(GadgetBase gb)
            : base(gb)
        {
            this.Text = "button";
            this.ReferedPanel = PanelLink.GetDefaultInstance();

            m_bitmap = null;
            m_bitmapPath = "";

            this.Stretch = true;
            this.m_bitmapLoaded = false;

        }

        public static ButtonGadget GetDefaultInstance()
        {
            ButtonGadget tmp = new ButtonGadget(new GadgetBase());

            return tmp;
        }

        public override string ToString()
        {
            string format = "Button";
            return format;
        }

        /// <summary>
        /// Image and stretch fields are written directly, bypassing the setters. As a result no
        /// change events fire, and a false StretchImage does not resize the loaded geometry.
        /// </summary>
        public static ButtonGadget LoadFromXML(XmlNode node)
        {
            ButtonGadget gadget = new ButtonGadget(GadgetBase.LoadFromXml(node));

            foreach (XmlNode attributeNode in node.ChildNodes)
            {
                switch (attributeNode.Name)
                {
                    case "Text":
                        gadget.Text = attributeNode.Attributes["Value"].Value;
                        break;
                    case "PanelLink":
                        gadget.ReferedPanel = PanelLink.LoadFromXML(attributeNode);
                        break;
                    case "ImageFile":
                        // Only the file name survives: a saved path such as C:\old\pump.png is
                        // reloaded from the images folder under the current directory. An empty
                        // name passes an empty path to the loader.
                        string tmp = System.IO.Path.GetFileName(attributeNode.Attributes["Value"].Value);
                        string tmpPath = "";
                        if (tmp != "")
                        {
                            tmpPath = System.IO.Directory.GetCurrentDirectory() +
                                "\\images\\" + System.IO.Path.GetFileName(attributeNode.Attributes["Value"].Value);
                        }
                        gadget.m_bitmapPath = TouchEditImageLoader.LoadBitmap(tmpPath, ref gadget.m_bitmap, ref gadget.m_bitmapLoaded);
                        break;
                    case "StretchImage":
                        gadget.m_stretch = System.Xml.XmlConvert.ToBoolean(attributeNode.Attributes["Value"].Value);
                        break;
                }
            }
            return gadget;

        }

        /// <summary>
        /// Writes a Button element holding the base content, Text, the panel link if present,
        /// ImageFile and StretchImage. ImageFile carries its Value, plus Width and Height when a
        /// bitmap exists; LoadFromXML reads only Value from ImageFile.
        /// </summary>
        public override void SaveToXML(XmlWriter xmlWriter)
        {           
            xmlWriter.WriteStartElement("Button");
            base.SaveToXML(xmlWriter);
            xmlWriter.WriteStartElement("Text");
            xmlWriter.WriteAttributeString("Value", this.Text);
            xmlWriter.WriteEndElement();

            if (this.ReferedPanel != null)
            {
                this.ReferedPanel.SaveToXML(xmlWriter);
            }
            
            xmlWriter.WriteStartElement("ImageFile");
            xmlWriter.WriteAttributeString("Value", this.BitmapPath);

            if (this.m_bitmap != null)
            {
                xmlWriter.WriteAttributeString("Width", this.m_bitmap.Width.ToString());
                xmlWriter.WriteAttributeString("Height", this.m_bitmap.Height.ToString());
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("StretchImage");
            xmlWriter.WriteAttributeString("Value", System.Xml.XmlConvert.ToString(this.Stretch));
 
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

        }

        /// <summary>
        /// The constructor's defaults are overwritten. The bitmap is cloned only when it is loaded
        /// and non-null; otherwise the copy keeps the null set by its constructor. Stretch is
        /// copied into the field, so the copy is not resized.
        /// </summary>
        public override GadgetBase VirtualClone()
        {
            ButtonGadget cl = new ButtonGadget(base.VirtualClone());
            cl.Text = this.Text;
            cl.ReferedPanel = this.ReferedPanel;

            cl.m_bitmapPath = this.BitmapPath;
            cl.m_bitmapLoaded = this.m_bitmapLoaded;
            if (m_bitmapLoaded && m_bitmap!=null)
            {
                cl.m_bitmap = (Bitmap)this.m_bitmap.Clone();
            }

            cl.m_stretch = this.Stretch;
           
            return cl;
        }

        public override void Paint(Graphics g)
        {
            base.Paint(g);

            if (this.m_bitmapLoaded)
            {
                RectangleF destRect = new RectangleF
                    ((float)this.Geometry.X, (float)this.Geometry.Y, (float)this.Geometry.Width, (float)this.Geometry.Height);

                if (m_stretch)
                {
                    g.DrawImage(m_bitmap, destRect);
                }
                else
                {
                    // Unstretched, the bitmap is drawn at native size from the box's top-left
                    // corner and clipped to the box, so a larger bitmap is cut at the edge. The
                    // previous clip is restored afterwards.
                    Region oldClip = g.Clip;
                    Rectangle newRect = new Rectangle((int)destRect.X, (int)destRect.Y, (int)destRect.Width, (int)destRect.Height);
                    g.Clip = new Region(destRect);
                    g.DrawImageUnscaled(m_bitmap, newRect);
                    g.Clip = oldClip;
                }
            }
            else if(this.BitmapPath=="")
            {
                DrawTextField(this.Text, g, this.Geometry.BoundsF, VisualAttributes);
            }
            else
            {
                // A path that is set but not loaded shows only its file name, centered in a
                // 12-point monospace font.
                DrawTextField(System.IO.Path.GetFileName(m_bitmapPath), Brushes.White, ContentAlignment.MiddleCenter,
                    g, new Font(System.Drawing.FontFamily.GenericMonospace, 12), Brushes.Black, this.Geometry.BoundsF);
            }
        }

        /// <summary>
        /// Returns one fresh surrogate object on every call.
        /// </summary>
        public object[] GetValueList()
        {
            object[] result = null;

            result = new object[1];
            result[0] = new GadgetValueContainerSurrogate();

            return result;
        }

        /// <summary>
        /// Returns null when no bitmap is held; otherwise returns one entry pairing the bitmap with
        /// its path.
        /// </summary>
        public TouchEditImage[] GetImagesList()
        {
            if (this.m_bitmap != null)
            {
                return new TouchEditImage[] { new TouchEditImage(this.m_bitmap, this.m_bitmapPath) };
            }
            return null;
        }

        public bool GetStretch()
        {
            return this.Stretch;
        }

        public void SetStretch(bool stretch)
        {
            this.Stretch = stretch;
        }

        /// <summary>
        /// Builds a new one-item list on each read, holding this gadget's single VisualAttributes.
        /// </summary>
        [Browsable(false)]
        public List<VisualAttributes> VisualAttributesList
        {
            get
            {
                return new List<VisualAttributes>(){this.VisualAttributes};
            }
        }
    }
}
