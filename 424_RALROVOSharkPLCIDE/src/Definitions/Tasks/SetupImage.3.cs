using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Drivers.SscpClient;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
    static partial class SetupImage {
        internal partial class SscpDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Link protocol kept for this driver, e.g. serial line or TCP.
            /// </summary>
            private Protocol m_LinkProtocol;
            public SscpDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams) :
                base(linkProtocol, communicationProtocol, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Proxy id and device address of the item currently being deployed, held as state
            /// between helper calls.
            /// </summary>
            private string m_CurrentProxyId;
            private byte m_CurrentDeviceAddress;
        }
    }
}
