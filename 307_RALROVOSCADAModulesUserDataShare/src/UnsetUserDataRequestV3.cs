using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.UserData.Shared
{
    public class UnsetUserDataRequestV3 : Core2.Rest.RemoteData.BaseRequestDataV3
    {
        /// <summary>
        /// Name of the items to unset.
        /// </summary>
        public List<string> UserData;

        /// <summary>
        /// Names that are not stored are ignored when changes are written.
        /// </summary>
        public UnsetUserDataRequestV3()
        {

        }
    }
}
