/*
 * EnOcean radio telegram choices, each given a fixed one-byte value.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean
{
	public enum ENoceanRadioChoice
	{
		Rps = 0xF6,
		Onebs = 0xD5,
		Fourbs = 0xA5,
		vld = 0xD2
	}
}
