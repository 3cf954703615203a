/*
 * Loads an image file into a Bitmap and, when a gadgets container is given, places a copy in the
 * project's images folder and returns the name to store. Every SelectBitmap overload ends in the
 * seven-argument one. The GadgetBase overload passes the gadget's own geometry, so unstretched
 * images resize that gadget. LoadBitmap only reads a file, and for formats other than GIF, JPEG
 * and PNG it writes a PNG copy beside it. Results come back through the ref bitmap and the ref
 * loaded flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses
{
	public class TouchEditImageLoader
	{
		public const string PNG_FILE_EXTENSION = ".png";

		public static string SelectBitmap(RectangleGeometry geometry, GadgetsContainer parentContainer, string path, ref Bitmap bitmap, bool stretch, ref bool bitmapLoaded)
		{
			return SelectBitmap(geometry, parentContainer, path, ref bitmap, stretch, ref bitmapLoaded, true);
		}

		/// <summary>
		/// Returns a name inside ImagesPath on success when a container is given, and the bare file
		/// name for a missing file, in which case the bitmap is left untouched. It returns an empty
		/// string for an empty path, a null container or any exception.
		/// </summary>
		public static string SelectBitmap(RectangleGeometry geometry, GadgetsContainer parentContainer, string path, ref Bitmap bitmap, bool stretch, ref bool bitmapLoaded, bool resizeGeometry)
		{
			string retVal = "";

			if (path != "")
			{
				if (File.Exists(path))
				{
					try
					{
						// The bitmap keeps its own copy of the file's bytes for as long as it lives.
						bitmap = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));

						// Unstretched images are shown at pixel size, so the geometry takes the
						// bitmap's width and height unless resizeGeometry is false.
						if (!stretch)
						{
							if (resizeGeometry)
							{
								geometry.Width = bitmap.Width;
								geometry.Height = bitmap.Height;
							}
						}
						if (parentContainer!=null)
						{
							string iname = Path.GetFileName(path);
							string ipath = parentContainer.ParentSchemas.ParentProject.ImagesPath;
							if (!Directory.Exists(ipath))
							{
								Directory.CreateDirectory(ipath);
							}

							// GIF, JPEG and PNG files are copied as they are, and a file of the
							// same name already in ImagesPath is kept. The name is appended to
							// ImagesPath with no separator added.
							if (bitmap.RawFormat.Guid == ImageFormat.Gif.Guid || bitmap.RawFormat.Guid == ImageFormat.Jpeg.Guid || bitmap.RawFormat.Guid == ImageFormat.Png.Guid)
							{
								string sourcePath = path;
								string destinationPath = ipath + Path.GetFileName(path);

								if (!File.Exists(destinationPath))
								{
									File.Copy(sourcePath, destinationPath);
								}

								retVal = Path.GetFileName(path);
							}
							else
							{
								// Other formats are saved as PNG under the base name: logo.bmp
								// becomes ImagesPath + logo.png, and logo.png is returned.
								string pngFileName = ipath + Path.GetFileNameWithoutExtension(iname) + PNG_FILE_EXTENSION;
								if (!File.Exists(pngFileName))
								{
									bitmap.Save(pngFileName, ImageFormat.Png);
								}
								retVal = Path.GetFileNameWithoutExtension(path) + PNG_FILE_EXTENSION;
							}
						}
						bitmapLoaded = true;
					}
					catch (Exception)
					{
						// Failures in directory creation or copying also land here and are
						// reported as an unsupported format. retVal stays empty, while bitmap may
						// already hold the loaded image.
						bitmapLoaded = false;
                        MessageBox.Show(string.Format("{0}: Unsupported image format. Only BMP, JPG, GIF, PNG, TIF, and EMF are supported", path), "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
					}
				}
				else
				{
					retVal = Path.GetFileName(path);
					bitmapLoaded = false;
				}
			}

			if (path == "")
			{
				bitmap = null;
				retVal = "";
				bitmapLoaded = false;
			}

			return retVal;

		}

		public static string SelectBitmap(GadgetBase gb, string path, ref Bitmap bitmap, bool stretch, ref bool bitmapLoaded)
		{
			return SelectBitmap(
				gb.Geometry,
				gb.ParentContainer,
				path,
				ref bitmap,
				stretch,
				ref bitmapLoaded);
		}

		public static string SelectBitmap(GadgetsContainer gc, string path, ref Bitmap bitmap, bool stretch, ref bool bitmapLoaded)
		{
			// This geometry is sized to the project and then dropped, so resizing for unstretched
			// images has no lasting effect.
			RectangleGeometry geometry = new RectangleGeometry(gc.ParentSchemas.ParentProject.Size);

			return SelectBitmap(
				geometry,
				gc,
				path,
				ref bitmap,
				stretch,
				ref bitmapLoaded);
		}

		/// <summary>
		/// Nothing is copied into the project. A missing file, an empty path or a load failure sets
		/// bitmapLoaded to false and returns the source's file name.
		/// </summary>
		public static string LoadBitmap(string path, ref Bitmap bitmap, ref bool bitmapLoaded)
		{
			if (File.Exists(path))
			{
				try
				{
					bitmap = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));

					if (bitmap.RawFormat.Guid == ImageFormat.Gif.Guid || bitmap.RawFormat.Guid == ImageFormat.Jpeg.Guid || bitmap.RawFormat.Guid == ImageFormat.Png.Guid)
					{
						bitmapLoaded = true;
						return Path.GetFileName(path);
					}
					else
					{
						string png_file_name = Path.GetFileNameWithoutExtension(path)+PNG_FILE_EXTENSION;
						string directory = Path.GetDirectoryName(path);
						string full_png_filename = directory + "\\" + png_file_name;
						if (!File.Exists(full_png_filename))
						{
							bitmap.Save(full_png_filename, ImageFormat.Png);
						}

						bitmapLoaded = true;
						return png_file_name;
					}
				}
				catch
				{
					bitmapLoaded = false;
                    MessageBox.Show(string.Format("{0}: Unsupported image format. Only BMP, JPG, GIF, PNG, TIF, and EMF are supported", path), "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
					return Path.GetFileName(path);
				}
			}
			else
			{
				bitmapLoaded = false;
				return Path.GetFileName(path);
			}
		}

		
	}
}
