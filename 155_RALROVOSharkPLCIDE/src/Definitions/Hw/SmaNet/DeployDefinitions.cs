/*
 * Versions the SmaNet section of the executable image; the value is currently 1.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.SmaNet
{
	public static class DeployDefinitions
	{
		public const byte ExecutableImageSmaNetSectionVersion = 1;
	}
}
