/*
 * Byte-valued codes for message processor kinds; zero means none.
 */
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
	public enum MessageProcessorType : byte
	{
		None = 0x00,
		JPath = 0x01,
		TemplatedBlob = 0x02
	}
}
