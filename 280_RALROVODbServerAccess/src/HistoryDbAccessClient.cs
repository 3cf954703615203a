namespace RALROVO.Db.ServerAccess {
    using System;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class HistoryDbAccessClient : System.ServiceModel.ClientBase<RALROVO.Db.ServerAccess.HistoryDbAccess>, RALROVO.Db.ServerAccess.HistoryDbAccess {
        
        public HistoryDbAccessClient() {
        }
        
        public HistoryDbAccessClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public HistoryDbAccessClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public HistoryDbAccessClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public HistoryDbAccessClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public int SaveData(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.ValueRecord[] records) {
            return base.Channel.SaveData(credentials, records);
        }
        
        public System.Threading.Tasks.Task<int> SaveDataAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.ValueRecord[] records) {
            return base.Channel.SaveDataAsync(credentials, records);
        }
        
        public RALROVO.Db.Server.Shared.EnsureVariablesResult EnsureVariables(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.VariableDescription[] variables) {
            return base.Channel.EnsureVariables(credentials, variables);
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.EnsureVariablesResult> EnsureVariablesAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.VariableDescription[] variables) {
            return base.Channel.EnsureVariablesAsync(credentials, variables);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.GetDataResponse RALROVO.Db.ServerAccess.HistoryDbAccess.GetData(RALROVO.Db.ServerAccess.GetDataRequest request) {
            return base.Channel.GetData(request);
        }
        
        public RALROVO.Db.Server.Shared.MultipleValueRecord[] GetData(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variablesKey, System.DateTime utcFrom, System.DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount, out int nextVariableOffset, out int nextValueOffset, out string returnCode) {
            RALROVO.Db.ServerAccess.GetDataRequest inValue = new RALROVO.Db.ServerAccess.GetDataRequest();
            inValue.credentials = credentials;
            inValue.variablesKey = variablesKey;
            inValue.utcFrom = utcFrom;
            inValue.utcTo = utcTo;
            inValue.variableOffset = variableOffset;
            inValue.variableCount = variableCount;
            inValue.valueOffset = valueOffset;
            inValue.valueCount = valueCount;
            RALROVO.Db.ServerAccess.GetDataResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).GetData(inValue);
            nextVariableOffset = retVal.nextVariableOffset;
            nextValueOffset = retVal.nextValueOffset;
            returnCode = retVal.returnCode;
            return retVal.GetDataResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.GetDataResponse> GetDataAsync(RALROVO.Db.ServerAccess.GetDataRequest request) {
            return base.Channel.GetDataAsync(request);
        }
        
        public RALROVO.Db.Server.Shared.GetDataAsyncResult GetDataAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.DateTime utcFrom, System.DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount) {
            return base.Channel.GetDataAsync(credentials, variableKeys, utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount);
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.GetDataAsyncResult> GetDataAsyncAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.DateTime utcFrom, System.DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount) {
            return base.Channel.GetDataAsyncAsync(credentials, variableKeys, utcFrom, utcTo, variableOffset, variableCount, valueOffset, valueCount);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.GetParticularDataResponse RALROVO.Db.ServerAccess.HistoryDbAccess.GetParticularData(RALROVO.Db.ServerAccess.GetParticularDataRequest request) {
            return base.Channel.GetParticularData(request);
        }
        
        public RALROVO.Db.Server.Shared.MultipleValueRecord[] GetParticularData(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.Nullable<System.DateTime> referenceTime, RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpecification, int variableOffset, int variableCount, out int nextVariableOffset, out string returnCode) {
            RALROVO.Db.ServerAccess.GetParticularDataRequest inValue = new RALROVO.Db.ServerAccess.GetParticularDataRequest();
            inValue.credentials = credentials;
            inValue.variableKeys = variableKeys;
            inValue.referenceTime = referenceTime;
            inValue.dataSpecification = dataSpecification;
            inValue.variableOffset = variableOffset;
            inValue.variableCount = variableCount;
            RALROVO.Db.ServerAccess.GetParticularDataResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).GetParticularData(inValue);
            nextVariableOffset = retVal.nextVariableOffset;
            returnCode = retVal.returnCode;
            return retVal.GetParticularDataResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.GetParticularDataResponse> GetParticularDataAsync(RALROVO.Db.ServerAccess.GetParticularDataRequest request) {
            return base.Channel.GetParticularDataAsync(request);
        }
        
        public RALROVO.Db.Server.Shared.GetParticularDataAsyncResult GetParticularDataAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.Nullable<System.DateTime> referenceTime, RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpecification, int variableOffset, int variableCount) {
            return base.Channel.GetParticularDataAsync(credentials, variableKeys, referenceTime, dataSpecification, variableOffset, variableCount);
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.GetParticularDataAsyncResult> GetParticularDataAsyncAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.Nullable<System.DateTime> referenceTime, RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpecification, int variableOffset, int variableCount) {
            return base.Channel.GetParticularDataAsyncAsync(credentials, variableKeys, referenceTime, dataSpecification, variableOffset, variableCount);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.GetTransformedDataResponse RALROVO.Db.ServerAccess.HistoryDbAccess.GetTransformedData(RALROVO.Db.ServerAccess.GetTransformedDataRequest request) {
            return base.Channel.GetTransformedData(request);
        }
        
        public RALROVO.Db.Server.Shared.VariableAggregate[] GetTransformedData(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.AggregationRequest request, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int variableOffset, int variableCount, int intervalOffset, int intervalCount, out int nextVariableOffset, out int nextIntervalOffset, out string returnCode) {
            RALROVO.Db.ServerAccess.GetTransformedDataRequest inValue = new RALROVO.Db.ServerAccess.GetTransformedDataRequest();
            inValue.credentials = credentials;
            inValue.request = request;
            inValue.variableKeys = variableKeys;
            inValue.variableOffset = variableOffset;
            inValue.variableCount = variableCount;
            inValue.intervalOffset = intervalOffset;
            inValue.intervalCount = intervalCount;
            RALROVO.Db.ServerAccess.GetTransformedDataResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).GetTransformedData(inValue);
            nextVariableOffset = retVal.nextVariableOffset;
            nextIntervalOffset = retVal.nextIntervalOffset;
            returnCode = retVal.returnCode;
            return retVal.GetTransformedDataResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.GetTransformedDataResponse> GetTransformedDataAsync(RALROVO.Db.ServerAccess.GetTransformedDataRequest request) {
            return base.Channel.GetTransformedDataAsync(request);
        }
        
        public RALROVO.Db.Server.Shared.GetTransformedDataAsyncResult GetTransformedDataAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.AggregationRequest request, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int variableOffset, int variableCount, int intervalOffset, int intervalCount) {
            return base.Channel.GetTransformedDataAsync(credentials, request, variableKeys, variableOffset, variableCount, intervalOffset, intervalCount);
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.GetTransformedDataAsyncResult> GetTransformedDataAsyncAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.AggregationRequest request, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int variableOffset, int variableCount, int intervalOffset, int intervalCount) {
            return base.Channel.GetTransformedDataAsyncAsync(credentials, request, variableKeys, variableOffset, variableCount, intervalOffset, intervalCount);
        }
        
        public bool CheckCredentials(RALROVO.Db.Server.Shared.Credentials credentials) {
            return base.Channel.CheckCredentials(credentials);
        }
        
        public System.Threading.Tasks.Task<bool> CheckCredentialsAsync(RALROVO.Db.Server.Shared.Credentials credentials) {
            return base.Channel.CheckCredentialsAsync(credentials);
        }
        
        public bool ServerAlive() {
            return base.Channel.ServerAlive();
        }
        
        public System.Threading.Tasks.Task<bool> ServerAliveAsync() {
            return base.Channel.ServerAliveAsync();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.GetAllVariablesResponse RALROVO.Db.ServerAccess.HistoryDbAccess.GetAllVariables(RALROVO.Db.ServerAccess.GetAllVariablesRequest request) {
            return base.Channel.GetAllVariables(request);
        }
        
        public RALROVO.Db.Server.Shared.VariableDescription[] GetAllVariables(RALROVO.Db.Server.Shared.Credentials credentials, int offset, int count, out bool moreDataAvailable) {
            RALROVO.Db.ServerAccess.GetAllVariablesRequest inValue = new RALROVO.Db.ServerAccess.GetAllVariablesRequest();
            inValue.credentials = credentials;
            inValue.offset = offset;
            inValue.count = count;
            RALROVO.Db.ServerAccess.GetAllVariablesResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).GetAllVariables(inValue);
            moreDataAvailable = retVal.moreDataAvailable;
            return retVal.GetAllVariablesResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.GetAllVariablesResponse> GetAllVariablesAsync(RALROVO.Db.ServerAccess.GetAllVariablesRequest request) {
            return base.Channel.GetAllVariablesAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.GetVariablesResponse RALROVO.Db.ServerAccess.HistoryDbAccess.GetVariables(RALROVO.Db.ServerAccess.GetVariablesRequest request) {
            return base.Channel.GetVariables(request);
        }
        
        public RALROVO.Db.Server.Shared.VariableDescription[] GetVariables(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int offset, int count, out int nextOffset, out string returnCode) {
            RALROVO.Db.ServerAccess.GetVariablesRequest inValue = new RALROVO.Db.ServerAccess.GetVariablesRequest();
            inValue.credentials = credentials;
            inValue.variableKeys = variableKeys;
            inValue.offset = offset;
            inValue.count = count;
            RALROVO.Db.ServerAccess.GetVariablesResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).GetVariables(inValue);
            nextOffset = retVal.nextOffset;
            returnCode = retVal.returnCode;
            return retVal.GetVariablesResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.GetVariablesResponse> GetVariablesAsync(RALROVO.Db.ServerAccess.GetVariablesRequest request) {
            return base.Channel.GetVariablesAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.GetVariableStatsResponse RALROVO.Db.ServerAccess.HistoryDbAccess.GetVariableStats(RALROVO.Db.ServerAccess.GetVariableStatsRequest request) {
            return base.Channel.GetVariableStats(request);
        }
        
        public RALROVO.Db.Server.Shared.VariableStatistics[] GetVariableStats(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int offset, int count, out int nextOffset, out string returnCode) {
            RALROVO.Db.ServerAccess.GetVariableStatsRequest inValue = new RALROVO.Db.ServerAccess.GetVariableStatsRequest();
            inValue.credentials = credentials;
            inValue.variableKeys = variableKeys;
            inValue.offset = offset;
            inValue.count = count;
            RALROVO.Db.ServerAccess.GetVariableStatsResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).GetVariableStats(inValue);
            nextOffset = retVal.nextOffset;
            returnCode = retVal.returnCode;
            return retVal.GetVariableStatsResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.GetVariableStatsResponse> GetVariableStatsAsync(RALROVO.Db.ServerAccess.GetVariableStatsRequest request) {
            return base.Channel.GetVariableStatsAsync(request);
        }
        
        public RALROVO.Db.Server.Shared.GetVariableStatsAsyncResult GetVariableStatsAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int offset, int count) {
            return base.Channel.GetVariableStatsAsync(credentials, variableKeys, offset, count);
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.GetVariableStatsAsyncResult> GetVariableStatsAsyncAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int offset, int count) {
            return base.Channel.GetVariableStatsAsyncAsync(credentials, variableKeys, offset, count);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.DeleteDataResponse RALROVO.Db.ServerAccess.HistoryDbAccess.DeleteData(RALROVO.Db.ServerAccess.DeleteDataRequest request) {
            return base.Channel.DeleteData(request);
        }
        
        public int DeleteData(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.DateTime from, System.DateTime to, out string returnCode) {
            RALROVO.Db.ServerAccess.DeleteDataRequest inValue = new RALROVO.Db.ServerAccess.DeleteDataRequest();
            inValue.credentials = credentials;
            inValue.variableKeys = variableKeys;
            inValue.from = from;
            inValue.to = to;
            RALROVO.Db.ServerAccess.DeleteDataResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).DeleteData(inValue);
            returnCode = retVal.returnCode;
            return retVal.DeleteDataResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.DeleteDataResponse> DeleteDataAsync(RALROVO.Db.ServerAccess.DeleteDataRequest request) {
            return base.Channel.DeleteDataAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.DeleteVariablesResponse RALROVO.Db.ServerAccess.HistoryDbAccess.DeleteVariables(RALROVO.Db.ServerAccess.DeleteVariablesRequest request) {
            return base.Channel.DeleteVariables(request);
        }
        
        public int DeleteVariables(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, out string returnCode) {
            RALROVO.Db.ServerAccess.DeleteVariablesRequest inValue = new RALROVO.Db.ServerAccess.DeleteVariablesRequest();
            inValue.credentials = credentials;
            inValue.variableKeys = variableKeys;
            RALROVO.Db.ServerAccess.DeleteVariablesResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).DeleteVariables(inValue);
            returnCode = retVal.returnCode;
            return retVal.DeleteVariablesResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.DeleteVariablesResponse> DeleteVariablesAsync(RALROVO.Db.ServerAccess.DeleteVariablesRequest request) {
            return base.Channel.DeleteVariablesAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RALROVO.Db.ServerAccess.ReplaceDataResponse RALROVO.Db.ServerAccess.HistoryDbAccess.ReplaceData(RALROVO.Db.ServerAccess.ReplaceDataRequest request) {
            return base.Channel.ReplaceData(request);
        }
        
        public int ReplaceData(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.DateTime from, System.DateTime to, RALROVO.Db.Server.Shared.ValueRecord[] records, out string returnCode) {
            RALROVO.Db.ServerAccess.ReplaceDataRequest inValue = new RALROVO.Db.ServerAccess.ReplaceDataRequest();
            inValue.credentials = credentials;
            inValue.variableKeys = variableKeys;
            inValue.from = from;
            inValue.to = to;
            inValue.records = records;
            RALROVO.Db.ServerAccess.ReplaceDataResponse retVal = ((RALROVO.Db.ServerAccess.HistoryDbAccess)(this)).ReplaceData(inValue);
            returnCode = retVal.returnCode;
            return retVal.ReplaceDataResult;
        }
        
        public System.Threading.Tasks.Task<RALROVO.Db.ServerAccess.ReplaceDataResponse> ReplaceDataAsync(RALROVO.Db.ServerAccess.ReplaceDataRequest request) {
            return base.Channel.ReplaceDataAsync(request);
        }
        
        public int GetServerVersion() {
            return base.Channel.GetServerVersion();
        }
        
        public System.Threading.Tasks.Task<int> GetServerVersionAsync() {
            return base.Channel.GetServerVersionAsync();
        }
        
        public bool ClearDatabase() {
            return base.Channel.ClearDatabase();
        }
        
        public System.Threading.Tasks.Task<bool> ClearDatabaseAsync() {
            return base.Channel.ClearDatabaseAsync();
        }
        
        public bool ResetServer(int daysInOneTable, int minVariablesInTable, int maxRecordsPerTable) {
            return base.Channel.ResetServer(daysInOneTable, minVariablesInTable, maxRecordsPerTable);
        }
        
        public System.Threading.Tasks.Task<bool> ResetServerAsync(int daysInOneTable, int minVariablesInTable, int maxRecordsPerTable) {
            return base.Channel.ResetServerAsync(daysInOneTable, minVariablesInTable, maxRecordsPerTable);
        }
        
        public void WaitForQueues() {
            base.Channel.WaitForQueues();
        }
        
        public System.Threading.Tasks.Task WaitForQueuesAsync() {
            return base.Channel.WaitForQueuesAsync();
        }
    }
}
