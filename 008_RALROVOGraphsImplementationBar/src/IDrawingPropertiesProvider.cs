/*
 * Declares read-write colour, brush, pen, font and font colour settings for drawing a bar.
 */
using System.Drawing;


namespace RALROVO.Graphs.Implementation.Bar
{
    public interface IDrawingPropertiesProvider
    {
        Color BarColor { get; set; }
        SolidBrush BarBrush { get; set; }
        Pen BarPen { get; set; }
        Font BarFont { get; set; }
        Color BarFontColor { get; set; }
    }
}
