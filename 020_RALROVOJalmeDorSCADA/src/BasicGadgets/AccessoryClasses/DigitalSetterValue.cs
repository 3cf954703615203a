using System;
using System.Drawing;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using System.Windows.Forms.Design;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
	/// <summary>
	/// Jedna vrednost digital setter gadgeta
	/// </summary>
	public class DigitalSetterValue
	{
		/// <summary>
		/// Construktor
		/// </summary>
		/// <param name="parentGadget">gadget kom setter pripada</param>
		/// <param name="text">Text koji se prikazuje</param>
		/// <param name="value">vrednost koja se setuje</param>
		/// <param name="tb">time button koji se koristi za postavljanje</param>
		/// <param name="va">stilovi</param>
		public DigitalSetterValue(GadgetBase parentGadget, string text, int value, TimeButton tb,VisualAttributes va)
		{
			m_text = text;
			m_value = value;
			// The time button and visual attributes are cloned, so the setter never shares them
			// with the caller. The VisualAttributes setter also subscribes to change events on the
			// clone.
			m_timeButton = tb.VirtualClone();
			VisualAttributes = va.VirtualClone();
			m_bitmap = null;
			m_bitmapPath = "";
			m_stretch = true;
			m_bitmapLoaded = false;

			m_bitmapActive = null;
			m_bitmapActivePath = "";
			m_bitmapActiveLoaded = false;

			// The parent may be null, as the parameterless constructor passes. While it is null,
			// the bitmap path setters and the stretch notification do nothing.
			m_parrentGadget = parentGadget;
		}

		/// <summary>
		/// Construktor
		/// </summary>
		/// <param name="parentGadget">gadget kom setter pripada</param>
		public DigitalSetterValue(GadgetBase parentGadget) : this(parentGadget, "No text", 0,TimeButton.GetDefaultInstance(),VisualAttributes.GetDefaultInstance())
		{
		}

		/// <summary>
		/// Construktor
		/// </summary>
		public DigitalSetterValue() : this(null, "No text", 0, TimeButton.GetDefaultInstance(),VisualAttributes.GetDefaultInstance())
		{
		}

		#region Memper-vars

		/// <summary>
		/// Delegat za obavestenje o promeni value-a
		/// </summary>
		/// <param name="sender">objekat koji je pozvao fju</param>
		public delegate void DigitalSetterValueChangedEventHandler(DigitalSetterValue sender);
		/// <summary>
		/// Dogadjaj koji se desava kada se value setera promeni
		/// </summary>
		public event DigitalSetterValueChangedEventHandler ValueChanged;

		/// <summary>
		/// Okida DS value changed event
		/// </summary>
		private void OnValueChanged()
		{
			if (ValueChanged != null) ValueChanged(this);
		}

		private int m_value;

		private string m_text;

		/// <summary>
		/// Text koji se pojavljuje kada value postane aktivan
		/// </summary>
		public string Text
		{
			get { return m_text; }
			set { m_text = value; OnValueChanged(); }
		}

		private VisualAttributes m_visualAttributes;
		private TimeButton m_timeButton;
		private Bitmap m_bitmap;
		private string m_bitmapPath;
		private bool m_stretch;
		private bool m_bitmapLoaded;

		private Bitmap m_bitmapActive;
		private string m_bitmapActivePath;
		private bool m_bitmapActiveLoaded;

		/// <summary>
		/// Time button koji se koristi za postavljanje
		/// </summary>
		public TimeButton TimeButton
		{
			get { return m_timeButton; }
			set { m_timeButton = value; }
		}
		#endregion

		#region Properties

		private GadgetBase m_parrentGadget;

		/// <summary>
		/// Gadget koji sadrzi setter
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public GadgetBase ParrentGadget
		{
			get { return m_parrentGadget; }
			set { m_parrentGadget = value; }
		}

		/// <summary>
		/// Bitmap path, postavi prozor za izbor bitmape
		/// </summary>
		[System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor),
		     typeof(System.Drawing.Design.UITypeEditor))]
		public string BitmapPath
		{
			get { return m_bitmapPath; }
			set
			{
				// With no parent, the assignment is silently dropped and the path keeps its old
				// value.
				if(ParrentGadget != null)
				{
					m_bitmapPath = TouchEditImageLoader.SelectBitmap(ParrentGadget, value, ref
					                                                                       	m_bitmap, m_stretch,
					                                                 ref m_bitmapLoaded);
					ParrentGadget.GadgetChanged();
				}
			}
		}

		/// <summary>
		/// Bitmapa setera
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public Bitmap Bitmap
		{
			get { return m_bitmap; }
			set { m_bitmap = value; }
		}

		/// <summary>
		/// Da li je bitmap ucitana
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool BitmapLoaded
		{
			get { return m_bitmapLoaded; }
			set { m_bitmapLoaded = value; }
		}


		/// <summary>
		/// Bitmap path, postavi prozor za izbor bitmape
		/// </summary>
		[System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor),
		     typeof(System.Drawing.Design.UITypeEditor))]
		public string BitmapActivePath
		{
			get { return m_bitmapActivePath; }
			set
			{
				if (ParrentGadget != null)
				{
					m_bitmapActivePath = TouchEditImageLoader.SelectBitmap(ParrentGadget, value, ref
																		   m_bitmapActive, m_stretch,
																	 ref m_bitmapActiveLoaded);
					ParrentGadget.GadgetChanged();
				}
			}
		}

		/// <summary>
		/// Bitmapa setera
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public Bitmap BitmapActive
		{
			get { return m_bitmapActive; }
			set { m_bitmapActive = value; }
		}

		/// <summary>
		/// Da li je bitmap ucitana
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool BitmapActiveLoaded
		{
			get { return m_bitmapActiveLoaded; }
			set { m_bitmapActiveLoaded = value; }
		}

		/// <summary>
		/// Da li se strecz-uje bitmap
		/// </summary>
		public bool Stretch
		{
			get
			{
				return m_stretch;
			}
			set
			{
				// Turning stretch off resizes the parent gadget to the bitmap's natural size. This
				// only happens when both a bitmap and a parent exist. The non-short-circuit '&' is
				// safe here because no operand dereferences anything.
				if(!value & (m_bitmap!= null) & (ParrentGadget!= null) )

				{
					ParrentGadget.Geometry.Width = m_bitmap.Width;
					ParrentGadget.Geometry.Height = m_bitmap.Height;
				}
				
				m_stretch = value;
				if (ParrentGadget != null)
					ParrentGadget.GadgetChanged();
				
			}
		}

		/// <summary>
		/// Vrednost setera
		/// </summary>
		public int Value { get { return m_value; } set { m_value = value; } }


		/// <summary>
		/// Stilovi koji se koriste za text
		/// </summary>
		public VisualAttributes VisualAttributes
		{
			get { return m_visualAttributes; }
			set
			{
				m_visualAttributes = value;
				// Every assignment adds a handler and never removes the one on the previous
				// object. An attributes object assigned twice therefore raises ValueChanged twice
				// per change.
				value.OnVisualAttributesChanged += value_OnVisualAttributesChanged;
			}
		}

		/// <summary>
		/// Redraw-uje kada se Vissual-i promene
		/// </summary>
		/// <param name="sender">objekat koji je pozvao</param>
		/// <param name="e">eventargs</param>
		private void value_OnVisualAttributesChanged(object sender, EventArgs e)
		{
			OnValueChanged();
		}



		#endregion

		#region Override-ovane fje

		/// <summary>
		/// Override-ovan toString()
		/// </summary>
		/// <returns>string</returns>
		public override string ToString()
		{
			var retVal = "(" + (m_bitmap == null ? Text : m_bitmap.Size.ToString()) + "," + m_value.ToString() + ")";
			return retVal;
		}
		#endregion

		#region Load/Save

		/// <summary>
		/// Ucitava vrednost setera iz xml-a
		/// </summary>
		/// <param name="node">xml node</param>
		/// <param name="dsg">gadget od kog je setter kreiran</param>
		/// <returns>setter</returns>
		public static DigitalSetterValue LoadFromXML(XmlNode node, DigitalSetterGadget dsg)
		{
			// The default instance comes with its own default VisualAttributes. It is replaced
			// below either by the loaded element or by a clone of the parent gadget's attributes.
			DigitalSetterValue retVal = GetDefaultInstance();
			retVal.ParrentGadget = dsg;
			// A missing Value attribute or a non-integer value makes this throw.
			retVal.Value = int.Parse(node.Attributes["Value"].Value);
			var vaLoaded = false;
			foreach (XmlNode childNode in node.ChildNodes)
			{
				switch (childNode.Name)
				{
					case "Text":
						retVal.Text = childNode.Attributes["Value"].Value;
						break;
					case "TimeButton":
						retVal.TimeButton = TimeButton.LoadFromXML(childNode);
						break;
					case "VisualAttributes":
						vaLoaded = true;
						retVal.VisualAttributes = VisualAttributes.LoadFromXML(childNode);
						break;
					case "ImageFile":
						{
							// Only the file name is kept. The image is always loaded from the
							// images folder under the process's current directory, whatever
							// directory was saved. An empty name leaves the load path empty.
							var filename = System.IO.Path.GetFileName(childNode.Attributes["Value"].Value);
							var loadpath = "";
							// The StretchImage element written by SaveToXML is read back in its
							// own case below.
							if (filename != "")
								loadpath = System.IO.Directory.GetCurrentDirectory() + "\\images\\" +
								           System.IO.Path.GetFileName(childNode.Attributes["Value"].Value);
							retVal.m_bitmapPath = TouchEditImageLoader.LoadBitmap(loadpath, ref retVal.m_bitmap,
																				  ref retVal.m_bitmapLoaded);
						}
						break;
					case "StretchImage":
						retVal.m_stretch = XmlConvert.ToBoolean(childNode.Attributes["Value"].Value);
						break;
					case "ActiveImageFile":
						{
							var filename = System.IO.Path.GetFileName(childNode.Attributes["Value"].Value);
							var loadpath = "";
							if (filename != "")
								loadpath = System.IO.Directory.GetCurrentDirectory() + "\\images\\" +
								           System.IO.Path.GetFileName(childNode.Attributes["Value"].Value);
							retVal.m_bitmapActivePath = TouchEditImageLoader.LoadBitmap(loadpath, ref retVal.m_bitmapActive,
																					ref retVal.m_bitmapActiveLoaded);
						}
						break;
				}
			}
			if(!vaLoaded)
				retVal.VisualAttributes = dsg.VisualAttributes.VirtualClone();
			return retVal;
		}

		/// <summary>
		/// Snima u xml
		/// </summary>
		/// <param name="xmlWriter">xml writer</param>
		public void SaveToXML(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("State");

			xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(Value));
			if (BitmapPath != "")
			{
				// Saving strips the path down to the file name in the object itself, not only in
				// the XML. This matches how LoadFromXML rebuilds the path.
				m_bitmapPath = System.IO.Path.GetFileName(BitmapPath);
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
			}

			if (BitmapActivePath != "")
			{
				m_bitmapActivePath = System.IO.Path.GetFileName(BitmapActivePath);
				xmlWriter.WriteStartElement("ActiveImageFile");
				xmlWriter.WriteAttributeString("Value", BitmapActivePath);
				if (m_bitmapActive != null)
				{
					xmlWriter.WriteAttributeString("Width", m_bitmapActive.Width.ToString());
					xmlWriter.WriteAttributeString("Height", m_bitmapActive.Height.ToString());
				}
				xmlWriter.WriteEndElement();
			}
			
			//Text
			xmlWriter.WriteStartElement("Text");
			xmlWriter.WriteAttributeString("Value", Text);
			xmlWriter.WriteEndElement();
			VisualAttributes.SaveToXML(xmlWriter);
			TimeButton.SaveToXML(xmlWriter);

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Napravi novi setter sa default vrednostima
		/// </summary>
		/// <returns>novi setter</returns>
		public static DigitalSetterValue GetDefaultInstance()
		{
			return new DigitalSetterValue();
		}

		/// <summary>
		/// Napravi kopiju setera
		/// </summary>
		/// <returns>kopija setera</returns>
		public DigitalSetterValue VirtualClone()
		{
			// ParrentGadget is passed through, so the clone points to the same parent. The time
			// button and attributes are cloned by the constructor.
			var retVal = new DigitalSetterValue(ParrentGadget, Text, Value, TimeButton, VisualAttributes);
			retVal.m_bitmapPath = BitmapPath;
			retVal.m_stretch = m_stretch;
			retVal.m_bitmapLoaded = m_bitmapLoaded;
			// Bitmaps are copied only when they are marked loaded. Otherwise the clone keeps the
			// path and the loaded flag but has no bitmap.
			if (m_bitmapLoaded && m_bitmap != null)
				retVal.m_bitmap = (Bitmap)m_bitmap.Clone();
			retVal.m_bitmapActivePath = BitmapActivePath;
			retVal.m_bitmapActiveLoaded = m_bitmapActiveLoaded;
			if (m_bitmapActiveLoaded && m_bitmapActive != null)
				retVal.m_bitmapActive = (Bitmap)m_bitmapActive.Clone();
			return retVal;
		} 
		#endregion

		/// <summary>
		/// Promeni velicinu fonta
		/// </summary>
		/// <param name="scale">koeficijent za koji se menja velicina</param>
		public void ResizeFont(double scale)
		{
			Color color = VisualAttributes.TextColor;
			Color backgroundColor = VisualAttributes.BackgroundColor;

			Font newFont;

			GraphicsUnit gu = VisualAttributes.Font.Unit;
			string fontfamily = VisualAttributes.Font.Name;
			bool bold = VisualAttributes.Font.Bold;
			bool italic = VisualAttributes.Font.Italic;
			bool strikeout = VisualAttributes.Font.Strikeout;
			bool underlined = VisualAttributes.Font.Underline;
			// Size is scaled in the font's own unit. Scale 1.5 turns a 10-point font into 15
			// points.
			float size = VisualAttributes.Font.Size*(float) scale;

			try
			{
				// If the font cannot be created, for example because the scaled size is zero or
				// negative, the exception is swallowed and the old font stays.
				newFont = new Font(fontfamily, size,
					(FontStyle) ((bold ? FontStyle.Bold : 0) | (italic ? FontStyle.Italic : 0) |
					             (strikeout ? FontStyle.Strikeout : 0) |
					             (underlined ? FontStyle.Underline : 0)), gu);
				VisualAttributes.Font = newFont;
			}
			catch{}
		}
	}
}
