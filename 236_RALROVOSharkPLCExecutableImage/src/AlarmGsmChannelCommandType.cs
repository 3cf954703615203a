using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.ExecutableImage.Communications.Channels;

namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// Initialization is 1; Normal (0, a channel command that is no initialization) is named by the IDE.
	/// </summary>
	public enum AlarmGsmChannelCommandType
	{
		Normal = 0,
		Initialization = 1,
		/// <summary>
		/// The IDE's default type of a GSM command row (419's command editor); no reader
		/// names the image's values, 2 is the first free one.
		/// </summary>
		Post_Reset = 2
	}


}
