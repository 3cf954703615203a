namespace RALROVO.AlarmServer.ServerAccess.V2 {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChangedStates", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetChangedStatesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.Core.Access.Client.ServerCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public string dataIdToken;
        
        public GetChangedStatesRequest() {
        }
        
        public GetChangedStatesRequest(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, string dataIdToken) {
            this.credentials = credentials;
            this.additionalParams = additionalParams;
            this.dataIdToken = dataIdToken;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChangedStatesResponse", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetChangedStatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetChangedStatesResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public string dataIdToken;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public bool notFinishedYet;
        
        public GetChangedStatesResponse() {
        }
        
        public GetChangedStatesResponse(RALROVO.AlarmServer.Shared.AlarmRecord[] GetChangedStatesResult, string dataIdToken, bool notFinishedYet) {
            this.GetChangedStatesResult = GetChangedStatesResult;
            this.dataIdToken = dataIdToken;
            this.notFinishedYet = notFinishedYet;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChangedStatesSince", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetChangedStatesSinceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.Core.Access.Client.ServerCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public System.DateTime serverTimeStamp;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=3)]
        public int offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=4)]
        public int count;
        
        public GetChangedStatesSinceRequest() {
        }
        
        public GetChangedStatesSinceRequest(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, System.DateTime serverTimeStamp, int offset, int count) {
            this.credentials = credentials;
            this.additionalParams = additionalParams;
            this.serverTimeStamp = serverTimeStamp;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChangedStatesSinceResponse", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetChangedStatesSinceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetChangedStatesSinceResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public System.DateTime serverTimeStamp;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public int nextOffset;
        
        public GetChangedStatesSinceResponse() {
        }
        
        public GetChangedStatesSinceResponse(RALROVO.AlarmServer.Shared.AlarmRecord[] GetChangedStatesSinceResult, System.DateTime serverTimeStamp, int nextOffset) {
            this.GetChangedStatesSinceResult = GetChangedStatesSinceResult;
            this.serverTimeStamp = serverTimeStamp;
            this.nextOffset = nextOffset;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCommandsSince", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetCommandsSinceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.Core.Access.Client.ServerCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public System.DateTime serverTimeStamp;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=3)]
        public int offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=4)]
        public int count;
        
        public GetCommandsSinceRequest() {
        }
        
        public GetCommandsSinceRequest(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, System.DateTime serverTimeStamp, int offset, int count) {
            this.credentials = credentials;
            this.additionalParams = additionalParams;
            this.serverTimeStamp = serverTimeStamp;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCommandsSinceResponse", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetCommandsSinceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetCommandsSinceResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public System.DateTime serverTimeStamp;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public int nextOffset;
        
        public GetCommandsSinceResponse() {
        }
        
        public GetCommandsSinceResponse(RALROVO.AlarmServer.Shared.AlarmRecord[] GetCommandsSinceResult, System.DateTime serverTimeStamp, int nextOffset) {
            this.GetCommandsSinceResult = GetCommandsSinceResult;
            this.serverTimeStamp = serverTimeStamp;
            this.nextOffset = nextOffset;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetHistoryOnPath", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetHistoryOnPathRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.Core.Access.Client.ServerCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public RALROVO.AlarmServer.Shared.Data.TreeHistoryDefinition definition;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public int offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=3)]
        public int count;
        
        public GetHistoryOnPathRequest() {
        }
        
        public GetHistoryOnPathRequest(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.TreeHistoryDefinition definition, int offset, int count) {
            this.credentials = credentials;
            this.definition = definition;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetHistoryOnPathResponse", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetHistoryOnPathResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOnPathResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public int nextOffset;
        
        public GetHistoryOnPathResponse() {
        }
        
        public GetHistoryOnPathResponse(RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOnPathResult, int nextOffset) {
            this.GetHistoryOnPathResult = GetHistoryOnPathResult;
            this.nextOffset = nextOffset;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetHistoryOfAlarmPoint", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetHistoryOfAlarmPointRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.Core.Access.Client.ServerCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public RALROVO.AlarmServer.Shared.Data.AlarmPointHistoryDefinition definition;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public int offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=3)]
        public int count;
        
        public GetHistoryOfAlarmPointRequest() {
        }
        
        public GetHistoryOfAlarmPointRequest(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AlarmPointHistoryDefinition definition, int offset, int count) {
            this.credentials = credentials;
            this.definition = definition;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetHistoryOfAlarmPointResponse", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetHistoryOfAlarmPointResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOfAlarmPointResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public int nextOffset;
        
        public GetHistoryOfAlarmPointResponse() {
        }
        
        public GetHistoryOfAlarmPointResponse(RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOfAlarmPointResult, int nextOffset) {
            this.GetHistoryOfAlarmPointResult = GetHistoryOfAlarmPointResult;
            this.nextOffset = nextOffset;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChangedMetadata", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetChangedMetadataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.Core.Access.Client.ServerCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public string dataIdToken;
        
        public GetChangedMetadataRequest() {
        }
        
        public GetChangedMetadataRequest(RALROVO.Core.Access.Client.ServerCredentials credentials, string dataIdToken) {
            this.credentials = credentials;
            this.dataIdToken = dataIdToken;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChangedMetadataResponse", WrapperNamespace="http://dev.alarms.example/server/alarms-events1.0", IsWrapped=true)]
    public partial class GetChangedMetadataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=0)]
        public RALROVO.AlarmServer.Shared.Data.MetadataChangeItem[] GetChangedMetadataResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=1)]
        public string dataIdToken;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", Order=2)]
        public bool notFinishedYet;
        
        public GetChangedMetadataResponse() {
        }
        
        public GetChangedMetadataResponse(RALROVO.AlarmServer.Shared.Data.MetadataChangeItem[] GetChangedMetadataResult, string dataIdToken, bool notFinishedYet) {
            this.GetChangedMetadataResult = GetChangedMetadataResult;
            this.dataIdToken = dataIdToken;
            this.notFinishedYet = notFinishedYet;
        }
    }
}
namespace RALROVO.AlarmServer.ServerAccess.V2
{
	using RALROVO.AlarmServer.Shared.Data;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AlarmServerAccessClient : System.ServiceModel.ClientBase<IAlarmServerAccess>, IAlarmServerAccess {
        
        public AlarmServerAccessClient() {
        }
        
        public AlarmServerAccessClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AlarmServerAccessClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AlarmServerAccessClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AlarmServerAccessClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SetAlarmChange(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord) {
            base.Channel.SetAlarmChange(credentials, alarmChangeRecord);
        }
        
        public System.Threading.Tasks.Task SetAlarmChangeAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord) {
            return base.Channel.SetAlarmChangeAsync(credentials, alarmChangeRecord);
        }
        
        public RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult SetAlarmChanges(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords) {
            return base.Channel.SetAlarmChanges(credentials, alarmChangeRecords);
        }
        
        public System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult> SetAlarmChangesAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords) {
            return base.Channel.SetAlarmChangesAsync(credentials, alarmChangeRecords);
        }
        
        public RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult SaveHistory(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords) {
            return base.Channel.SaveHistory(credentials, alarmChangeRecords);
        }
        
        public System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult> SaveHistoryAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords) {
            return base.Channel.SaveHistoryAsync(credentials, alarmChangeRecords);
        }
        
        public void SetAlarmChangeAs(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord) {
            base.Channel.SetAlarmChangeAs(credentials, impersonateUser, alarmChangeRecord);
        }
        
        public System.Threading.Tasks.Task SetAlarmChangeAsAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord) {
            return base.Channel.SetAlarmChangeAsAsync(credentials, impersonateUser, alarmChangeRecord);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetChangedStatesResponse IAlarmServerAccess.GetChangedStates(GetChangedStatesRequest request) {
            return base.Channel.GetChangedStates(request);
        }
        
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetChangedStates(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref string dataIdToken, out bool notFinishedYet) {
            GetChangedStatesRequest inValue = new GetChangedStatesRequest();
            inValue.credentials = credentials;
            inValue.additionalParams = additionalParams;
            inValue.dataIdToken = dataIdToken;
            GetChangedStatesResponse retVal = ((IAlarmServerAccess)(this)).GetChangedStates(inValue);
            dataIdToken = retVal.dataIdToken;
            notFinishedYet = retVal.notFinishedYet;
            return retVal.GetChangedStatesResult;
        }
        
        public System.Threading.Tasks.Task<GetChangedStatesResponse> GetChangedStatesAsync(GetChangedStatesRequest request) {
            return base.Channel.GetChangedStatesAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetChangedStatesSinceResponse IAlarmServerAccess.GetChangedStatesSince(GetChangedStatesSinceRequest request) {
            return base.Channel.GetChangedStatesSince(request);
        }
        
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetChangedStatesSince(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, int offset, int count, out int nextOffset) {
            GetChangedStatesSinceRequest inValue = new GetChangedStatesSinceRequest();
            inValue.credentials = credentials;
            inValue.additionalParams = additionalParams;
            inValue.serverTimeStamp = serverTimeStamp;
            inValue.offset = offset;
            inValue.count = count;
            GetChangedStatesSinceResponse retVal = ((IAlarmServerAccess)(this)).GetChangedStatesSince(inValue);
            serverTimeStamp = retVal.serverTimeStamp;
            nextOffset = retVal.nextOffset;
            return retVal.GetChangedStatesSinceResult;
        }
        
        public System.Threading.Tasks.Task<GetChangedStatesSinceResponse> GetChangedStatesSinceAsync(GetChangedStatesSinceRequest request) {
            return base.Channel.GetChangedStatesSinceAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCommandsSinceResponse IAlarmServerAccess.GetCommandsSince(GetCommandsSinceRequest request) {
            return base.Channel.GetCommandsSince(request);
        }
        
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetCommandsSince(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, int offset, int count, out int nextOffset) {
            GetCommandsSinceRequest inValue = new GetCommandsSinceRequest();
            inValue.credentials = credentials;
            inValue.additionalParams = additionalParams;
            inValue.serverTimeStamp = serverTimeStamp;
            inValue.offset = offset;
            inValue.count = count;
            GetCommandsSinceResponse retVal = ((IAlarmServerAccess)(this)).GetCommandsSince(inValue);
            serverTimeStamp = retVal.serverTimeStamp;
            nextOffset = retVal.nextOffset;
            return retVal.GetCommandsSinceResult;
        }
        
        public System.Threading.Tasks.Task<GetCommandsSinceResponse> GetCommandsSinceAsync(GetCommandsSinceRequest request) {
            return base.Channel.GetCommandsSinceAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetHistoryOnPathResponse IAlarmServerAccess.GetHistoryOnPath(GetHistoryOnPathRequest request) {
            return base.Channel.GetHistoryOnPath(request);
        }
        
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOnPath(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.TreeHistoryDefinition definition, int offset, int count, out int nextOffset) {
            GetHistoryOnPathRequest inValue = new GetHistoryOnPathRequest();
            inValue.credentials = credentials;
            inValue.definition = definition;
            inValue.offset = offset;
            inValue.count = count;
            GetHistoryOnPathResponse retVal = ((IAlarmServerAccess)(this)).GetHistoryOnPath(inValue);
            nextOffset = retVal.nextOffset;
            return retVal.GetHistoryOnPathResult;
        }
        
        public System.Threading.Tasks.Task<GetHistoryOnPathResponse> GetHistoryOnPathAsync(GetHistoryOnPathRequest request) {
            return base.Channel.GetHistoryOnPathAsync(request);
        }
        
        public RALROVO.AlarmServer.Shared.RemoteAccess.GetHistoryOfAlarmPointsResult GetHistoryOfAlarmPoints(RALROVO.Core.Access.Client.ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count) {
            return base.Channel.GetHistoryOfAlarmPoints(credentials, ids, from, to, offset, count);
        }
        
        public System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.RemoteAccess.GetHistoryOfAlarmPointsResult> GetHistoryOfAlarmPointsAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count) {
            return base.Channel.GetHistoryOfAlarmPointsAsync(credentials, ids, from, to, offset, count);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetHistoryOfAlarmPointResponse IAlarmServerAccess.GetHistoryOfAlarmPoint(GetHistoryOfAlarmPointRequest request) {
            return base.Channel.GetHistoryOfAlarmPoint(request);
        }
        
        public RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOfAlarmPoint(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AlarmPointHistoryDefinition definition, int offset, int count, out int nextOffset) {
            GetHistoryOfAlarmPointRequest inValue = new GetHistoryOfAlarmPointRequest();
            inValue.credentials = credentials;
            inValue.definition = definition;
            inValue.offset = offset;
            inValue.count = count;
            GetHistoryOfAlarmPointResponse retVal = ((IAlarmServerAccess)(this)).GetHistoryOfAlarmPoint(inValue);
            nextOffset = retVal.nextOffset;
            return retVal.GetHistoryOfAlarmPointResult;
        }
        
        public System.Threading.Tasks.Task<GetHistoryOfAlarmPointResponse> GetHistoryOfAlarmPointAsync(GetHistoryOfAlarmPointRequest request) {
            return base.Channel.GetHistoryOfAlarmPointAsync(request);
        }
        
        public void SetMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, RALROVO.AlarmServer.Shared.Data.MetadataItem[] metadata) {
            base.Channel.SetMetadata(credentials, where, metadata);
        }
        
        public System.Threading.Tasks.Task SetMetadataAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, RALROVO.AlarmServer.Shared.Data.MetadataItem[] metadata) {
            return base.Channel.SetMetadataAsync(credentials, where, metadata);
        }
        
        public void RemoveMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, string[] keys) {
            base.Channel.RemoveMetadata(credentials, where, keys);
        }
        
        public System.Threading.Tasks.Task RemoveMetadataAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, string[] keys) {
            return base.Channel.RemoveMetadataAsync(credentials, where, keys);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetChangedMetadataResponse IAlarmServerAccess.GetChangedMetadata(GetChangedMetadataRequest request) {
            return base.Channel.GetChangedMetadata(request);
        }
        
        public RALROVO.AlarmServer.Shared.Data.MetadataChangeItem[] GetChangedMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet) {
            GetChangedMetadataRequest inValue = new GetChangedMetadataRequest();
            inValue.credentials = credentials;
            inValue.dataIdToken = dataIdToken;
            GetChangedMetadataResponse retVal = ((IAlarmServerAccess)(this)).GetChangedMetadata(inValue);
            dataIdToken = retVal.dataIdToken;
            notFinishedYet = retVal.notFinishedYet;
            return retVal.GetChangedMetadataResult;
        }
        
        public System.Threading.Tasks.Task<GetChangedMetadataResponse> GetChangedMetadataAsync(GetChangedMetadataRequest request) {
            return base.Channel.GetChangedMetadataAsync(request);
        }
        
        public RALROVO.Core.Persistence.Storage.Metadata GetMetadataOfPersistentData(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Persistence.Storage.DataId dataId) {
            return base.Channel.GetMetadataOfPersistentData(credentials, dataId);
        }
        
        public System.Threading.Tasks.Task<RALROVO.Core.Persistence.Storage.Metadata> GetMetadataOfPersistentDataAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Persistence.Storage.DataId dataId) {
            return base.Channel.GetMetadataOfPersistentDataAsync(credentials, dataId);
        }
        
        public RALROVO.AlarmServer.Shared.Data.ServerInfo GetServerInfo(RALROVO.Core.Access.Client.ServerCredentials credentials) {
            return base.Channel.GetServerInfo(credentials);
        }
        
        public System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.Data.ServerInfo> GetServerInfoAsync(RALROVO.Core.Access.Client.ServerCredentials credentials) {
            return base.Channel.GetServerInfoAsync(credentials);
        }
        
        public RALROVO.AlarmServer.Shared.Data.ServerInfo GetServerInfoAndReportActivity(RALROVO.Core.Access.Client.ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod) {
            return base.Channel.GetServerInfoAndReportActivity(credentials, submitterInstanceId, prolongationPeriod);
        }
        
        public System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.Data.ServerInfo> GetServerInfoAndReportActivityAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod) {
            return base.Channel.GetServerInfoAndReportActivityAsync(credentials, submitterInstanceId, prolongationPeriod);
        }
        
        public int GetServerVersion() {
            return base.Channel.GetServerVersion();
        }
        
        public System.Threading.Tasks.Task<int> GetServerVersionAsync() {
            return base.Channel.GetServerVersionAsync();
        }
    }
}
