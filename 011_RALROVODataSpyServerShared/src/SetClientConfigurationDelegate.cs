/*
 * Delegate that takes a SetClientConfigurationRequest and returns a bool result.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public delegate bool SetClientConfigurationDelegate(SetClientConfigurationRequest request);
}
