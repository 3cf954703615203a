/*
 * Declares an abstract adorner that also acts as a manipulator. It adds a HighLight dependency
 * property that forces a re-render when it changes, and it leaves the three mouse-driven steps of
 * IManipulator to derived classes.
 */
using System.Windows;
using System.Windows.Input;

namespace RALROVO.Diagrams.Wpf.ManipulatorsBase
{
  public abstract class AdornerManipulatorBase : AdornersBase.AdornerBase, IManipulator
  {
    #region HighLightProarety
    /// <summary>
    /// Registered with default false and AffectsRender, so toggling HighLight invalidates rendering
    /// and a derived adorner's drawing can show the highlighted look.
    /// </summary>
    public static readonly DependencyProperty HighLightProperty = DependencyProperty.Register("HighLight",
                                                                                              typeof (bool),
                                                                                              typeof (
                                                                                                AdornerManipulatorBase),
                                                                                              new FrameworkPropertyMetadata
                                                                                                (false,
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                   .AffectsRender));

    public bool HighLight
    {
      get { return (bool) GetValue(HighLightProperty); }
      set { SetValue(HighLightProperty, value); }
    }
    #endregion

    #region IManipulator Members

    /// <summary>
    /// Abstract here, so each concrete adorner supplies its own start, adjust and end handling for
    /// the mouse event it receives.
    /// </summary>
    public abstract void StartAction(MouseEventArgs args);
    public abstract void AdjustedAction(MouseEventArgs args);
    public abstract void EndAction(MouseEventArgs args);

    #endregion
  }
}
