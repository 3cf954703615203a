/*
 * Item flags asking a grid to select or focus it once its row has loaded.
 */
namespace RALROVO.SharkPLC.IDE.Controls.Wpf
{
  public interface IFocusSelectOnLoad
  {
    bool FocusOnLoad { get; set; }

    bool SelectOnLoad { get; set; }
  }
}
