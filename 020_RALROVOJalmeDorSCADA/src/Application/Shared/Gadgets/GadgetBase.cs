using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
	/// <summary>
	/// Base gadget object can paint gadget rectangle (without text), 
	/// it can draw text fields with 9 text aligngements, and resize to new scale
	/// </summary>
	public class GadgetBase
	{
		/// <summary>
		/// Determines whether this gadget is locked or not
		/// </summary>
		[Description("When is panel locked then user cannot move or resize it.")]
		public bool Locked
		{
			// The value is kept only when GoObject is set; before that, assigning Locked has no
			// effect and the getter keeps returning the old value.
			set
			{
				if (this.m_goObject != null)
				{
					this.m_goObject.Locked = value;
					m_locked = value;
				}
			}
			get{return m_locked;}
		}

		protected RectangleGeometry			m_geometry;
		protected VisualAttributes			m_visualAttributes;
		protected GadgetsContainer			m_parrentContainer;

		protected BoxUI						m_goObject;
		protected bool						m_locked;

		/// <summary>
		/// Occurs when gadget geometry is changed	
		/// </summary>
		public event GeometryChangedEventHandler GadgetGeometryChangedEvent;

		/// <summary>
		/// Occurs when every gadget property is changed
		/// </summary>
		public event GadgetChangedEventHandler GadgetChangedEvent;

		/// <summary>
		/// Occurs when action is performed over GadgetAction class (can be blinking, rotation, task invoking)
		/// </summary>
		public event ActionPerformedEventHandler ActionPerformedEvent;

		/// <summary>
		/// Handler for geometry changed event. Fires GadgetGeometryChangedEvent
		/// </summary>
		/// <param name="oldRect">old rectangle dimensions</param>
		/// <param name="newRect">new rectangle dimensions</param>
		private void GadgetGeometryChanged(RectangleF oldRect,RectangleF newRect)
		{
			// fire event
			if(GadgetGeometryChangedEvent != null) 
				GadgetGeometryChangedEvent(oldRect,newRect);
		}

		/// <summary>
		/// Fires GadgetEventHandler
		/// </summary>
		public void GadgetChanged()
		{
			// fire event
			if(GadgetChangedEvent != null) 
				GadgetChangedEvent(this,true,null);
		}
		
		/// <summary>
		/// Fires ActionPerformedEvent
		/// </summary>
		/// <param name="gb">backward referece to this gadget</param>
		/// <param name="actionDescription">batch of descriptions on which action was performed</param>
		public void ActionPerformed(GadgetBase gb, string actionDescription)
		{
			// fire event
			if(ActionPerformedEvent != null) 
				ActionPerformedEvent(gb, actionDescription);
		}

		#region Properties

		public RectangleGeometry Geometry
		{
			set 
			{
				m_geometry = value;
				// Each assignment adds a subscription; a previous geometry is not unsubscribed and
				// keeps forwarding its changes. Assigning the same instance twice reports each
				// change twice.
				m_geometry.GeometryChangedEvent += new GeometryChangedEventHandler(
					m_geometry_GeometryChangedEvent);
			}
			get 
			{
				return m_geometry;
			}
		}

		[Browsable(false)]
		public virtual VisualAttributes VisualAttributes
		{
			set {m_visualAttributes = value;}
			get{return m_visualAttributes;}
		}

		[Browsable(false)]
		public GadgetsContainer ParentContainer
		{
			set{m_parrentContainer = value;}
			get {return m_parrentContainer;}
		}

		/// <summary>
		/// Gets or sets the diagram box object
		/// </summary>
		[Browsable(false)]
		public BoxUI GoObject
		{
			set{m_goObject = value;}
			get {return m_goObject;}
		}

		#endregion
		
		#region Public methods
		
			/// <summary>
			/// Invokes copy constructor
			/// </summary>
			/// <returns>Copy of this object</returns>
			public virtual GadgetBase VirtualClone()
			{
				GadgetBase tmp = new GadgetBase(this);
				return tmp;
			}

			/// <summary>
			/// Paints this gadget. There is no difference beetween Paint in GraphicsPanel icon mode
			/// </summary>
			/// <param name="gr">Instance of current Graphics class</param>
			public virtual void Paint(Graphics gr)
			{
				// The float casts truncate toward zero, so the filled area can be up to a pixel
				// smaller than the geometry.
				Rectangle rect = new Rectangle((int)m_geometry.X, (int)m_geometry.Y, (int)m_geometry.Width,
					(int)m_geometry.Height);
				// only background filling
				gr.FillRectangle(m_visualAttributes.BackgroundBrush, rect);
			}

			/// <summary>
			/// Draws text text with given allignment
			/// </summary>
			/// <param name="text">Text to be aligned</param>
			/// <param name="backgroundBrush">Background color</param>
			/// <param name="textAlign">One of 9 possible alignments</param>
			/// <param name="gr">Current instance of Graphics class</param>
			/// <param name="font">Font</param>
			/// <param name="brush">Brush for text drawing</param>
			/// <param name="rect">Rectangle where text is to be drawn</param>
			public void DrawTextField(string text,Brush backgroundBrush,
				ContentAlignment textAlign, Graphics gr, Font font, Brush brush, RectangleF rect)
			{
				// The text is measured before clipping, so its offsets use the full text size.
				// Text wider than the rectangle starts left of it when centered or right-aligned
				// and is cut by the clip.
				SizeF size = gr.MeasureString(text,font);
				float aRectX  = (float) rect.X;
				float aRectY  = (float)rect.Y;
				float aRectW  = (float)rect.Width;
				float aRectH  = (float)rect.Height;

				gr.FillRectangle(backgroundBrush,rect);
				Region oldRegion = gr.Clip;
				// The clip keeps text inside the field. The previous clip is restored after the
				// switch so later painting is unaffected.
				gr.Clip = new Region(rect);
			
				// For any other alignment value only the background is filled. Example for
				// TopCenter: X=0, Width=100 and a text width of 40 place the text at 30.
				switch(textAlign)
				{
					case ContentAlignment.TopLeft:
						gr.DrawString(text, font, brush, aRectX, aRectY);
						break;
					case ContentAlignment.TopCenter:
						gr.DrawString(text, font, brush, aRectX+aRectW/2 - size.Width/2, aRectY);
						break;
					case ContentAlignment.TopRight:
						gr.DrawString(text, font, brush, aRectX+aRectW-size.Width, aRectY);
						break;
					case ContentAlignment.MiddleLeft:
						gr.DrawString(text,font,brush,aRectX,aRectY+aRectH/2-size.Height/2);
						break;
					case ContentAlignment.MiddleCenter:
						gr.DrawString(text,font,brush,aRectX+aRectW/2-size.Width/2, aRectY+aRectH/2-size.Height/2);
						break;
					case ContentAlignment.MiddleRight:
						gr.DrawString(text,font,brush, aRectX+aRectW-size.Width, aRectY+aRectH/2-size.Height/2);
						break;
					case ContentAlignment.BottomLeft:
						gr.DrawString(text,font,brush,aRectX, aRectY+aRectH-size.Height);
						break;
					case ContentAlignment.BottomCenter:
						gr.DrawString(text,font,brush,aRectX+aRectW/2-size.Width/2, aRectY+aRectH-size.Height);
						break;
					case ContentAlignment.BottomRight:
						gr.DrawString(text,font,brush, aRectX+aRectW-size.Width, aRectY+aRectH-size.Height);
						break;
				}
				gr.Clip = oldRegion;
			}

			/// <summary>
			/// Draws text with given visual attributes
			/// </summary>
			/// <param name="text">Text that is drawn</param>
			/// <param name="gr">Current instance of Graphics class</param>
			/// <param name="rect">Rectangle where tex is to be drawn</param>
			/// <param name="va">Visual attributes</param>
			public void DrawTextField(string text,Graphics gr, RectangleF rect, VisualAttributes va)
			{
				DrawTextField(text,va.BackgroundBrush, va.TextAlignment , gr,
					va.Font,va.TextBrush,rect);
			}

			/// <summary>
			/// Changes geometry and visual attributes of this gadget
			/// </summary>
			/// <param name="scaleX">Factor(percentage) of new independent X geometry dimension to old ones
			/// (NewWidth = OldWidth * ScaleX)</param>
			/// <param name="scaleY">Factor(percentage) of new independent Y geometry dimension to old ones
			/// (NewHeight = OldHeight * ScaleY)</param>
			public virtual void Resize(double scaleX, double scaleY)
			{
				// change geometry and call GadgetGeometryWasChanged
				double x = Geometry.X;
				// The corners are scaled, not the size, so the position scales too: X=10,
				// Width=20, scaleX=2 gives corners 20 and 60, so X=20 and Width=40.
				double y;
				double x1 = Geometry.X + Geometry.Width;
				y = Geometry.Y;
				double y1 = Geometry.Y + Geometry.Height;
				// apply scaling
				x *= scaleX;
				x1 *= scaleX;
				y *= scaleY;
				y1 *= scaleY;
				Geometry.X = x;
				Geometry.Y = y;
				Geometry.Width = x1 - x;
				Geometry.Height = y1 - y;
			
				// change visual attributes
				System.Drawing.Color newTextColor = this.VisualAttributes.TextColor;
				System.Drawing.Color newBackgroundColor = this.VisualAttributes.BackgroundColor;
				System.Drawing.Font newFont;
				System.Drawing.GraphicsUnit unit = this.VisualAttributes.Font.Unit;
				string name = this.VisualAttributes.Font.Name;
				bool bold = this.VisualAttributes.Font.Bold;
				bool italic = this.VisualAttributes.Font.Italic;
				bool strikeout= this.VisualAttributes.Font.Strikeout;
				bool underline = this.VisualAttributes.Font.Underline;
				// The font uses the mean of both factors: size 10 with scaleX=2 and scaleY=1
				// becomes 15.
				float newFontSize = this.VisualAttributes.Font.Size * (float)((scaleX+scaleY)/2);

				// Regular is zero, so the OR keeps exactly the flags of the current font.
				System.Drawing.FontStyle newStyle =
					(bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular) |
					(italic ? System.Drawing.FontStyle.Italic : System.Drawing.FontStyle.Regular)|
					(strikeout ? System.Drawing.FontStyle.Strikeout : System.Drawing.FontStyle.Regular)|
					(underline ? System.Drawing.FontStyle.Underline : System.Drawing.FontStyle.Regular);
				// The Font constructor throws on a size of zero or less. In that case the old font
				// stays, but the geometry above is already scaled.
				try 
				{
					newFont = new System.Drawing.Font(name, newFontSize,newStyle,unit);
					this.VisualAttributes.Font = newFont;
				} 
				catch
				{
				}
			}

		#endregion
			
		#region Constructors and Serialization

			public GadgetBase(RectangleGeometry rect, VisualAttributes va, bool locked)
			{
				// Geometry and attributes are cloned so the caller's instances are not shared, and
				// both point back to this gadget.
				this.Geometry = rect.VirtualClone();
				this.Geometry.ParrentGadget = this;
				this.VisualAttributes = va.VirtualClone();
				this.m_visualAttributes.ParrentGadget = this;
				// This sets the field directly, so the value is not passed to a diagram box here.
				this.m_locked = locked;
			}

			public GadgetBase(RectangleGeometry rect, VisualAttributes va)
				:this(rect,va,false)
			{}

			/// <summary>
			/// The source is copied through its clones; Locked comes from the getter.
			/// </summary>
			public GadgetBase(GadgetBase gadgetBase)
				: this(gadgetBase.Geometry, gadgetBase.VisualAttributes,gadgetBase.Locked)
			{}

			public GadgetBase()
				:this(RectangleGeometry.GetDefaultInstance(), VisualAttributes.GetDefaultInstance())
			{}

			#region XML stuff

			public virtual void SaveToXML(XmlWriter xmlWriter)
			{
				// Writes attributes, then geometry, then Locked.
				this.m_visualAttributes.SaveToXML(xmlWriter);
				this.m_geometry.SaveToXML(xmlWriter);
				xmlWriter.WriteStartElement("Locked");
					xmlWriter.WriteString(XmlConvert.ToString(this.Locked));
				xmlWriter.WriteEndElement();
			}			

			public static GadgetBase LoadFromXml(XmlNode node)
			{
				VisualAttributes va = VisualAttributes.GetDefaultInstance();
				RectangleGeometry geom = RectangleGeometry.GetDefaultInstance();
				bool locked = false;

				// Child order does not matter. Unknown elements are ignored, a repeated element
				// overwrites the earlier one, and missing ones keep the defaults.
				foreach (XmlNode nd in node.ChildNodes)
				{
					switch(nd.Name)
					{
						case "Location":
							geom = RectangleGeometry.LoadFromXML(nd);
							break;
						case "VisualAttributes":
							va = VisualAttributes.LoadFromXML(nd);
							break;
						case "Locked":
							// XmlConvert accepts only "true", "false", "1" or "0" and throws
							// FormatException otherwise.
							locked = XmlConvert.ToBoolean(nd.InnerText);
							break;
					}
				}
				// This always creates a plain GadgetBase, whatever type saved the node.
				return new GadgetBase(geom, va, locked);
			}
			#endregion

		#endregion

		#region RectangleGeometry event handler

			private void m_geometry_GeometryChangedEvent(RectangleF oldRect, RectangleF newRect)
			{
				GadgetGeometryChanged(oldRect, newRect);
			}

		#endregion
	}
}
