using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Written from its caller (the Piranha deploy, which sorts a channel's devices by role): the role names
    /// of a Piranha channel as device roles. The master is the channel's attribute device (its children are the
    /// attribute points the deploy looks up, the output attribute among them); the ports are the data devices.
    /// </summary>
    internal static class DeviceRoleHelper
    {
        public const string MasterRole = "Master";
        public const string PortRole = "Port";

        public static DeviceRole AsDeviceRoleEnum(string role)
        {
            return role == MasterRole ? DeviceRole.Attribute : DeviceRole.Data;
        }
    }
}
