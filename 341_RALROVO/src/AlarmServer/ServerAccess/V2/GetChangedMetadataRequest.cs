using System.Diagnostics;
using System.ServiceModel;

namespace RALROVO.AlarmServer.ServerAccess.V2
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetChangedMetadata", WrapperNamespace = "http://dev.vendor.example/server/alarms-events1.0", IsWrapped = true)]
    public class GetChangedMetadataRequest
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://dev.vendor.example/server/alarms-events1.0", Order = 0)]
        public RALROVO.Core.Access.Client.ServerCredentials credentials;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://dev.vendor.example/server/alarms-events1.0", Order = 1)]
        public string dataIdToken;

        public GetChangedMetadataRequest()
        {
        }

        public GetChangedMetadataRequest(RALROVO.Core.Access.Client.ServerCredentials credentials, string dataIdToken)
        {
            this.credentials = credentials;
            this.dataIdToken = dataIdToken;
        }
    }
}
