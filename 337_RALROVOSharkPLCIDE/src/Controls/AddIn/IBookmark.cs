using System.Windows;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Controls.AddIn
{
    /// <summary>
    /// bookmark marker interface
    /// </summary>
    public interface IBookmark
    {
        /// <summary>
        /// the bookmark line number
        /// </summary>
        int Line { get; }

        /// <summary>
        /// rendering an bookmark marker
        /// </summary>
        /// <param name="drawingContext">drawing context</param>
        /// <param name="center">rendering center</param>
        void OnRender(DrawingContext drawingContext, Point center);
    }
}
