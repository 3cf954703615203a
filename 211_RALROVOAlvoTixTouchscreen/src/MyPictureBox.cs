/*
 * Picture control that paints its BackColor, then the image stretched or at the origin, then an
 * optional border. While painting, an animatable image is registered with ImageAnimator if the
 * control is visible, enabled, parented and not in design mode. Each frame change invalidates the
 * control, and the next paint advances the frame. currentlyAnimating records whether the image is
 * registered, so registration is not repeated.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class MyPictureBox : Control
	{
		public Image Image;

		public BorderStyle BorderStyle;
		public PictureBoxSizeMode SizeMode;

		bool currentlyAnimating;
		bool handleValid;
		private object internalSyncObject = new object();

		public MyPictureBox()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get
			{
				CreateParams cParams = base.CreateParams;
				cParams.ExStyle |= 0x00000020; //WS_EX_TRANSPARENT
				return cParams;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		internal bool IsAnimated()
		{
			// True only for an image with more than one time-based frame.
			return Image != null && System.Drawing.ImageAnimator.CanAnimate(Image);
		}

		internal void StopAnimate()
		{
			Animate(false);
		}

		internal void StartAnimate()
		{
			Animate(true);
		}

		private void Animate()
		{
			Animate(!DesignMode && Visible && Enabled && Parent != null);
		}

		private void Animate(bool animate)
		{
			// Registration changes only when the wanted state differs from the current one; with
			// no Image nothing is done and the flag is left unchanged.
			if (animate != currentlyAnimating)
			{
				if (animate)
				{
					if (Image != null)
					{
						ImageAnimator.Animate(Image, new EventHandler(OnFrameChanged));
						currentlyAnimating = animate;
					}
				}
				else
				{
					if (Image != null)
					{
						ImageAnimator.StopAnimate(Image, new EventHandler(OnFrameChanged));
						currentlyAnimating = animate;
					}
				}
			}
		}

		private void OnFrameChanged(object o, EventArgs e)
		{
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.FillRectangle(new SolidBrush(BackColor), ClientRectangle);

			if (Image != null)
			{
				Animate();
				// Moves the animated image to its current frame before it is drawn.
				ImageAnimator.UpdateFrames();
				// Only StretchImage scales to the control; every other SizeMode draws the image
				// unscaled at the top-left corner.
				if (SizeMode == PictureBoxSizeMode.StretchImage)
				{
					g.DrawImage(Image, new Rectangle(0, 0, this.Width, this.Height));
				}
				else
				{
					g.DrawImage(Image, new Point(0, 0));
				}
			}
			switch (BorderStyle)
			{
				case BorderStyle.Fixed3D:
					ControlPaint.DrawBorder3D(g, ClientRectangle);
					break;
				case BorderStyle.FixedSingle:
					ControlPaint.DrawBorder(g, ClientRectangle, Color.Black, ButtonBorderStyle.Solid);
					break;
			}
		}

		internal void InvalidateEx()
		{
		}

		private void InitializeComponent()
		{
		}
	}
}
