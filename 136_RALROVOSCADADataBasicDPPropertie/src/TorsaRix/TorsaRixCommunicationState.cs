using RALROVO.Core.Diagnostics;
using RALROVO.Core.Threading;
using RALROVO.Db.ServerAccess.Client;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
	/// <summary>
	/// This is a struct, so a copy does not share its flags; keep it as a field and access it in
	/// place.
	/// </summary>
	internal struct TorsaRixCommunicationState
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
