/*
 * Enumerations for schema control layout: vertical alignment, shape kind and uniform grid
 * direction.
 */
namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
  public enum VerticalAlignment
  {
    Top,
    Center,
    Bottom,
    Stretch
  }

  public enum ShapeKind
  {
    Rect = 0,
    RRect,
    Ellipse
  }

  public enum UniformGridOrientation
  {
    Vertical = 0,
    Horizontal
  }
}
