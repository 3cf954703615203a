/*
 * Empty response body type for set requests; it adds no fields.
 */
namespace RALROVO.SCADA.Modules.UserData.Shared
{
    public class SetUserDataResponseV3 : Core2.Rest.RemoteData.BaseResponseDataV3
    {

        public SetUserDataResponseV3()
        {

        }
    }
}
