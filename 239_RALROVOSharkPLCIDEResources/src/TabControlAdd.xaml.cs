using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Resources
{
  public partial class TabControlAdd : ResourceDictionary
  {
    /// <summary>
    /// Turns wheel motion over the tab header scroll viewer into horizontal scrolling.
    /// </summary>
    private void HeaderScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (!(sender is ScrollViewer scrollViewer))
        return;

      // Math.Sign reduces any delta to plus or minus one, so a notch of 120 moves the offset by
      // just one unit.
      scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + Math.Sign(e.Delta));

      // Marking the event handled keeps the default wheel scrolling from also running.
      e.Handled = true;
    }
  }
}
