/*
 * Metadata for a device editor factory: an integer priority and a string id.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory
{
	public interface IDeviceEditorFactoryMetadata
	{
		int Priority { get; }
		string Id { get; }
	}
}
