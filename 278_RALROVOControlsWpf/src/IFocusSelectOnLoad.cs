/*
 * Declares two settable flags for focusing and selecting when loaded.
 */
using System.Windows;

namespace RALROVO.Controls.Wpf
{
    public interface IFocusSelectOnLoad
    {
        bool FocusOnLoad { get; set; }
        bool SelectOnLoad { get; set; }
    }
}
