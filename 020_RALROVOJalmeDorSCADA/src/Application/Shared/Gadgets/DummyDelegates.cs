/*
 * Delegate signatures for gadget events: an action with its description, a change that may or may
 * not need a redraw, and a geometry change carrying the old and new rectangles. A panel-rename
 * delegate is declared outside the namespace.
 */
using System.Drawing;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
  public delegate void ActionPerformedEventHandler(GadgetBase gb, string actionDescription);
  public delegate void GadgetChangedEventHandler(GadgetBase gb, bool hasToBeRedrawn, string ActionDescription);
  public delegate void GeometryChangedEventHandler(RectangleF oldRect, RectangleF newRect);  
}

public delegate void PanelNameChangedEventHandler(string panelName);
