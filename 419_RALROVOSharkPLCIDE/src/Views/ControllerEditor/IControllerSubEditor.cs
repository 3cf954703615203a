/*
 * A child view model of a controller editor, with a name and an icon.
 */
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
	public interface IControllerSubEditor : IViewModel, IChild<object>
	{
		string Name { get; }
		BitmapSource Icon { get; }
	}
}
