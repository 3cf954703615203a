using RALROVO.AlarmServer.Shared.Localization;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
	/// <summary>
	/// Odkud ten alarm pochazi
	/// </summary>
	internal enum AlarmRecordOrigin
	{
		/// <summary>
		/// Nemam informaci
		/// </summary>
		None,

		/// <summary>
		/// Z bufferu v pameti
		/// </summary>
		BufferedMemory,

		/// <summary>
		/// Z bufferu ze souboru
		/// </summary>
		BufferedFile,

		/// <summary>
		/// Po reconnectu
		/// </summary>
		ClientReconnect,

		/// <summary>
		/// Aktualni alarm
		/// </summary>
		Current
	}
}
