/*
 * Empty response body type for unset requests; it adds no fields.
 */
namespace RALROVO.SCADA.Modules.UserData.Shared
{
    public class UnsetUserDataResponseV3 : Core2.Rest.RemoteData.BaseResponseDataV3
    {

        public UnsetUserDataResponseV3()
        {

        }
    }
}
