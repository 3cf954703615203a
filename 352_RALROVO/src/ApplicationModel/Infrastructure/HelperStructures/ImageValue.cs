using System.Windows.Media.Imaging;

namespace RALROVO.ApplicationModel.Infrastructure.HelperStructures
{
    /// <summary>
    /// An image property's value as the property grid shows it (written from its callers,
    /// 419's code-unit metadata image and 369's FBD note image): the stored file name, the loaded
    /// picture and the preview size; stretchedOnViewport fills the preview, else the picture keeps
    /// its own size within it.
    /// </summary>
    public class ImageValue
    {
        public ImageValue(string path, BitmapSource image, int width, int height, bool stretchedOnViewport)
        {
            Path = path;
            Image = image;
            Width = width;
            Height = height;
            StretchedOnViewport = stretchedOnViewport;
        }

        public string Path { get; private set; }

        public BitmapSource Image { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool StretchedOnViewport { get; private set; }

        public override string ToString()
        {
            return Path ?? string.Empty;
        }
    }
}
