/*
 * Gives a type a DataVersion string that can be read and written.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
	public interface IDataVersion
	{
		string DataVersion { get; set; }
	}
}
