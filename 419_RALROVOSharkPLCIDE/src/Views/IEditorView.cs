using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Editor page with a name and an icon; the device editors session disposes the pages it replaces or closes.
    /// </summary>
    public interface IEditorView : IViewModel, IActivable, System.IDisposable
    {
        string Name { get; }
        BitmapSource Icon { get; }
    }
}
