using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Modules.UserData.Shared
{
    /// <summary>
    /// List user data from central storage.
    /// </summary>
    public class ListUserDataRequestV3 : Core2.Rest.RemoteData.BaseRequestDataV3
    {        
        /// <summary>
        /// Carries no fields of its own; the user is taken from the request credentials, so the
        /// list always covers the caller only.
        /// </summary>
        public ListUserDataRequestV3()
        {

        }
    }
}
