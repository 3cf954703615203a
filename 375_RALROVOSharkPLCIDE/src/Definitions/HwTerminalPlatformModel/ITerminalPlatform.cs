/*
 * Describes a terminal hardware platform: its name with and without revision, device id,
 * capabilities, and the parameter ids it uses and assigns to devices.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel
{
    public interface ITerminalPlatform
    {
        string Name { get; }
        string NameWithoutRevision { get; }
        string Revision { get; }
        string DeviceId { get; }
        ControllerHwCapabilities HwCapabilities { get; }
        string ParametersId { get; }
        string AssignedDeviceParametersId { get; }
    }
}
