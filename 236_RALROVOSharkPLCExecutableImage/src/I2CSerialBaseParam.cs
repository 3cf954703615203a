/*
 * I2C bus speeds and 7- or 10-bit addressing modes, numbered from 0.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
	public enum I2CBaudRates
	{
		Speed100kHz,
		Speed400kHz,
		Speed1Mbit
	}

	public enum I2CAddressingMode
	{
		SevenBits,
		TenBits
	}
}
