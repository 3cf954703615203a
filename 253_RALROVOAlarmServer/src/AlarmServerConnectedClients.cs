/*
 * Keeps the list of client connections currently linked to the server. It adds a way to empty that
 * list and to read the server credentials stored on a connection found by its session id.
 */
using System.ServiceModel;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Connections;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.AlarmServer
{
	/// <summary>
	/// Seznam klientu kteri jsou aktualne spojeni se serverem.
	/// </summary>
	[System.Obsolete("Jedeme pres credentials")]
	class AlarmServerConnectedClients : ConnectedClients
	{
		#region Construction, destruction

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AlarmServerConnectedClients()
		{

		}

		#endregion

		#region Other public methods

		/// <summary>
		/// Smazani obsahu.
		/// </summary>
		internal void Clear()
		{
			// m_Connections is inherited from ConnectedClients.
			m_Connections.Clear();
		}

		#endregion

		internal ServerCredentials GetCredentials(string sessionId)
		{
			// If the lookup yields null or a connection of another type, the as-cast gives null
			// and reading Credentials throws NullReferenceException.
			return (FindClientConnection(sessionId) as AlarmServerClientConnection).Credentials;
		}
	}
}
