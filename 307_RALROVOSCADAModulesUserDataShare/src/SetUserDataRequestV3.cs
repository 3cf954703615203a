/*
 * Request body with the key/value pairs that SetUserDataAsync validates and queues for one user.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.UserData.Shared
{
    public class SetUserDataRequestV3 : Core2.Rest.RemoteData.BaseRequestDataV3
    {
        /// <summary>
        /// Data to be set.
        /// </summary>
        public Dictionary<string, string> UserData;

        public SetUserDataRequestV3()
        {

        }
    }
}
