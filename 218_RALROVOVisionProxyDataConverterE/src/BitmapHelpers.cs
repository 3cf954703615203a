using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    /// <summary>
    /// Image saving, Bgra32 conversion and colour masking for WPF bitmaps.
    /// </summary>
    public static class BitmapHelpers
    {

        /// <summary>
        /// Saves bitmapSource to file.
        /// </summary>
        /// <param name="bitmapSource">BitmapSource instance</param>
        /// <param name="fileName">Filename</param>
        /// <param name="encoder">Image encoder</param>
        private static void SaveDownloadedBitmapSource(BitmapSource bitmapSource, string fileName, BitmapEncoder encoder)
        {
            // Each call adds a frame, so the encoder should be a fresh one per save.
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

            FileAccessLock.PerformActionSafe(new FileInfo(fileName),
                fs =>
                {
                    // The callback may receive null, in which case nothing is written.
                    if (fs != null)
                    {
                        encoder.Save(fs);
                    }
                }, FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable);
        }

        /// <summary>
        /// Saves bitmapSource to file.
        /// </summary>
        /// <param name="bitmapSource">BitmapSource instance</param>
        /// <param name="fileName">Filename</param>
        /// <param name="encoder">Image encoder</param>
        public static void SaveBitmapSource(BitmapSource bitmapSource, string fileName, BitmapEncoder encoder)
        {
            // While the source is still downloading its pixels are not yet available, so the save
            // is deferred to DownloadCompleted; in that case the method returns before the file
            // exists.
            if (bitmapSource.IsDownloading)
                bitmapSource.DownloadCompleted += (s, e) => { SaveDownloadedBitmapSource(bitmapSource, fileName, encoder); };
            else
                SaveDownloadedBitmapSource(bitmapSource, fileName, encoder);
        }

        /// <summary>
        /// Performs masking bitmap source with source color.
        /// </summary>
        /// <param name="bitmapSource">Source image</param>
        /// <param name="color">Color for removing</param>
        /// <param name="firstPixelColor">Flag of using first color pixel color for masking</param>
        /// <returns>Brga32 bitmap with masked pixels</returns>
        public static BitmapSource MaskBitmapSource(BitmapSource bitmapSource, Color color, bool firstPixelColor = false)
        {
            if (bitmapSource == null)
            {
                throw new ArgumentNullException($"{nameof(bitmapSource)} argument is null");
            }

            // Later indexing assumes four bytes per pixel in B, G, R, A order, so any other format
            // is converted first.
            if (bitmapSource.Format != PixelFormats.Bgra32)
            {
                bitmapSource = BitmapSourceToBrga32(bitmapSource);
            }

            // Rounds the bit count up to whole bytes; for Bgra32 (32 bits per pixel) a 10-pixel
            // row gives (320 + 7) / 8 = 40 bytes, with no padding between rows.
            var stride = (bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel + 7) / 8; // number of bytes per row
            var pixels = new byte[stride * bitmapSource.PixelHeight]; // bgra32 bytes

            bitmapSource.CopyPixels(pixels, stride, 0);

            // Pixels data contains BGRA32 channel's bytes in order...
            if (firstPixelColor)
            {
                // Reads the top-left pixel; an image with no pixels leaves the buffer empty and
                // this indexing throws.
                color = Color.FromRgb(pixels[2], pixels[1], pixels[0]);
            }

            for (var i = 0; i <= pixels.Length - 4; i += 4)
            {
                // Only colour channels are compared, so the source alpha is ignored and replaced:
                // matching pixels become fully transparent, all others fully opaque.
                pixels[i + 3] = Color.AreClose(Color.FromRgb(pixels[i + 2], pixels[i + 1], pixels[i]), color) ? (byte)0 : (byte)255;
            }

            var bitmap = BitmapSource.Create(bitmapSource.PixelWidth, bitmapSource.PixelHeight, bitmapSource.DpiX, bitmapSource.DpiY,
                bitmapSource.Format, bitmapSource.Palette, pixels, stride);

            // Frozen so the result can be used from other threads.
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Converts a <see cref="BitmapSource"/> object to <see cref="PixelFormats.Bgra32"/> format
        /// </summary>
        /// <param name="bitmapSource">Source bitmap object</param>
        /// <returns>Converted bitmap object</returns>
        public static BitmapSource BitmapSourceToBrga32(BitmapSource bitmapSource)
        {
            var formatConvertedBitmap = new FormatConvertedBitmap();

            formatConvertedBitmap.BeginInit();
            formatConvertedBitmap.Source = bitmapSource;
            formatConvertedBitmap.DestinationFormat = PixelFormats.Bgra32;
            formatConvertedBitmap.EndInit();
            formatConvertedBitmap.Freeze();

            return formatConvertedBitmap;
        }

        
    }
}
