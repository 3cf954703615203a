using System;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Xml;

namespace RALROVO.Controls.Wpf
{
    // The SVG helper the graphic export (357) and the text page's icon (346) call, written
    // from its callers. No served package renders SVG into a WPF drawing, so GetCreate gives no picture
    // (a stand-in, named in the README); reading a document and fixing its size are done for real.
    /// <summary>
    /// SVG documents: read as XML, their missing width and height set from the view box (a picture
    /// without them can't be shown by WPF), and the picture of an SVG resource.
    /// </summary>
    public static class SvgCache
    {
        private const string SvgNamespace = "http://www.w3.org/2000/svg";

        /// <summary>The picture of the SVG at the URI; null here, where no SVG renderer is served.</summary>
        public static ImageSource GetCreate(string uri, bool freeze)
        {
            return null;
        }

        /// <summary>Reads the stream as an SVG document (root element "svg"); false where it is none.</summary>
        public static bool TryLoadDocument(Stream source, out XmlDocument document)
        {
            document = null;
            try
            {
                var xml = new XmlDocument { XmlResolver = null };
                using (var reader = XmlReader.Create(source, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, CloseInput = false }))
                    xml.Load(reader);
                if (xml.DocumentElement == null || xml.DocumentElement.LocalName != "svg")
                    return false;
                document = xml;
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the root's width and height, where either is missing, from its view box
        /// ("min-x min-y width height"); true when the document was changed.
        /// </summary>
        public static bool FixSvgDimensions(XmlDocument document)
        {
            var root = document?.DocumentElement;
            if (root == null || (root.HasAttribute("width") && root.HasAttribute("height")))
                return false;

            var viewBox = root.GetAttribute("viewBox").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (viewBox.Length != 4
                || !double.TryParse(viewBox[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var width)
                || !double.TryParse(viewBox[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var height))
                return false;

            if (!root.HasAttribute("width"))
                root.SetAttribute("width", width.ToString(CultureInfo.InvariantCulture));
            if (!root.HasAttribute("height"))
                root.SetAttribute("height", height.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>The width and height of an SVG file (its root's, else its view box's); false where it has none.</summary>
        public static bool TryGetSize(Uri source, out double width, out double height)
        {
            width = height = 0;
            if (source == null || !source.IsAbsoluteUri || !source.IsFile || !File.Exists(source.LocalPath))
                return false;
            using (var stream = File.OpenRead(source.LocalPath))
            {
                if (!TryLoadDocument(stream, out var document))
                    return false;
                FixSvgDimensions(document);
                var root = document.DocumentElement;
                return double.TryParse(root.GetAttribute("width").TrimEnd('p', 'x'), NumberStyles.Float, CultureInfo.InvariantCulture, out width)
                    && double.TryParse(root.GetAttribute("height").TrimEnd('p', 'x'), NumberStyles.Float, CultureInfo.InvariantCulture, out height);
            }
        }
    }
}
