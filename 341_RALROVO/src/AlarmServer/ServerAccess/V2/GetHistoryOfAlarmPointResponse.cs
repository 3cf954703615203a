using System.Diagnostics;
using System.ServiceModel;

namespace RALROVO.AlarmServer.ServerAccess.V2
{
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetHistoryOfAlarmPointResponse", WrapperNamespace="http://dev.vendor.example/server/alarms-events1.0", IsWrapped=true)]
public class GetHistoryOfAlarmPointResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/server/alarms-events1.0", Order=0)]
    public RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOfAlarmPointResult;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/server/alarms-events1.0", Order=1)]
    public int nextOffset;
    
    public GetHistoryOfAlarmPointResponse()
    {
    }
    
    public GetHistoryOfAlarmPointResponse(RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOfAlarmPointResult, int nextOffset)
    {
            this.GetHistoryOfAlarmPointResult = GetHistoryOfAlarmPointResult;
            this.nextOffset = nextOffset;
    }
}
}
