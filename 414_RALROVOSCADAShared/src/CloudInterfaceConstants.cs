/*
 * Defines one source-type string constant, parallel to ScadaConstants.SourceType.
 */
namespace RALROVO.SCADA.Shared
{
	public static class CloudInterfaceConstants
	{
		public const string SourceType = "CloudInterface";
	}
}
