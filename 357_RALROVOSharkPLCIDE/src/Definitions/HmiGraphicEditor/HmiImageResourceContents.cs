using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    // The two kinds of image resource content the resource dialog tells apart
    // (SelectHmiResourceDialogTreeView) and HmiImageResource.Content gives, written from their callers.

    /// <summary>A bitmap file (PNG, JPEG…): the picture WPF decodes and its size in pixels.</summary>
    public class BitmapHmiResource : PropertyChangedNotifierBase, IHmiImageResourceContent
    {
        private Uri m_Source;
        private ImageSource m_Image;

        public BitmapHmiResource(Uri source)
        {
            Source = source;
        }

        public object Image => m_Image;

        public double Width => (m_Image as BitmapSource)?.PixelWidth ?? 0;

        public double Height => (m_Image as BitmapSource)?.PixelHeight ?? 0;

        /// <summary>The file; setting it reads the picture again.</summary>
        public Uri Source
        {
            get => m_Source;
            set
            {
                m_Source = value;
                m_Image = Load(value);
                RaisePropertyChanged(nameof(Source));
                RaisePropertyChanged(nameof(Image));
                RaisePropertyChanged(nameof(Width));
                RaisePropertyChanged(nameof(Height));
            }
        }

        /// <summary>The file read whole; null for none or for a file WPF can't decode.</summary>
        private static ImageSource Load(Uri source)
        {
            if (source == null)
                return null;
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = source;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// An SVG file: its size from the document (<see cref="SvgCache"/>) and its picture, which
    /// <see cref="SvgCache.GetCreate"/> gives.
    /// </summary>
    public class SvgHmiResource : PropertyChangedNotifierBase, IHmiImageResourceContent
    {
        private Uri m_Source;
        private double m_Width;
        private double m_Height;

        public SvgHmiResource(Uri source)
        {
            Source = source;
        }

        /// <summary>True for a file whose name ends in ".svg".</summary>
        public static bool IsSvg(Uri source) =>
            source != null && source.OriginalString.EndsWith(".svg", StringComparison.OrdinalIgnoreCase);

        public object Image => m_Source == null ? null : SvgCache.GetCreate(m_Source.OriginalString, true);

        public double Width => m_Width;

        public double Height => m_Height;

        /// <summary>The file; setting it reads its size again.</summary>
        public Uri Source
        {
            get => m_Source;
            set
            {
                m_Source = value;
                SvgCache.TryGetSize(value, out m_Width, out m_Height);
                RaisePropertyChanged(nameof(Source));
                RaisePropertyChanged(nameof(Image));
                RaisePropertyChanged(nameof(Width));
                RaisePropertyChanged(nameof(Height));
            }
        }
    }
}
