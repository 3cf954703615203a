/*
 * Settings structure describing one plugin passed to the SCADA client.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess.Client
{
    public struct InitPluginParams
    {
        public string RelativePath;
    }
}
