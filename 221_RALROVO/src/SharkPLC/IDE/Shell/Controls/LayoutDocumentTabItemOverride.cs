/*
 * Blocks middle-button presses on a document tab whose layout item is missing or has no close
 * command; other mouse-down events go to the AvalonDock base handler.
 */
using System.Windows.Input;
using Xceed.Wpf.AvalonDock.Controls;

namespace RALROVO.SharkPLC.IDE.Shell.Controls;

internal class LayoutDocumentTabItemOverride : LayoutDocumentTabItem
{
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        if (e == null) return;
        
        if (e.MiddleButton == MouseButtonState.Pressed)
        {
            if (LayoutItem is not { CloseCommand: not null }) return;
        }

        base.OnMouseDown(e);
    }
}
