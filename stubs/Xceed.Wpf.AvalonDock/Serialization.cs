// Stand-in for AvalonDock's XmlLayoutSerializer (Xceed.Wpf.AvalonDock.Layout.Serialization): writes a
// docking manager's LayoutRoot as XML and reads one back, giving the read anchorables and documents
// the contents of the current layout with the same ContentId.
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(LayoutRoot));

        public XmlLayoutSerializer(DockingManager manager)
        {
            Manager = manager;
        }

        public DockingManager Manager { get; }

        public void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, Manager.Layout);
        }

        public void Deserialize(Stream stream)
        {
            LayoutRoot layout = (LayoutRoot)Serializer.Deserialize(stream);
            var contents = Manager.Layout.Descendents().OfType<LayoutContent>().Where(x => x.ContentId != null)
                .GroupBy(x => x.ContentId).ToDictionary(x => x.Key, x => x.First().Content);
            foreach (LayoutContent content in layout.Descendents().OfType<LayoutContent>())
            {
                object value;
                if (content.ContentId != null && contents.TryGetValue(content.ContentId, out value))
                {
                    content.Content = value;
                }
            }
            Manager.Layout = layout;
        }
    }
}
