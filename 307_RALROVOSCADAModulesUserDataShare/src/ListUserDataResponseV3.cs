using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Modules.UserData.Shared
{
    /// <summary>
    /// List user data from central storage.
    /// </summary>
    public class ListUserDataResponseV3 : Core2.Rest.RemoteData.BaseResponseDataV3
    {
        /// <summary>
        /// Received data.
        /// This dictionary was copied from internal storage, so it cannot be updated automatically.
        /// </summary>
        public Dictionary<string, string> UserData;
        
        /// <summary>
        /// UserData is filled with stored values merged with the caller's changes that are not yet
        /// written.
        /// </summary>
        public ListUserDataResponseV3()
        {

        }

    }
}
