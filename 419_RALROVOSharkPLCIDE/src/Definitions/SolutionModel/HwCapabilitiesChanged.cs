/*
 * Callback signature reporting which capability changed within a controller's capability set.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public delegate void HwCapabilitiesChanged(ControllerHwCapabilities caps, HwCapability capability);
}
