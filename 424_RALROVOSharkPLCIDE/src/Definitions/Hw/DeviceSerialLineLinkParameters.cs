/*
 * Marks device parameters as serial-line ones by returning SerialLineLinkProtocol.Key as their
 * defining protocol.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class DeviceSerialLineLinkParameters : DeviceParameters
    {
        public override Protocol DefiningProtocol => m_DefiningProtocol;
        private Protocol m_DefiningProtocol = SerialLineLinkProtocol.Key;
    }
}
