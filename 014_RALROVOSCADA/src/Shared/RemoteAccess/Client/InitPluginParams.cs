/*
 * Carries a relative path as the single plugin initialization parameter.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess.Client;

public struct InitPluginParams
{
    public string RelativePath;
}
