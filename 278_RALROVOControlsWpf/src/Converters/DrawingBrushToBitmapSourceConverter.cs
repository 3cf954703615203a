using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RALROVO.Controls.Wpf.Converters
{

    /// <summary>
    ///     Provides a utility class to convert a DrawingBrush object to a BitmapSource object.
    /// </summary>
    [ValueConversion(typeof(System.Windows.Media.DrawingBrush), typeof(System.Windows.Media.Imaging.BitmapSource))]
    public class DrawingBrushToBitmapSourceConverter : IValueConverter
    {

        /// <summary>
        /// Static cache shared by all instances; entries are never removed.
        /// </summary>
        private static Dictionary<string, BitmapSource> cache = new Dictionary<string, BitmapSource>();

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DrawingBrush brush = value as DrawingBrush;

            // the parameter holds the target width and height separated by ';'
            string[] dimension = (parameter as string).Split(';');
            // Parsed with the invariant culture, so the parameter must use '.' as decimal
            // separator, for example "32;32".
            double targetWidth = double.Parse(dimension[0], System.Globalization.CultureInfo.InvariantCulture);
            double targetHeight = double.Parse(dimension[1], System.Globalization.CultureInfo.InvariantCulture);

            // the hash is a combination of width, height, and brush hash code
            string hash = brush.GetHashCode().ToString() + ":" + targetWidth.ToString() + "," + targetHeight.ToString();

            // if there is already a converted bitmap, use that to save memory
            if (!cache.ContainsKey(hash))
            {

                // clone the drawing group of the drawing brush
                DrawingGroup dGroup = brush.Drawing is DrawingGroup ? (brush.Drawing as DrawingGroup).Clone() : new DrawingGroup { Children = { brush.Drawing.Clone() } };

                // calculate ratio to fit drawing in target size
                double ratioWidth = targetWidth / brush.Drawing.Bounds.Width;
                // The smaller ratio is taken so the drawing fits inside both limits and keeps its
                // aspect ratio.
                double ratioHeight = targetHeight / brush.Drawing.Bounds.Height;
                double ratio = ratioWidth;
                if (ratioWidth > ratioHeight)
                {
                    ratio = ratioHeight;
                }

                // multiply all drawings with scaling ratio to make it fit to target witdh and height
                double actualWidth = brush.Drawing.Bounds.Width * ratio;
                // Example: bounds 100 x 50 into 32 x 32 gives ratios 0.32 and 0.64, ratio 0.32,
                // drawn as 32 x 16.
                double actualHeight = brush.Drawing.Bounds.Height * ratio;

                // Create a DrawingImage from the clone of the drawing to allow rendering
                dGroup.GuidelineSet = new GuidelineSet(new double[] { 0.5 }, new double[] { 0.5 });

                // Freezing the image makes it read-only before it is drawn.
                DrawingImage image = new DrawingImage(dGroup);
                image.Freeze();

                // Create DrawingVisual in which the image will be rendered
                DrawingVisual visual = new DrawingVisual();
                DrawingContext context = visual.RenderOpen();

                // The scaled drawing is centred, so a 32 x 16 drawing in a 32 x 32 target sits 8
                // units from the top.
                context.DrawImage(image, new Rect((targetWidth - actualWidth) / 2, (targetHeight - actualHeight) / 2, actualWidth, actualHeight));
                context.Close();

                // Render the visual into a RenderTargetBitmap
                System.Windows.Media.Imaging.RenderTargetBitmap targetBitmap = new RenderTargetBitmap((int)targetWidth, (int)targetHeight, 96, 96, PixelFormats.Pbgra32);
                targetBitmap.Render(visual);
                // Freezing the bitmap lets the cached instance be shared across elements.
                targetBitmap.Freeze();

                // cache it in the dictionary to prevent memory leaks
                cache.Add(hash, targetBitmap);
            }

            // Later calls with the same key return the same bitmap instance.
            return cache[hash];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion

    }

}
