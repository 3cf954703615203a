using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;

using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
	[TypeConverter(typeof(TouchEditColorTypeConverter))]
	[Editor(typeof(TouchEditColorUITypeEditor), typeof(UITypeEditor))]
	[Description("Click to change color")]
	public class TouchEditColor
	{
		/// <summary>
		/// One dialog instance is shared by every colour editor in the process.
		/// </summary>
		public static ColorDialog Dialog = new ColorDialog();

		private Color m_color;
		[Editor(typeof(TouchEditColorPropertyUITypeEditor), typeof(ColorEditor))]
		public Color Color
		{
			get { return m_color; }
			// Only RGB is taken from the assigned value; the current alpha is kept, so setting
			// Color.Red on a half-transparent colour stays half-transparent.
			set
			{
                //alpha channel stays as is.
                m_color = Color.FromArgb(m_color.A, value);
				if (ColorChanged != null) { ColorChanged(this, new EventArgs()); }
			}
		}
		public event EventHandler ColorChanged;
		public byte Alpha
		{
			get
			{
				return m_color.A;
			}
			set
			{
				// Only alpha changes here; the RGB part of the current colour is kept.
				m_color = Color.FromArgb(value, m_color);
				if (ColorChanged != null) { ColorChanged(this, new EventArgs()); }
			}
		}

		public static implicit operator Color(TouchEditColor color)
		{
			return color.Color;
		}

		public TouchEditColor(Color color)
		{
			m_color = color;
		}

		/// <summary>
		/// Attribute form wins when R, G and B are all present; a missing A means fully opaque.
		/// Without them the inner text is read as eight hex digits, first pair alpha, e.g.
		/// "80FF0000" is half-transparent red.
		/// </summary>
		public static TouchEditColor LoadFromXML(XmlNode node)
		{
			if (node != null)
			{
				if ((node.Attributes["R"] != null) && (node.Attributes["G"] != null) && (node.Attributes["B"] != null))
				{
					if (node.Attributes["A"] != null)
					{
						return new TouchEditColor(Color.FromArgb(
						   XmlConvert.ToInt32(node.Attributes["A"].Value),
						   XmlConvert.ToInt32(node.Attributes["R"].Value),
						   XmlConvert.ToInt32(node.Attributes["G"].Value),
						   XmlConvert.ToInt32(node.Attributes["B"].Value)));
					}
					else
					{
						return new TouchEditColor(Color.FromArgb(
						   255,
						   XmlConvert.ToInt32(node.Attributes["R"].Value),
						   XmlConvert.ToInt32(node.Attributes["G"].Value),
						   XmlConvert.ToInt32(node.Attributes["B"].Value)));
					}
				}
				else
				{
					// Text that is too short or not hex falls back to a colour name, forced
					// opaque.
					try
					{
						return new TouchEditColor(Color.FromArgb(
							Convert.ToInt32(node.InnerText.Substring(0, 2), 16),
							Convert.ToInt32(node.InnerText.Substring(2, 2), 16),
							Convert.ToInt32(node.InnerText.Substring(4, 2), 16),
                            Convert.ToInt32(node.InnerText.Substring(6, 2), 16)));
					}
					catch (Exception)
					{
						return new TouchEditColor(Color.FromArgb(255, Color.FromName(node.InnerText)));
					}
				}
			}
			else
			{
				// A missing node yields opaque white.
				return new TouchEditColor(Color.FromArgb(255, Color.White));
			}
		}
		public void SaveToXML(XmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString("A", XmlConvert.ToString(m_color.A));
			xmlWriter.WriteAttributeString("R", XmlConvert.ToString(m_color.R));
			xmlWriter.WriteAttributeString("G", XmlConvert.ToString(m_color.G));
			xmlWriter.WriteAttributeString("B", XmlConvert.ToString(m_color.B));
			// The colour name is written as inner text next to the attributes; on reload the
			// attributes take precedence.
			xmlWriter.WriteString(m_color.Name);
		}

		public TouchEditColor VirtualClone()
		{
			return new TouchEditColor(m_color);
		}
	}
}
