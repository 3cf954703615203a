/*
 * A read-write data version string, for types that carry one.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public interface IDataVersion
    {
        string DataVersion { get; set; }
    }
}
