namespace RALROVO.AlarmServer.ServerAccess.V2 {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using RALROVO.Core.Access.Client;
    using RALROVO.AlarmServer.Shared;
    using RALROVO.AlarmServer.Shared.Data;
    using RALROVO.AlarmServer.Shared.RemoteAccess;
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
    using System;
    using RALROVO.Core.Persistence.Storage;
    using RALROVO.Core.Collections.Tree;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AlarmServerAccessClient : System.ServiceModel.ClientBase<IAlarmServerAccess>, IAlarmServerAccess {
        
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
        
        public AlarmRecord[] GetChangedStates(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref string dataIdToken, out bool notFinishedYet) {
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
        
        public AlarmRecord[] GetChangedStatesSince(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, int offset, int count, out int nextOffset) {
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
        
        public AlarmRecord[] GetCommandsSince(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, int offset, int count, out int nextOffset) {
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
        
        public AlarmRecord[] GetHistoryOnPath(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.TreeHistoryDefinition definition, int offset, int count, out int nextOffset) {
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
        
        public GetHistoryOfAlarmPointsResult GetHistoryOfAlarmPoints(ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count) {
            return base.Channel.GetHistoryOfAlarmPoints(credentials, ids, from, to, offset, count);
        }
        
        public System.Threading.Tasks.Task<GetHistoryOfAlarmPointsResult> GetHistoryOfAlarmPointsAsync(ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count)
        {
            return base.Channel.GetHistoryOfAlarmPointsAsync(credentials, ids, from, to, offset, count);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetHistoryOfAlarmPointResponse IAlarmServerAccess.GetHistoryOfAlarmPoint(GetHistoryOfAlarmPointRequest request) {
            return base.Channel.GetHistoryOfAlarmPoint(request);
        }
        
        public AlarmRecord[] GetHistoryOfAlarmPoint(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AlarmPointHistoryDefinition definition, int offset, int count, out int nextOffset) {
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
        
        public void SetMetadata(ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, RALROVO.AlarmServer.Shared.Data.MetadataItem[] metadata) {
            base.Channel.SetMetadata(credentials, where, metadata);
        }
        
        public System.Threading.Tasks.Task SetMetadataAsync(ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, RALROVO.AlarmServer.Shared.Data.MetadataItem[] metadata) {
            return base.Channel.SetMetadataAsync(credentials, where, metadata);
        }
        
        public void RemoveMetadata(ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, string[] keys) {
            base.Channel.RemoveMetadata(credentials, where, keys);
        }
        
        public System.Threading.Tasks.Task RemoveMetadataAsync(ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, string[] keys) {
            return base.Channel.RemoveMetadataAsync(credentials, where, keys);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetChangedMetadataResponse IAlarmServerAccess.GetChangedMetadata(GetChangedMetadataRequest request) {
            return base.Channel.GetChangedMetadata(request);
        }
        
        public RALROVO.AlarmServer.Shared.Data.MetadataChangeItem[] GetChangedMetadata(ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet) {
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
        
        public RALROVO.Core.Persistence.Storage.Metadata GetMetadataOfPersistentData(ServerCredentials credentials, DataId dataId) {
            return base.Channel.GetMetadataOfPersistentData(credentials, dataId);
        }
        
        public System.Threading.Tasks.Task<Metadata> GetMetadataOfPersistentDataAsync(ServerCredentials credentials, DataId dataId) {
            return base.Channel.GetMetadataOfPersistentDataAsync(credentials, dataId);
        }
        
        public ServerInfo GetServerInfo(ServerCredentials credentials)
        {
            return base.Channel.GetServerInfo(credentials);
        }

        public System.Threading.Tasks.Task<ServerInfo> GetServerInfoAsync(ServerCredentials credentials)
        {
            return base.Channel.GetServerInfoAsync(credentials);
        }

        public ServerInfo GetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod)
        {
            return base.Channel.GetServerInfoAndReportActivity(credentials, submitterInstanceId, prolongationPeriod);
        }
        
        public System.Threading.Tasks.Task<ServerInfo> GetServerInfoAndReportActivityAsync(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod)
        {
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
