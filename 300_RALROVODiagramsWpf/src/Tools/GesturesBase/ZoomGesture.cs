/*
 * Gesture tool with only a constructor; it adds no input handling.
 */
using System.Windows;
using RALROVO.Diagrams.Wpf.ActionsBase;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
  public class ZoomGesture : GestureToolBase
  {
    public ZoomGesture()
    {
    }
  }
}
