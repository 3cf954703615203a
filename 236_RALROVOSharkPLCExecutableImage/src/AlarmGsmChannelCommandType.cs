using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.ExecutableImage.Communications.Channels;

namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// Initialization is 1; Normal (0, a channel command that is no initialization) is named by the IDE (issue 17).
	/// </summary>
	public enum AlarmGsmChannelCommandType
	{
		Normal = 0,
		Initialization = 1
	}


}
