/*
 * Sizing modes for menu elements; each value is a distinct power of two.
 */
using System.Windows.Controls;
using System.Windows;

namespace RALROVO.Controls.Wpf.MenuControls
{
    public enum ElementSize : int
    {
        FullSize=1,
        DynamicSize=2,
        HalfSize=4
    }
}
