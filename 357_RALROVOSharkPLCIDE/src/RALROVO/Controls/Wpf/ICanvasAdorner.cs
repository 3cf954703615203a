using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// The base interface for HMI canvas adorners that can be rendered via <see cref="DrawingContext"/>
    ///. These, however, have to be distinguished in order to render them on top of all the gadgets
    /// when they are overlapping the adorners.
    /// </summary>
    public interface ICanvasAdorner
    {
        /// <summary>
        /// The Z-Index that defines the order in which the adorners are rendered.
        /// An adorner can use 10 values above its index, e.g. <see cref="ZIndex"/> + 5 for the adorner associated to a gadget.
        /// </summary>
        int ZIndex { get; }

        /// <summary>
        /// Renders the adorner, preferably via <paramref name="dc"/>.
        /// </summary>
        /// <param name="dc">The <see cref="DrawingContext"/> to render the <see cref="ICanvasAdorner"/> to.</param>
        void Render(DrawingContext dc);
    }
}
