/*
 * For each device, a factory supplies an identity key, a disposable subscription that invokes a
 * callback when conditions change, and an editor view.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory
{
	public interface IDeviceEditorFactory
	{
		object GetIdentityKey(Item device);
		System.IDisposable CreateSensitivity(Item device, System.Action onConditionsChanged);
		IEditorView CreateView(Item device);
	}
}
