/*
 * Describes the layout metadata that a color palette export carries: width, height and
 * orientation. It also supplies a fallback object whose values match the defaults declared on the
 * interface.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Resources
{
    public interface IColorPaletteMetadata
    {
        /// <summary>
        /// NaN leaves the width unset, which WPF treats as automatic sizing.
        /// </summary>
        [DefaultValue(double.NaN)]
        double Width { get; }

        [DefaultValue(20d)]
        double Height { get; }

        [DefaultValue(Orientation.Horizontal)]
        Orientation Orientation { get; }
    }

    /// <summary>
    /// Returned for palette ids that have no registered metadata.
    /// </summary>
    internal class DefaultColorPaletteMetadata : IColorPaletteMetadata
    {
        public double Width => double.NaN;

        public double Height => 20d;

        public Orientation Orientation => Orientation.Horizontal;
    }
}
