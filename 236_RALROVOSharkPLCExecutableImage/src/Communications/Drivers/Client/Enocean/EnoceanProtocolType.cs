using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean
{
	/// <summary>
	/// Values match the stored protocol selector.
	/// </summary>
	public enum EnoceanProtocolType
	{		
		/// <summary>
		/// Use ESP2 protocol.
		/// </summary>
		ESP2 = 0,

		/// <summary>
		/// Use ESP3 protocol.
		/// </summary>
		ESP3 = 1
	}
}
