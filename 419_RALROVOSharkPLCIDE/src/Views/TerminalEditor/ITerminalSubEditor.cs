/*
 * Represents a sub-editor of a terminal editor, exposing its display name and icon.
 */
using RALROVO.ApplicationModel;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.TerminalEditor
{
    public interface ITerminalSubEditor : IViewModel, IChild<object>
    {
        string Name { get; }

        BitmapSource Icon { get; }
    }
}
