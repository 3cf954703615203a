/*
 * Visible only inside its assembly: an element with settable WPF horizontal and vertical
 * alignment.
 */
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    internal interface IAlignedHmiElement
    {
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
    }
}
