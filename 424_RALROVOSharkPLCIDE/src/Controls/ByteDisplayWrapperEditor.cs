/*
 * Specialises the overwrite-only text box for ByteDisplayWrapper values, giving it its own default
 * style and passing the names EditProperty and ValueProperty as the properties it watches.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;


namespace RALROVO.SharkPLC.IDE.Controls
{
    public class ByteDisplayWrapperEditor : ReplaceTextBox<ByteDisplayWrapper>
    {
        static ByteDisplayWrapperEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ByteDisplayWrapperEditor), new FrameworkPropertyMetadata(typeof(ByteDisplayWrapperEditor)));
        }

        public ByteDisplayWrapperEditor() : base(nameof(EditProperty), nameof(ValueProperty))
        {
        }
    }
}
