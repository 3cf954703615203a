namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    using System.Collections.Generic;
    using System.Windows.Media;
    using RALROVO.Controls.Wpf;

    /// <summary>
    /// Written from its callers (369's note colour, 159's HMI colours): a colour property edited by
    /// picking one of the palette's colours.
    /// </summary>
    public class ColorPalettePropertyViewWrapper : SimplePropertyViewWrapper<Color>
    {
        public ColorPalettePropertyViewWrapper(SimplePropertyView<Color> view, IEnumerable<ColorDescription> palette)
            : base(view)
        {
            Palette = palette;
        }

        public override string ViewName
        {
            get { return "colorpalette"; }
        }

        /// <summary>The colours offered.</summary>
        public IEnumerable<ColorDescription> Palette { get; private set; }
    }
}
