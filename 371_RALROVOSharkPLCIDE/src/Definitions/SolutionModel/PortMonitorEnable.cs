/*
 * Three states, not ready, disabled and enabled, with implicit values 0, 1 and 2.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public enum PortMonitorEnable
	{
		NotReady,
		Disabled,
		Enabled
	}
}
