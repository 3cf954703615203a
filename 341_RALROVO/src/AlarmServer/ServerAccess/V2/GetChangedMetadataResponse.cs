using System.Diagnostics;
using System.ServiceModel;

namespace RALROVO.AlarmServer.ServerAccess.V2
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "GetChangedMetadataResponse", WrapperNamespace = "http://dev.vendor.example/server/alarms-events1.0", IsWrapped = true)]
    public class GetChangedMetadataResponse
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://dev.vendor.example/server/alarms-events1.0", Order = 0)]
        public RALROVO.AlarmServer.Shared.Data.MetadataChangeItem[] GetChangedMetadataResult;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://dev.vendor.example/server/alarms-events1.0", Order = 1)]
        public string dataIdToken;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://dev.vendor.example/server/alarms-events1.0", Order = 2)]
        public bool notFinishedYet;

        public GetChangedMetadataResponse()
        {
        }

        public GetChangedMetadataResponse(RALROVO.AlarmServer.Shared.Data.MetadataChangeItem[] GetChangedMetadataResult, string dataIdToken, bool notFinishedYet)
        {
            this.GetChangedMetadataResult = GetChangedMetadataResult;
            this.dataIdToken = dataIdToken;
            this.notFinishedYet = notFinishedYet;
        }
    }
}
