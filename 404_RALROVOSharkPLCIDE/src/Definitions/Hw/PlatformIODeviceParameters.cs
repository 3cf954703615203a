using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// PlatformIO device parameters class.
    /// </summary>
    public class PlatformIODeviceParameters : DeviceParameters
    {
        /// <summary>
        /// Overriden. Connection protocol defining this device parameters class.
        /// </summary>
        public override Protocol DefiningProtocol => PlatformIOProtocol.Key;
    } // class PlatformIODeviceParameters
}
