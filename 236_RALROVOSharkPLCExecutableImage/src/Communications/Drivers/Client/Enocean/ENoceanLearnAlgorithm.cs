/*
 * Ways an EnOcean device is learned; None is 3, not 2.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean
{
	public enum EnoceanLearnAlgorithm
	{
		Simple,
		SimpleBidirectional,
		None = 3
	}
}
