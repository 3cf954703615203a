/*
 * Declares callbacks for scroll-bar changes and for mapping decimal data coordinates to pixels.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.Graphs.Implementation.Base
{
    public delegate void ScrollBarChangedDelegate(object sender, ScrollBarFeedback axis_scroll_bar);
    public delegate Point Value2PixelsDelegate(decimal x, decimal y);
}
