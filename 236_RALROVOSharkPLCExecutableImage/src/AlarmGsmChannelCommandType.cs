using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.ExecutableImage.Communications.Channels;

namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// Values start at 1, not 0.
	/// </summary>
	public enum AlarmGsmChannelCommandType
	{
		Initialization = 1
	}


}
