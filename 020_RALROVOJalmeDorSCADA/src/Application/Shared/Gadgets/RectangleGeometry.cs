/*
 * Holds a gadget rectangle in double precision and notifies subscribers whenever it changes. Each
 * coordinate setter and the BoundsF setter capture the old float bounds, update the field and
 * raise GeometryChangedEvent with the old and new rectangles. The class also converts to integer
 * rectangles, tests whether a point hits it, clones itself, and reads and writes the X, Y, W and H
 * elements of a Location XML block.
 */
using System.Drawing;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
	[TypeConverter(typeof(RectangleGeometryTypeConverter))]
	[Description("Expand to change the rectangle values.")]
	public class RectangleGeometry
	{
		public event GeometryChangedEventHandler GeometryChangedEvent;

		protected double m_x;
		protected double m_y;
		protected double m_width;
		protected double m_height;
		private GadgetBase m_parrentGadget;
		

		[Browsable(false)]
		public GadgetBase ParrentGadget
		{
			get { return m_parrentGadget; }
			set { m_parrentGadget = value; }
		}

		[Category("Location")]
		[TypeConverter(typeof(DoubleValueConverter))]
		public double X
		{
			get { return m_x; }
			set
			{
				// The old bounds are read before the field changes so that handlers receive both
				// the previous and the new rectangle.
				RectangleF boundsOld = this.BoundsF;
				m_x = value;

				GeometryChanged(boundsOld, this.BoundsF);
			}
		}

		[Category("Location")]
		[TypeConverter(typeof(DoubleValueConverter))]
		public double Y
		{
			get { return m_y; }
			set
			{
				RectangleF boundsOld = this.BoundsF;
				m_y = value;

				GeometryChanged(boundsOld, this.BoundsF);
			}
		}

		[Category("Size")]
		[TypeConverter(typeof(DoubleValueConverter))]
		public double Width
		{
			get { return m_width; }
			set
			{
				RectangleF boundsOld = this.BoundsF;
				m_width = value;

				GeometryChanged(boundsOld, this.BoundsF);
			}
		}

		[Category("Size")]
		[TypeConverter(typeof(DoubleValueConverter))]
		public double Height
		{
			get { return m_height; }
			set
			{
				RectangleF boundsOld = this.BoundsF;
				m_height = value;

				GeometryChanged(boundsOld, this.BoundsF);
			}
		}	



		
		[Browsable(false)]
		public RectangleF BoundsF
		{
			get { return new RectangleF((float)this.X, (float)this.Y, (float)this.Width, (float)this.Height); }
			set
			{
				// All four fields are set directly, so one change raises a single event, unlike
				// Bounds.
				RectangleF boundsOld = this.BoundsF;
				m_x = value.X;
				m_y = value.Y;
				m_width = value.Width;
				m_height = value.Height;

				GeometryChanged(boundsOld, this.BoundsF);
			}
		}

		[Browsable(false)]
		public Rectangle Bounds
		{
			// The casts truncate toward zero, so X = 10.7 gives 10.
			get { return new Rectangle((int)this.X, (int)this.Y, (int)this.Width, (int)this.Height); }
			set
			{
				// Going through the four properties raises four events, each reporting an
				// intermediate rectangle.
				this.X = value.X;
				this.Y = value.Y;
				this.Width = value.Width;
				this.Height = value.Height;
			}
		}
        

		[Browsable(false)]
		public Rectangle BoundsShifted
		{
			// The same as Bounds, moved one pixel right and one pixel down.
			get { return new Rectangle((int)this.X + 1, (int)this.Y + 1, (int)this.Width, (int)this.Height); }
		}

		/// <summary>
		/// Fields are set directly, so construction raises no event.
		/// </summary>
		public RectangleGeometry(double x, double y, double width, double height) 
		{
			m_x = x;
			m_y = y;
			m_width = width;
			m_height = height;
		}
		
		public RectangleGeometry(Size size)
		{
			m_x = 0.0;
			m_y = 0.0;
			m_width = size.Width;
			m_height = size.Height;
		}


		/// <summary>
		/// Edges count as inside: for the rectangle (0, 0, 10, 10), the point (10, 10) lies on it.
		/// </summary>
		public bool LaysOn(double x, double y)
		{
			return (m_x <= x && m_x + m_width >= x && m_y <= y && m_y + m_height >= y); 
		}

		public static RectangleGeometry GetDefaultInstance()
		{
			return new RectangleGeometry(200.0, 200.0, 100.0, 30.0);
		}

		public static RectangleGeometry LoadFromXML(XmlNode location_node)
		{
			// Starts from the default 200, 200, 100, 30, so absent or unparsable elements keep
			// those values. Each element's parse error is swallowed, and unknown names are
			// ignored.
			RectangleGeometry retVal = GetDefaultInstance();

			foreach (XmlNode node in location_node.ChildNodes)
			{
				try
				{
					switch (node.Name)
					{
						case "X":
							retVal.X = XmlConvert.ToDouble(node.InnerText);
							break;

						case "Y":
							retVal.Y = XmlConvert.ToDouble(node.InnerText);
							break;

						case "W":
							retVal.Width = XmlConvert.ToDouble(node.InnerText);
							break;

						case "H":
							retVal.Height = XmlConvert.ToDouble(node.InnerText);
							break;
					}
				}
				catch
				{
				}
			}

			return retVal;
		}

		/// <summary>
		/// Writes the element names that LoadFromXML reads back, using XmlConvert for
		/// culture-independent numbers.
		/// </summary>
		public void SaveToXML(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Location");

			xmlWriter.WriteStartElement("X");
			xmlWriter.WriteString(System.Xml.XmlConvert.ToString(this.X));
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("Y");
			xmlWriter.WriteString(System.Xml.XmlConvert.ToString(this.Y));
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("W");
			xmlWriter.WriteString(System.Xml.XmlConvert.ToString(this.Width));
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("H");
			xmlWriter.WriteString(System.Xml.XmlConvert.ToString(this.Height));
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Compares the doubles exactly. This is an overload, not an override of Object.Equals.
		/// </summary>
		public bool Equals(RectangleGeometry rect)
		{
			if (rect.X == this.X && rect.Y == this.Y && rect.Width == this.Width && rect.Height == this.Height)
				return true;
			else
				return false;
		}


		/// <summary>
		/// Copies only the four values; event subscribers and ParrentGadget are not carried over.
		/// </summary>
		public RectangleGeometry VirtualClone()
		{

			double cloneX = this.m_x;
			double cloneY = this.m_y;
			double cloneWidth = this.m_width;
			double cloneHeight = this.m_height;
			

			RectangleGeometry clone = new RectangleGeometry(cloneX, cloneY, cloneWidth, cloneHeight);

			return clone;
		
		}
		


		/// <summary>
		/// Raises the event only when there is a subscriber.
		/// </summary>
		private void GeometryChanged(RectangleF oldRect, RectangleF newRect)
		{
			if (this.GeometryChangedEvent != null)
			{
				this.GeometryChangedEvent(oldRect, newRect);
			}    
		}


	}
}
