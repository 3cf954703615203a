/*
 * Holds the section version number for the IEC 60870-5-104 server executable image.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.IEC60870_5_104 {
	public static class DeployDefinitionsInt {
		public const byte ExecutableImageIEC60870_5_104ServerSectionVersion = 1;
	}
}
