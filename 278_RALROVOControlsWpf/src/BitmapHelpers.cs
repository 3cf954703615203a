/*
 * Static helpers for WPF bitmaps. They cover PNG round trips through memory streams, pixel-format
 * conversion, rewriting pixels in Bgra32 buffers, relabelling DPI to match the main window, and
 * saving to a file through FileAccessLock. The pixel rewriters copy pixels into a byte array, edit
 * the bytes in B,G,R,A order and build a new BitmapSource with the source's size, DPI and format.
 * Most results are frozen before they are returned, so they can be used from other threads.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RALROVO.Core.Utility;

namespace RALROVO.Controls.Wpf
{
	public partial class BitmapHelpers
	{
		public static BitmapSource CreateThumbnail(BitmapSource bitmap, int width)
		{
			// Width is in device-independent units, so the scale follows the DPI; at 96 DPI an
			// 800-wide bitmap and a width of 200 give a scale of 0.25 on both axes.
			double scale = width / (double)bitmap.Width;
			var scaled = BitmapSourceToBitmapImage(new TransformedBitmap(bitmap, new ScaleTransform(scale, scale)));
			scaled.DecodePixelWidth = width;
			scaled.Freeze();
			return scaled;
		}

		/// <summary>
		/// Re-encodes any BitmapSource as PNG. The BitmapImage reads from a second stream over a
		/// copy of the bytes, which the using block does not dispose.
		/// </summary>
		public static BitmapImage BitmapSourceToBitmapImage(BitmapSource bitmapSource)
		{
			using (var ms = new MemoryStream())
			{
				var bitmapImage = new BitmapImage();
				var encoder = new PngBitmapEncoder {
					Frames = { BitmapFrame.Create(bitmapSource) }
				};
				encoder.Save(ms);
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = new MemoryStream(ms.ToArray());
				bitmapImage.EndInit();
				return bitmapImage;
			}
		}

		/// <summary>
		/// Returns the PNG-encoded bytes of the bitmap; PNG is lossless, so ByteArrayToBitmapSource
		/// gives back the same pixels.
		/// </summary>
		public static byte[] BitmapSourceToByteArray(BitmapSource bitmapSource)
		{
			var encoder = new PngBitmapEncoder();

			using (var ms = new MemoryStream())
			{
				encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
				encoder.Save(ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// The MemoryStream wraps the caller's array and is left open for the image to read from.
		/// </summary>
		public static BitmapSource ByteArrayToBitmapSource(byte[] array)
		{
			var bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.StreamSource = new MemoryStream(array);
			bitmapImage.EndInit();
			bitmapImage.Freeze();
			return bitmapImage;
		}

		/// <summary>
		/// Gray8 has no alpha channel, so transparency is lost here;
		/// Bgra32BitmapSourceToGrayscaleWithAlpha keeps it.
		/// </summary>
		public static BitmapSource BitmapSourceTo8BitGrayscale(BitmapSource bitmapSource)
		{
			var convertedBitmap = new FormatConvertedBitmap();
			convertedBitmap.BeginInit();
			convertedBitmap.Source = bitmapSource;
			convertedBitmap.DestinationFormat = PixelFormats.Gray8;
			convertedBitmap.EndInit();
			convertedBitmap.Freeze();
			return convertedBitmap;
		}

		public static BitmapSource BitmapSourceToBrga32(BitmapSource bitmapSource)
		{
			var convertedBitmap = new FormatConvertedBitmap();
			convertedBitmap.BeginInit();
			convertedBitmap.Source = bitmapSource;
			convertedBitmap.DestinationFormat = PixelFormats.Bgra32;
			convertedBitmap.EndInit();
			convertedBitmap.Freeze();
			return convertedBitmap;
		}

		/// <summary>
		/// Unlike the helpers below, this one rejects non-Bgra32 input instead of converting it.
		/// </summary>
		public static BitmapSource Bgra32BitmapSourceToGrayscaleWithAlpha(BitmapSource bitmapSource)
		{
			if (bitmapSource == null)
			{
				throw new ArgumentNullException("bitmapSource argument is null");
			}

			if (bitmapSource.Format != PixelFormats.Bgra32)
			{
				throw new ArgumentException("bitmap source format has to be bgra32");
			}

			var stride = bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel;
			var pixelData = new byte[stride * bitmapSource.PixelHeight];
			bitmapSource.CopyPixels(pixelData, stride, 0);

			// Convert to grayscale (https://en.wikipedia.org/wiki/Grayscale#Colorimetric_.28luminance-preserving.29_conversion_to_grayscale)
			for (int i = 0; i < pixelData.Length - 4; i += 4)
			{
				// The weights 0.11 for blue, 0.59 for green and 0.30 for red add up to 1, so white
				// stays 255. Pure red gives 255 * 0.30 = 76.5, which the cast truncates to 76. The
				// alpha byte at i + 3 is left as it was.
				var gray = (byte)(pixelData[i] * 0.11 + pixelData[i + 1] * 0.59 + pixelData[i + 2] * 0.30);
				pixelData[i] = gray;
				pixelData[i + 1] = gray;
				pixelData[i + 2] = gray;
			}

			var grayscaleBitmap = BitmapSource.Create(bitmapSource.PixelWidth, bitmapSource.PixelHeight, bitmapSource.DpiX, bitmapSource.DpiY, bitmapSource.Format, bitmapSource.Palette, pixelData, stride);
			grayscaleBitmap.Freeze();
			return grayscaleBitmap;
		}

		/// <summary>
		/// Produces black pixels whose alpha grows with darkness and opacity, so dark, opaque areas
		/// stay visible and light or transparent areas vanish.
		/// </summary>
		public static BitmapSource Bgra32BitmapSourceToOpacityAlpha(BitmapSource bitmapSource)
		{
			if (bitmapSource == null)
			{
				throw new ArgumentNullException("bitmapSource argument is null");
			}

			if (bitmapSource.Format != PixelFormats.Bgra32)
			{
				bitmapSource = BitmapSourceToBrga32(bitmapSource);
			}

			var stride = bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel;
			var pixelData = new byte[stride * bitmapSource.PixelHeight];
			bitmapSource.CopyPixels(pixelData, stride, 0);

			// Convert to opacity alpha (https://en.wikipedia.org/wiki/Grayscale#Colorimetric_.28luminance-preserving.29_conversion_to_grayscale)
			for (int i = 0; i < pixelData.Length - 4; i += 4)
			{
				// Opaque black gives 0 + 0 = 0, so alpha becomes 255. Opaque white gives 255, so
				// alpha becomes 0. A fully transparent pixel adds 255 and is clamped to 255, so
				// alpha becomes 0 whatever its colour.
				var value = (byte)Math.Min(pixelData[i] * 0.11 + pixelData[i + 1] * 0.59 + pixelData[i + 2] * 0.30 + (255 - pixelData[i + 3]), 255);
				pixelData[i] = 0;
				pixelData[i + 1] = 0;
				pixelData[i + 2] = 0;
				pixelData[i + 3] = (byte)(255 - value);
			}

			var grayscaleBitmap = BitmapSource.Create(bitmapSource.PixelWidth, bitmapSource.PixelHeight, bitmapSource.DpiX, bitmapSource.DpiY, bitmapSource.Format, bitmapSource.Palette, pixelData, stride);
			grayscaleBitmap.Freeze();
			return grayscaleBitmap;
		}

		/// <summary>
		/// Gives pixels close to the key colour alpha 0 and all others alpha 255, so the original
		/// alpha is discarded. With firstPixelColor set, the key is the top-left pixel's colour.
		/// </summary>
		public static BitmapSource MaskBitmapSource(BitmapSource bitmapSource, Color color, bool firstPixelColor = false)
		{
			if (bitmapSource == null)
			{
				throw new ArgumentNullException("bitmapSource argument is null");
			}

			if (bitmapSource.Format != PixelFormats.Bgra32)
			{
				bitmapSource = BitmapSourceToBrga32(bitmapSource);
			}

			var stride = bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel;
			var pixelData = new byte[stride * bitmapSource.PixelHeight];
			bitmapSource.CopyPixels(pixelData, stride, 0);

			if (firstPixelColor)
			{
				// The first pixel's bytes are stored B, G, R, so they are passed in reverse.
				color = Color.FromRgb(pixelData[2], pixelData[1], pixelData[0]);
			}

			for (int i = 0; i < pixelData.Length - 4; i += 4)
			{
				var pixelColor = Color.FromRgb(pixelData[i + 2], pixelData[i + 1], pixelData[i]);
				pixelData[i + 3] = Color.AreClose(pixelColor, color) ? (byte)0 : (byte)255;
			}

			var maskedBitmap = BitmapSource.Create(bitmapSource.PixelWidth, bitmapSource.PixelHeight, bitmapSource.DpiX, bitmapSource.DpiY, bitmapSource.Format, bitmapSource.Palette, pixelData, stride);
			maskedBitmap.Freeze();
			return maskedBitmap;
		}

		public static byte[] GrayscaleBitmapSourceToRawByteArray(BitmapSource bitmapSource)
		{
			// Bits per row are rounded up to whole bytes: Gray8 at width 10 gives (80 + 7) / 8 =
			// 10, and a 1-bit format at width 10 gives (10 + 7) / 8 = 2.
			var stride = (bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel + 7) / 8;
			var byteArray = new byte[stride * bitmapSource.PixelHeight];
			bitmapSource.CopyPixels(byteArray, stride, 0);
			return byteArray;
		}

		public static byte[] GrayscaleBitmapSourceToRawByteArray(BitmapSource bitmapSource, Int32Rect sourceRect)
		{
			// The stride is taken from the rectangle's width, so the array holds only the
			// requested region, row after row.
			var stride = (sourceRect.Width * bitmapSource.Format.BitsPerPixel + 7) / 8;
			var byteArray = new byte[stride * sourceRect.Height];
			bitmapSource.CopyPixels(sourceRect, byteArray, stride, 0);
			return byteArray;
		}

		/// <summary>
		/// Reads the main window's device transform to find the system DPI. At 150% scaling M11 is
		/// 1.5, giving 144 DPI. When the DPI differs from the bitmap's, the same pixels are
		/// relabelled with it, which changes the bitmap's size in device-independent units.
		/// </summary>
		public static BitmapSource SetSystemDpi(BitmapSource bitmapSource)
		{
			var m = new Matrix();

			// PresentationSource has to be queried on the UI thread, so calls from other threads
			// block in Invoke until the dispatcher runs the delegate.
			if (Application.Current != null && Application.Current.Dispatcher != Dispatcher.CurrentDispatcher)
			{
				Application.Current.Dispatcher.Invoke(new Action(() => {
					m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
				}));
			}
			else
			{
				m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
			}

			double systemDpiX = m.M11 * 96d;
			double systemDpiY = m.M22 * 96d;

			// Only the integer parts are compared, so 96.4 and 96 count as equal and the input is
			// returned unchanged.
			if ((int)systemDpiX == (int)bitmapSource.DpiX && (int)systemDpiY == (int)bitmapSource.DpiY)
			{
				return bitmapSource;
			}

			if (bitmapSource.Format != PixelFormats.Bgra32)
			{
				bitmapSource = BitmapSourceToBrga32(bitmapSource);
			}

			var width = bitmapSource.PixelWidth;
			var height = bitmapSource.PixelHeight;
			// The stride is bytes per pixel times width, rounded up per pixel. The source is
			// converted to Bgra32 above, so the pixels match the Bgra32 label.
			var stride = width * ((bitmapSource.Format.BitsPerPixel + 7) / 8);
			var pixelData = new byte[stride * height];
			bitmapSource.CopyPixels(pixelData, stride, 0);

			var bitmap = BitmapSource.Create(width, height, systemDpiX, systemDpiY, PixelFormats.Bgra32, null, pixelData, stride);
			bitmap.Freeze();

			return bitmap;
		}

		/// <summary>
		/// Adds a frame to the caller's encoder. FileMode.Create creates or truncates the file, and
		/// the encoder writes only when a stream is obtained.
		/// </summary>
		private static void SaveDownloadedBitmapSource(BitmapSource bitmapSource, string fileName, BitmapEncoder encoder)
		{
			encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
			FileAccessLock.PerformActionSafe(new FileInfo(fileName), fs => {
				if (fs != null)
				{
					encoder.Save(fs);
				}
			}, FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable);
		}

		public static void SaveBitmapSource(BitmapSource bitmapSource, string fileName, BitmapEncoder encoder)
		{
			// A bitmap still downloading cannot be encoded yet, so saving is deferred to
			// DownloadCompleted and this method returns before the file exists.
			if (bitmapSource.IsDownloading)
			{
				bitmapSource.DownloadCompleted += (s, e) => { SaveDownloadedBitmapSource(bitmapSource, fileName, encoder); };
			}
			else
			{
				SaveDownloadedBitmapSource(bitmapSource, fileName, encoder);
			}
		}
	}
}
