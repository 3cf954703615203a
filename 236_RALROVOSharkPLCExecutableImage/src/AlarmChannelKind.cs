/*
 * Channel kinds an alarm can be sent over, numbered from 1.
 */
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.ExecutableImage.Communications.Channels;

namespace RALROVO.SharkPLC.ExecutableImage
{
	public enum AlarmChannelKind
	{
		Smtp = 1,
		Gsm
	}
}
