/*
 * Holds one visual state of an alarm indicator gadget: its text, its visual attributes, an
 * optional bitmap and a three-valued condition on each of the alarm's active, acknowledged and
 * memory bits. Setting the text, bitmap path or stretch flag, or changing the attributes, calls
 * the parent gadget's GadgetChanged when a parent is set. LoadFromXML fills a parentless default
 * instance from child elements and accepts both the bitConfig layout and the legacy BitMask
 * layout. SaveToXML writes only the bitConfig layout. VirtualClone copies the state for another
 * parent, and ResizeFont scales the font.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
	public class AlarmIndicatorValue
	{
		/// <summary>
		/// The bit positions are kept as strings so they can be matched directly against the pos
		/// and BitPosition attribute text in LoadFromXML. SaveToXML writes the same numbers as
		/// literals.
		/// </summary>
		public const string ALARM_ACTIVE_BIT_POSITION = "8";
		public const string ALARM_ACK_BIT_POSITION = "9";
		public const string ALARM_MEM_BIT_POSITION = "10";

        /// <summary>
        /// The condition one status bit must meet. DontCare is the constructor default and is also
        /// what any unrecognised text maps to.
        /// </summary>
        public enum AlarmState
        {
            True = 0,
            False,
            DontCare
        }
		string				m_text;
		VisualAttributes	m_visualAttributes;
		Bitmap				m_bitmap;
		string				m_bitmapPath;
		AlarmIndicatorGadget		m_parrentGadget;
		bool				m_stretch;
		bool				m_bitmapLoaded;
        AlarmState          m_active;
        AlarmState          m_acknowledged;
        AlarmState          m_memory;

        public AlarmState Memory
        {
            get { return m_memory; }
            set { m_memory = value; }
        }

        public AlarmState Acknowledged
        {
            get { return m_acknowledged; }
            set { m_acknowledged = value; }
        }

        public AlarmState Active
        {
            get { return m_active; }
            set { m_active = value; }
        }

		[Browsable(false)]
		public bool BitmapLoaded
		{
			get { return m_bitmapLoaded; }
			set { m_bitmapLoaded = value; }
		}

		/// <summary>
		/// Assigning a new instance hooks its change event so that later edits reach the parent
		/// gadget. The value must not be null, because the handler is attached through it.
		/// </summary>
		public VisualAttributes VisualAttributes
		{
			get { return m_visualAttributes; }
			set 
			{
				m_visualAttributes = value;
				value.OnVisualAttributesChanged += new EventHandler(value_OnVisualAttributesChanged);
			}
		}

		private void value_OnVisualAttributesChanged(object sender, EventArgs e)
		{
			if (m_parrentGadget != null)
			{
				m_parrentGadget.GadgetChanged();
			}
		}


		/// <summary>
		/// Changing the text calls the parent's GadgetChanged. With no parent the value is only
		/// stored.
		/// </summary>
		public string Text
		{
			get { return m_text; }
			set 
			{
				m_text = value; 
				if (this.ParrentGadget != null)
				{
					ParrentGadget.GadgetChanged();
				}
			}
		}

		[Browsable(false)]
		public AlarmIndicatorGadget ParrentGadget
		{
			get { return m_parrentGadget; }
			set { m_parrentGadget = value; }
		}

		/// <summary>
		/// A new path is only taken when a parent gadget exists. SelectBitmap gets the parent, the
		/// requested path and the stretch flag, fills m_bitmap and m_bitmapLoaded by reference, and
		/// returns the path to store. Without a parent the assignment is ignored and the old path
		/// stays.
		/// </summary>
		[EditorAttribute(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string BitmapPath
		{
			get { return m_bitmapPath; }
			set 
			{ 
				if (this.ParrentGadget!=null) 
				{
					m_bitmapPath = TouchEditImageLoader.SelectBitmap(this.ParrentGadget, value, ref m_bitmap, m_stretch, ref m_bitmapLoaded); 
					this.ParrentGadget.GadgetChanged();
				}
			}
		}

		[Browsable(false)]
		public Bitmap Bitmap
		{
			get { return  m_bitmap; }
			set { m_bitmap = value; }
		}

		public bool Stretch
		{
			get { return m_stretch; }
			set 
			{ 
				// Turning stretch off while a bitmap and a parent exist resizes the parent to the
				// bitmap's pixel size, so a 48x32 image gives a 48x32 gadget. This happens before
				// m_stretch changes.
				if ((value == false) && (m_bitmap != null) && (ParrentGadget != null))
				{
					ParrentGadget.Geometry.Width = m_bitmap.Width;
					ParrentGadget.Geometry.Height = m_bitmap.Height;
				}
				m_stretch = value; 
				if (this.ParrentGadget!=null) 
				{ this.ParrentGadget.GadgetChanged();
				}
			}
		}

		/// <summary>
		/// Sets the defaults: no bitmap, an empty path, stretch on, default visual attributes and
		/// DontCare for all three bits. It hooks the default attributes' change event.
		/// </summary>
		public AlarmIndicatorValue(AlarmIndicatorGadget parentGadget, string text)
		{
			m_text = text;
			m_bitmap = null;
			m_bitmapPath = "";
			m_stretch = true;
			m_visualAttributes = VisualAttributes.GetDefaultInstance();
			m_bitmapLoaded = false;
            m_active = AlarmState.DontCare;
            m_acknowledged = AlarmState.DontCare;
            m_memory = AlarmState.DontCare;
			m_parrentGadget = parentGadget;
			VisualAttributes.OnVisualAttributesChanged += new EventHandler(VisualAttributes_OnVisualAttributesChanged);
		}

		private void VisualAttributes_OnVisualAttributesChanged(object sender, EventArgs e)
		{
			if (ParrentGadget != null)
			{
				ParrentGadget.GadgetChanged();
			}
		}

		/// <summary>
		/// Uses "Digital Indicator" as the default text. The ParrentGadget assignment repeats what
		/// the chained constructor already set.
		/// </summary>
		public AlarmIndicatorValue(AlarmIndicatorGadget dig) : this(dig, "Digital Indicator")
		{
			ParrentGadget = dig;
		}

		/// <summary>
		/// Creates an instance with no parent, so later setters only store their values.
		/// GetDefaultInstance and LoadFromXML start from this.
		/// </summary>
		public AlarmIndicatorValue() : this(null)
		{
		}

		public override string ToString()
		{
			// Shows "(text)" when there is no bitmap, and otherwise the bitmap size, e.g.
			// "({Width=48, Height=32})".
			return "(" + ((m_bitmap == null) ? Text : m_bitmap.Size.ToString()) + ")";
		}

		/// <summary>
		/// Starts from a parentless default and applies each recognised child element in document
		/// order, so a later duplicate overwrites an earlier one. Unknown elements are skipped. A
		/// recognised element without its expected attribute throws NullReferenceException.
		/// </summary>
		public static AlarmIndicatorValue LoadFromXML(XmlNode node)
		{
			AlarmIndicatorValue av = AlarmIndicatorValue.GetDefaultInstance();

            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Text":
                        av.m_text = childNode.Attributes["Value"].Value;
                        break;
                    case "VisualAttributes":
                        av.VisualAttributes = VisualAttributes.LoadFromXML(childNode);
                        break;
                    case "ImageFile":
                        {
                            // Only the file name is kept and resolved under the images folder of
                            // the current working directory, so "C:\x\pump.bmp" becomes
                            // "<cwd>\images\pump.bmp". An empty name passes "" to LoadBitmap.
                            string file = Path.GetFileName(childNode.Attributes["Value"].Value);
                            string upath = "";
                            if (file != "")
                            {
                                upath = Directory.GetCurrentDirectory() + "\\images\\" + Path.GetFileName(childNode.Attributes["Value"].Value);
                            }
                            av.m_bitmapPath = TouchEditImageLoader.LoadBitmap(upath, ref av.m_bitmap, ref av.m_bitmapLoaded);
                        }
                        break;
                    case "StretchImage":
                        // The instance has no parent yet, so this setter neither resizes anything
                        // nor calls GadgetChanged.
                        av.Stretch = XmlConvert.ToBoolean(childNode.Attributes["Value"].Value);
                        break;
                    // Each "b" child with pos 8, 9 or 10 sets the active, acknowledged or memory
                    // condition. Other positions and other element names are ignored.
                    case "bitConfig":
                        foreach (XmlNode bcn in childNode.ChildNodes)
                        {
                            if (bcn.Name == "b")
                            {
                                string position = bcn.Attributes["pos"].Value;
                                string state = bcn.InnerText;
                                switch (position)
                                {
                                    case ALARM_MEM_BIT_POSITION:
                                        av.m_memory = StringToAlarmState(state);
                                        break;
                                    case ALARM_ACK_BIT_POSITION:
                                        av.m_acknowledged = StringToAlarmState(state);
                                        break;
                                    case ALARM_ACTIVE_BIT_POSITION:
                                        av.m_active = StringToAlarmState(state);
                                        break;
                                }
                            }
                        }
                        break;
                    
                    // legacy code
                    case "BitMask":
                        // The older layout uses Bit elements with a BitPosition attribute, mapped
                        // to the same three fields.
                        foreach (XmlNode bcn in childNode.ChildNodes)
                        {
                            if (bcn.Name == "Bit")
                            {
                                string bitpos = bcn.Attributes["BitPosition"].Value;
                                string bmvalue = bcn.InnerText;
                                switch (bitpos)
                                {
                                    case ALARM_MEM_BIT_POSITION:
                                        av.m_memory = StringToAlarmState(bmvalue);
                                        break;
                                    case ALARM_ACK_BIT_POSITION:
                                        av.m_acknowledged = StringToAlarmState(bmvalue);
                                        break;
                                    case ALARM_ACTIVE_BIT_POSITION:
                                        av.m_active = StringToAlarmState(bmvalue);
                                        break;
                                }
                            }
                        }
                        break;
                }
            }
			return av;
		}

        /// <summary>
        /// Accepts both the "1"/"0"/"x" codes that SaveToXML writes and the enum names
        /// True/False/DontCare. Matching is case-sensitive, and any other text gives DontCare.
        /// </summary>
        static AlarmState StringToAlarmState(string stateText)
        {
            switch (stateText)
            {
                case "DontCare":
                case "x":
                    return AlarmState.DontCare;
                case "0":
                case "False":
                    return AlarmState.False;
                case "1":
                case "True":
                    return AlarmState.True;
            }
            return AlarmState.DontCare;
        }

		public static AlarmIndicatorValue GetDefaultInstance()
		{
			return new AlarmIndicatorValue();
		}

		/// <summary>
		/// Writes a State element containing, in order: ImageFile and StretchImage (only when a
		/// path is set), Text, bitConfig, and then the visual attributes.
		/// </summary>
		public void SaveToXML(XmlWriter xmlWriter)
		{	
			xmlWriter.WriteStartElement("State");
			if (this.BitmapPath != "")
			{
				// Saving cuts the stored path down to its bare file name, which matches how
				// LoadFromXML resolves it under the images folder.
				m_bitmapPath = Path.GetFileName(this.BitmapPath);
				xmlWriter.WriteStartElement("ImageFile");
				xmlWriter.WriteAttributeString("Value", this.BitmapPath);
				// Width and Height are written for information only. LoadFromXML reads just the
				// Value attribute.
				if (m_bitmap != null)
				{
					xmlWriter.WriteAttributeString("Width" , m_bitmap.Width.ToString() );
					xmlWriter.WriteAttributeString("Height", m_bitmap.Height.ToString() );
				}
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("StretchImage");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(this.Stretch));
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteStartElement("Text");
			xmlWriter.WriteAttributeString("Value", this.Text);
			xmlWriter.WriteEndElement();


            // The bitConfig element carries a namespace URI. Its three b children are written in
            // the order 8 (active), 9 (acknowledged), 10 (memory).
            xmlWriter.WriteStartElement("bitConfig", "http://schemas.example/xml/gadgets");
            xmlWriter.WriteStartElement("b");
            xmlWriter.WriteAttributeString("pos", "8");
            xmlWriter.WriteString(AlarmStateToString(m_active));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("b");
            xmlWriter.WriteAttributeString("pos", "9");
            xmlWriter.WriteString(AlarmStateToString(m_acknowledged));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("b");
            xmlWriter.WriteAttributeString("pos", "10");
            xmlWriter.WriteString(AlarmStateToString(m_memory));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

			VisualAttributes.SaveToXML(xmlWriter);
			xmlWriter.WriteEndElement();
		}

        /// <summary>
        /// The inverse of StringToAlarmState. The empty string is only returned for values outside
        /// the three defined members.
        /// </summary>
        private string AlarmStateToString(AlarmState alarmState)
        {
            switch (alarmState)
            {
                case AlarmState.True:
                    return "1";
                case AlarmState.False:
                    return "0";
                case AlarmState.DontCare:
                    return "x";
            }
            return "";
        }

		/// <summary>
		/// The path is copied without reloading the image. The bitmap is cloned only when the
		/// loaded flag is set and a bitmap exists; otherwise the clone keeps a null bitmap even
		/// though it copies the flag. The visual attributes are cloned through the setter so that
		/// their change event reaches the new parent.
		/// </summary>
		public AlarmIndicatorValue VirtualClone(AlarmIndicatorGadget parentGadget)
		{
			AlarmIndicatorValue dig = new AlarmIndicatorValue(parentGadget, this.Text);
			dig.m_bitmapPath = this.BitmapPath;
			dig.m_stretch = this.m_stretch;
			dig.VisualAttributes = this.m_visualAttributes.VirtualClone();
            dig.Acknowledged = m_acknowledged;
            dig.Active = m_active;
            dig.Memory = m_memory;
			dig.m_bitmapLoaded = this.m_bitmapLoaded;
			if ((this.m_bitmapLoaded == true) && (this.m_bitmap != null))
			{
				dig.m_bitmap = (Bitmap) this.m_bitmap.Clone();
			}
			return dig;
		}

		/// <summary>
		/// Multiplies the font size by scale, so 10pt at 1.5 becomes 15pt. It rebuilds the style
		/// from the bold, italic, strikeout and underline flags and keeps the name and unit. If
		/// Font rejects the size, for example 0 from a zero scale, the exception is swallowed and
		/// the old font stays.
		/// </summary>
		public void ResizeFont(double scale)
		{
			Color fcolor = VisualAttributes.TextColor;
			Color bcolor = VisualAttributes.BackgroundColor;
			float size = VisualAttributes.Font.Size;
			
			FontStyle style=FontStyle.Regular;
			GraphicsUnit units = VisualAttributes.Font.Unit;
			string fontname = VisualAttributes.Font.Name;
			bool bold = VisualAttributes.Font.Bold;
			bool italic = VisualAttributes.Font.Italic;
			bool striked = VisualAttributes.Font.Strikeout;
			bool underline = VisualAttributes.Font.Underline;
			float new_size = VisualAttributes.Font.Size * (float) scale;

			try 
			{
				if (bold)
				{
					style = style | FontStyle.Bold;
				}
				if (italic)
				{
					style = style | FontStyle.Italic;
				}
				if (striked)
				{
					style = style | FontStyle.Strikeout;
				}
				if (underline)
				{
					style = style | FontStyle.Underline;
				}

				Font fnt = new Font(fontname , new_size, style , units);
				VisualAttributes.Font = fnt;
			}
			catch
			{
			}
		}

	}
}
