using System;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	/// <summary>
	/// Remote configuration
	/// </summary>
	public class RemoteConfiguration
	{
                        /// <summary>
                /// Alarm Server name of service.
                /// </summary>
		public String AlarmServerService;
                        /// <summary>
                /// Alarm Server user
                /// </summary>
		public String AlarmServerUser;
                        /// <summary>
                /// Alarm Server password
                /// </summary>
		public String AlarmServerPassword;
                        /// <summary>
                /// Domain Server name of service.
                /// </summary>
		public String DomainServerService;
                        /// <summary>
                /// Domain Server user
                /// </summary>
		public String DomainServerUser;
                        /// <summary>
                /// Domain Server password
                /// </summary>
		public String DomainServerPassword;
	}
}
