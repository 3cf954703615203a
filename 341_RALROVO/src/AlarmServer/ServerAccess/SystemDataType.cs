using System.Linq;

namespace RALROVO.AlarmServer.ServerAccess
{
	/// <summary>
	/// This enum represents the data types which can be moved between a server and a client
	/// </summary>
	internal enum SystemDataType
	{
		/// <summary>
		/// Downloads a configuration file from the server
		/// </summary>
		DownloadConfiguration = 0,

		/// <summary>
		/// Downloads client data from the server
		/// </summary>
		DownloadClientData = 1,

		/// <summary>
		/// Uploads a configuration file from client to the server
		/// </summary>
		UploadConfiguration = 2,

		/// <summary>
		/// Uploads client data from client to the server
		/// </summary>
		UploadClientData = 3,
	}
}
