/*
 * Empty response type with only a parameterless constructor and no data.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public class SetClientConfigurationResponse
    {
        public SetClientConfigurationResponse()
        { }
    }
}
