using RALROVO.AlarmServer.ServerAccess;
using RALROVO.AlarmServer.ServerAccess.Client;
using RALROVO.Core.Diagnostics;
using RALROVO.Core.Threading;
using RALROVO.AlarmServer.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
	/// <summary>
	/// Both flags are volatile because the communication thread and outside callers read and write
	/// them without locking.
	/// </summary>
	internal struct AlarmServerCommunicationState
	{
		/// <summary>
		/// Chci zastavit communication thread - čte a zapisuje se uvnitř a zvenčí
		/// </summary>
		public volatile bool StopRequest;

		/// <summary>
		/// Communication thread je už zastavený - čte a zapisuje se uvnitř a zvenčí
		/// </summary>
		public volatile bool Stopped;
	}
}
