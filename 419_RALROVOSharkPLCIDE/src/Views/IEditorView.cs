using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Editor page with a name and an icon.
    /// </summary>
    public interface IEditorView : IViewModel, IActivable
    {
        string Name { get; }
        BitmapSource Icon { get; }
    }
}
