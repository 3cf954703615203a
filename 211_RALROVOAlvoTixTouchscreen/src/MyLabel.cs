/*
 * Label control that paints its own background colour, aligned text and optional border. The
 * transparent extended window style and the empty background paint leave all drawing to OnPaint.
 * MyInvalidateEx paints the parent's background for the label's area onto a given Graphics, so a
 * caller can restore what lies behind the label.
 */
using System.Windows.Forms;
using System.Drawing;


namespace RALROVO.AlvoTix.Touchscreen
{
	public class MyLabel : System.Windows.Forms.Control
	{
		private ContentAlignment m_TextAlign;
		private BorderStyle m_BorderStyle;

		public BorderStyle BorderStyle
		{
			get
			{
				return m_BorderStyle;
			}
			set
			{
				m_BorderStyle = value;
			}
		}

		public ContentAlignment TextAlign
		{
			get
			{
				return m_TextAlign;
			}
			set
			{
				m_TextAlign = value;
			}
		}

		public MyLabel()
		{
			// Allows a BackColor with an alpha component.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}
		
		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get
			{
				CreateParams cParams = base.CreateParams;
				// Sets the extended window style flag marked in the trailing comment.
				cParams.ExStyle |= 0x00000020; //WS_EX_TRANSPARENT
				return cParams;
			}
		}

		internal void InvalidateEx()
		{
		}
		
		internal void MyInvalidateEx(Graphics g)
		{
			if (Parent == null)
			{
				return;
			}
			// Location is relative to the parent, so this rectangle is in parent coordinates. It
			// is used as both source and destination, which assumes g draws in the parent's
			// coordinate space.
			Rectangle rc = new Rectangle(Location, Size);
			if (Parent.BackgroundImage != null)
			{
				g.DrawImage(Parent.BackgroundImage, rc, rc, GraphicsUnit.Pixel);
			}
			else
			{
				// With no background image, the parent's BackColor is used instead.
				g.FillRectangle(new SolidBrush(Parent.BackColor), rc);
			}
		}

		/// <summary>
		/// Left empty so the default erase does not paint over what is behind the control.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics psgGraph = e.Graphics;
			StringFormat strFormat = new StringFormat();
			// Maps Left, Center and Right to Alignment Near, Center and Far, and Top, Middle and
			// Bottom to LineAlignment Near, Center and Far. Example: BottomRight gives Far/Far. An
			// unmatched value keeps StringFormat's default, Near/Near, which is top-left.
			switch (m_TextAlign)
			{
				case ContentAlignment.BottomCenter:
					strFormat.Alignment = StringAlignment.Center;
					strFormat.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.BottomLeft:
					strFormat.Alignment = StringAlignment.Near;
					strFormat.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.BottomRight:
					strFormat.Alignment = StringAlignment.Far;
					strFormat.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.MiddleCenter:
					strFormat.Alignment = StringAlignment.Center;
					strFormat.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.MiddleLeft:
					strFormat.Alignment = StringAlignment.Near;
					strFormat.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.MiddleRight:
					strFormat.Alignment = StringAlignment.Far;
					strFormat.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.TopCenter:
					strFormat.Alignment = StringAlignment.Center;
					strFormat.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopLeft:
					strFormat.Alignment = StringAlignment.Near;
					strFormat.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopRight:
					strFormat.Alignment = StringAlignment.Far;
					strFormat.LineAlignment = StringAlignment.Near;
					break;
			}

			//Pintamos el rectangulo
			psgGraph.FillRectangle(new SolidBrush(BackColor), ClientRectangle);
			//pintamos el texto
			psgGraph.DrawString(Text, Font, new SolidBrush(ForeColor), ClientRectangle, strFormat);
			// Only Fixed3D and FixedSingle draw a border; BorderStyle.None draws none.
			switch (BorderStyle)
			{
				case BorderStyle.Fixed3D:
					ControlPaint.DrawBorder3D(psgGraph, ClientRectangle);
					break;
				case BorderStyle.FixedSingle:
					ControlPaint.DrawBorder(psgGraph, ClientRectangle, Color.Black, ButtonBorderStyle.Solid);
					break;
			}
		}
	}
}
