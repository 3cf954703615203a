/*
 * Five progress bar styles, each a triangle or a rectangle paired with a direction.
 */
namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
  public enum ProgressBarStyle
  {
    triangleRight,
    triangleLeft,
    rectRight,
    rectLeft,
    rectUp
  };
}
