/*
 * Draws a bitmap inside a gadget's rectangle, either scaled to fit or cropped at pixel size, and
 * saves and loads its image settings as XML. Setting BitmapPath runs the file through
 * TouchEditImageLoader with this gadget, which loads the bitmap, may resize the geometry and
 * returns the name to store. LoadFromXML instead uses LoadBitmap on the images folder of the
 * working directory. m_bitmapLoaded decides whether Paint draws the image or a placeholder text.
 */
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
	public class ImageGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, IStretch, IVisualAttributes
	{
		private Bitmap m_bitmap;
		private bool m_stretch;
		private string m_bitmapPath;
		private bool m_bitmapLoaded;

		private bool m_UseImageUrl;
		private string m_ImageUrl;

		[Browsable(false)]
		public Bitmap Bitmap
		{
			get { return m_bitmap; }
			set { m_bitmap = value; }
		}

		[Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
		public string BitmapPath
		{
			get { return m_bitmapPath; }
			set
			{
				// Stores the name returned by the loader, not the value assigned. That is a file
				// name within the project's images folder, or an empty string on failure or empty
				// input.
				m_bitmapPath = TouchEditImageLoader.SelectBitmap(this, value, ref m_bitmap, m_stretch, ref m_bitmapLoaded);
				this.GadgetChanged();
			}
		}

		public bool Stretch
		{
			get { return m_stretch; }
			set
			{
				// Turning stretch off snaps the geometry to the bitmap's pixel size, so a 64 x 48
				// image makes the gadget 64 by 48.
				if (!value & (m_bitmap != null))
				{
					this.Geometry.Width = m_bitmap.Width;
					this.Geometry.Height = m_bitmap.Height;
				}

				m_stretch = value;
				this.GadgetChanged();
			}
		}

		[DefaultValue(false)]
		[DisplayName("Use image url")]
		public bool UseImageUrl
		{
			get { return m_UseImageUrl; }
            set { m_UseImageUrl = value; this.GadgetChanged(); }
		}

		[DisplayName("Image url")]
		[DefaultValue("")]
		public string ImageUrl
		{
			get { return m_ImageUrl; }
            set { m_ImageUrl = value; this.GadgetChanged(); }
		}

		public ImageGadget(GadgetBase gb) : base(gb)
		{
			m_bitmap = null;
			m_bitmapPath = "";
			// Goes through the property so that GadgetChanged runs. With no bitmap yet, the
			// geometry is left as the base supplied it.
			this.Stretch = true;
			m_bitmapLoaded = false;
		}

		public static ImageGadget GetDefaultInstance()
		{
			ImageGadget instance = new ImageGadget(new GadgetBase());

			return instance;
		}

		public override string ToString()
		{
			string retVal = "Image";

			return retVal;
		}

		public override GadgetBase VirtualClone()
		{
			ImageGadget imageClone = new ImageGadget(base.VirtualClone());
			
			// Fields are copied directly, bypassing the setters, so no file is reloaded and no
			// change notification fires. The bitmap is cloned only when a load succeeded.
			imageClone.m_bitmapPath = this.BitmapPath;
			imageClone.m_bitmapLoaded = m_bitmapLoaded;
			if (m_bitmapLoaded && m_bitmap != null)
			{
				imageClone.m_bitmap = (Bitmap)m_bitmap.Clone();
			}

			imageClone.m_stretch = this.Stretch;

			imageClone.m_UseImageUrl = m_UseImageUrl;
			imageClone.m_ImageUrl = m_ImageUrl;

			return imageClone;
		}

		public override void Paint(Graphics g)
		{
			base.Paint(g);


			if (m_bitmapLoaded)
			{
				RectangleF image_bounds = new RectangleF((float)this.Geometry.X, (float)this.Geometry.Y, (float)this.Geometry.Width, (float)this.Geometry.Height);

				if (m_stretch)
				{
					g.DrawImage(m_bitmap, image_bounds);
				}
				else
				{
					// The clip region limits drawing, so an image larger than the gadget is
					// cropped at its bounds. The previous clip is restored afterwards.
					Region oldRegion = g.Clip;
					Rectangle image_bounds_int = new Rectangle((int)image_bounds.X, (int)image_bounds.Y, (int)image_bounds.Width, (int)image_bounds.Height);
					g.Clip = new Region(image_bounds);
					g.DrawImageUnscaled(m_bitmap, image_bounds_int);
					g.Clip = oldRegion;
				}
			}
			else
			{
				// Placeholder text reads "No image" when no path is set, and otherwise shows the
				// file name whose load failed.
				if (this.BitmapPath == "")
				{
					this.DrawTextField("No image", Brushes.White, ContentAlignment.MiddleCenter, g, new Font(FontFamily.GenericMonospace, 12.0f), Brushes.Black, this.Geometry.BoundsF);
				}
				else
				{
					this.DrawTextField(System.IO.Path.GetFileName(m_bitmapPath), Brushes.White, ContentAlignment.MiddleCenter, g, new Font(FontFamily.GenericMonospace, 12.0f), Brushes.Black, this.Geometry.BoundsF);
				}
			}


		}

		public static ImageGadget LoadFromXML(XmlNode node)
		{
			ImageGadget imageGadget = new ImageGadget(RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.GadgetBase.LoadFromXml(node));


			foreach (XmlNode childNode in node.ChildNodes)
			{

				// Fields are set directly, so loading neither resizes the geometry nor raises
				// change notifications. Unknown elements are ignored, and each recognized element
				// must carry a Value attribute.
				switch (childNode.Name)
				{
					case "ImageFile":
						// Only the file name is kept, and it is looked up in an images folder
						// under the current working directory. An empty name passes an empty path,
						// which LoadBitmap reports as not loaded, returning an empty name.
						string imageFileName = System.IO.Path.GetFileName(childNode.Attributes["Value"].Value);
						string fullPath = "";

						if (imageFileName != "")
						{
							fullPath = System.IO.Directory.GetCurrentDirectory() + "\\images\\" + System.IO.Path.GetFileName(childNode.Attributes["Value"].Value);
						}

						imageGadget.m_bitmapPath = TouchEditImageLoader.LoadBitmap(
							fullPath,
							ref   imageGadget.m_bitmap,
							ref   imageGadget.m_bitmapLoaded);
						break;
					case "StretchImage":
						imageGadget.m_stretch = System.Xml.XmlConvert.ToBoolean(childNode.Attributes["Value"].Value);
						break;
                    case "UseImageUrl":
                        imageGadget.m_UseImageUrl = System.Xml.XmlConvert.ToBoolean(childNode.Attributes["Value"].Value);
						break;
					case "ImageUrl":
						imageGadget.m_ImageUrl = childNode.Attributes["Value"].Value;
						break;
				}

			}

			return imageGadget;
		}

		public override void SaveToXML(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Image");

			base.SaveToXML(xmlWriter);

			xmlWriter.WriteStartElement("ImageFile");
			// Width and Height record the bitmap's pixel size, but LoadFromXML does not read them
			// back.
			xmlWriter.WriteAttributeString("Value", this.BitmapPath);
			if (m_bitmap != null)
			{
				xmlWriter.WriteAttributeString("Width", m_bitmap.Width.ToString());
				xmlWriter.WriteAttributeString("Height", m_bitmap.Height.ToString());
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("StretchImage");
			xmlWriter.WriteAttributeString("Value", System.Xml.XmlConvert.ToString(this.Stretch));
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("UseImageUrl");
			xmlWriter.WriteAttributeString("Value", System.Xml.XmlConvert.ToString(this.UseImageUrl));
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("ImageUrl");
			xmlWriter.WriteAttributeString("Value", this.ImageUrl);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
			
		}


		#region IGadgetValueContainer Members

		public object[] GetValueList()
		{
			return new object[1]{new GadgetValueContainerSurrogate()};
		}

		#endregion

		#region IGadgetImages Members

		public TouchEditImage[] GetImagesList()
		{
			// Returns null, not an empty array, when no bitmap is held.
			if (this.Bitmap != null)
			{
				TouchEditImage[] retVal = new TouchEditImage[1]{ new TouchEditImage(this.Bitmap, this.BitmapPath) };
				return retVal;
			}
			else
				return null;
		}
		#endregion

		#region IStretch Members

		public bool GetStretch()
		{
			return this.Stretch;
		}

		public void SetStretch(bool stretch)
		{
			this.Stretch = stretch;
		}

		#endregion

		#region IVisualAttributes Members		

		[Browsable(false)]
		public List<VisualAttributes> VisualAttributesList
		{
			// A new list is built on each call, holding only the gadget's VisualAttributes, so
			// adding to it changes nothing on the gadget.
			get { return new List<VisualAttributes> { this.VisualAttributes }; }
		}

		#endregion
	}
}
