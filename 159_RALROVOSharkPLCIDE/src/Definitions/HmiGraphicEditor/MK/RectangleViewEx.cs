/*
 * Wraps an HmiData rectangle for the graphic editor, hiding the base Fill with its own stored
 * brush whose setter goes through DoPropertyChange under the name "Fill", and applies the
 * rectangle's corner-radius mask once at construction.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

using System.Windows;
using System.Windows.Media;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    public class RectangleViewEx : RectangleView
    {
        private Brush m_Fill;
        public new Brush Fill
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

        public RectangleViewEx(HmiData.Rectangle rectangle)
            : base(rectangle)
        {
            SetCornerRadiusMask(rectangle.CornerRadiusMask);
        }
    }
}
