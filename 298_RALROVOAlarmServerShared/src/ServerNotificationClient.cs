using System;
using System.ServiceModel;



namespace RALROVO.AlarmServer.Shared
{
    /// <summary>
    /// Represents client (or other component) that subscribes for server notifications (<see cref="IServerNotificationManagement"/>).
    /// </summary>
    [Obsolete("Vyhodit - zatim vse bude jednosmerne (v budoucnu to mozna rozsirime)")]
    public class ServerNotificationClient
    {
        /// <summary>
        /// The callback context is accepted but never stored or used.
        /// </summary>
        public ServerNotificationClient( InstanceContext callbackContext )
        {
        }
    }
}
