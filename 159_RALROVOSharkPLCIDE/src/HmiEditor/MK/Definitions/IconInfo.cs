/*
 * Settable record for one icon: name, lookup Id, grid size and URI. Image calls BitmapHelpers with
 * UriString on every read.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions
{
    using RALROVO.Controls.Wpf;

    public class IconInfo
    {
        public string Name { get; set; }

        public uint Id { get; set; }

        public int GridWidth { get; set; }

        public int GridHeight { get; set; }

        public System.Windows.Media.Imaging.BitmapImage Image { get { return BitmapHelpers.TryGetBitmapImage(UriString); } }

        public string UriString { get; set; }
    }
}
