/*
 * Narrows the inherited device-prototype channel filter so that a channel is kept only when its
 * link protocol has a COM port defined and that port is 3 or 5.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    public class MarkMxImxAutoDevicePrototype : MarkMxAutoDevicePrototype
    {
        protected const int InternalModbusComPortAlternative = 5;

        public MarkMxImxAutoDevicePrototype(string resultPrototypeId, string[] existingPrototypes, IControllerPlatform[] targetPlatforms)
            : base(resultPrototypeId, existingPrototypes, targetPlatforms)
        {
        }

        /// <summary>
        /// Channels without a link protocol are rejected before any COM-port lookup.
        /// </summary>
        protected override bool FilterChannel(Item ch)
        {
            var protocol = ChannelProperties.LinkProtocol.Get(ch);

            if (protocol == null)
                return false;

            var pdComPort = GetProperty<ushort>(ComPortPropertyName);

            // A missing COM-port property, or one with no value for this protocol, rejects the
            // channel rather than falling back to a default.
            if (pdComPort == null || !pdComPort.IsDefinedFor(protocol))
                return false;

            int comPort = pdComPort.Get(protocol);

            // For example, a protocol mapped to port 5 passes, while port 4 fails.
            return comPort == 3 || comPort == InternalModbusComPortAlternative;
        }
    }
}
