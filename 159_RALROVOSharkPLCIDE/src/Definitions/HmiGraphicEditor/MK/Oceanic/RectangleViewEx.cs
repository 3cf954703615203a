/*
 * Adds a brush-valued Fill property to the rectangle view and applies the rectangle's corner
 * radius mask when the view is built from HMI rectangle data.
 */
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    public class RectangleViewEx : RectangleView
    {
        private Brush m_Fill;


        public Brush Fill
        {
            get
            {
                return m_Fill;
            }
            set
            {
                DoPropertyChange(ref m_Fill, "Fill", value);
            }
        }


        public RectangleViewEx(RALROVO.SharkPLC.IDE.HmiData.Rectangle rectangle) : base(rectangle)
        {
            // Runs after the base constructor has received the same rectangle, so the mask is set
            // on an already initialised view.
            SetCornerRadiusMask(rectangle.CornerRadiusMask);
        }
    }
}
