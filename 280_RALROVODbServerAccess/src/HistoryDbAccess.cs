namespace RALROVO.Db.ServerAccess {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://dev.vendor.example/esgdb", ConfigurationName="RALROVO.Db.ServerAccess.HistoryDbAccess")]
    public interface HistoryDbAccess {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/SaveData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/SaveDataResponse")]
        int SaveData(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.ValueRecord[] records);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/SaveData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/SaveDataResponse")]
        System.Threading.Tasks.Task<int> SaveDataAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.ValueRecord[] records);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/EnsureVariables", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/EnsureVariablesResponse")]
        RALROVO.Db.Server.Shared.EnsureVariablesResult EnsureVariables(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.VariableDescription[] variables);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/EnsureVariables", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/EnsureVariablesResponse")]
        System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.EnsureVariablesResult> EnsureVariablesAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.VariableDescription[] variables);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetDataResponse")]
        GetDataResponse GetData(GetDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetDataResponse")]
        System.Threading.Tasks.Task<GetDataResponse> GetDataAsync(GetDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetDataAsync", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetDataAsyncResponse")]
        RALROVO.Db.Server.Shared.GetDataAsyncResult GetDataAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.DateTime utcFrom, System.DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetDataAsync", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetDataAsyncResponse")]
        System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.GetDataAsyncResult> GetDataAsyncAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.DateTime utcFrom, System.DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetParticularData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetParticularDataResponse")]
        GetParticularDataResponse GetParticularData(GetParticularDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetParticularData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetParticularDataResponse")]
        System.Threading.Tasks.Task<GetParticularDataResponse> GetParticularDataAsync(GetParticularDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetParticularDataAsync", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetParticularDataAsyncResponse")]
        RALROVO.Db.Server.Shared.GetParticularDataAsyncResult GetParticularDataAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.Nullable<System.DateTime> referenceTime, RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpecification, int variableOffset, int variableCount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetParticularDataAsync", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetParticularDataAsyncResponse")]
        System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.GetParticularDataAsyncResult> GetParticularDataAsyncAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.Nullable<System.DateTime> referenceTime, RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpecification, int variableOffset, int variableCount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetTransformedData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetTransformedDataResponse")]
        GetTransformedDataResponse GetTransformedData(GetTransformedDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetTransformedData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetTransformedDataResponse")]
        System.Threading.Tasks.Task<GetTransformedDataResponse> GetTransformedDataAsync(GetTransformedDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetTransformedDataAsync", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetTransformedDataAsyncResponse")]
        RALROVO.Db.Server.Shared.GetTransformedDataAsyncResult GetTransformedDataAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.AggregationRequest request, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int variableOffset, int variableCount, int intervalOffset, int intervalCount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetTransformedDataAsync", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetTransformedDataAsyncResponse")]
        System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.GetTransformedDataAsyncResult> GetTransformedDataAsyncAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.AggregationRequest request, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int variableOffset, int variableCount, int intervalOffset, int intervalCount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/CheckCredentials", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/CheckCredentialsResponse")]
        bool CheckCredentials(RALROVO.Db.Server.Shared.Credentials credentials);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/CheckCredentials", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/CheckCredentialsResponse")]
        System.Threading.Tasks.Task<bool> CheckCredentialsAsync(RALROVO.Db.Server.Shared.Credentials credentials);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/ServerAlive", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/ServerAliveResponse")]
        bool ServerAlive();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/ServerAlive", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/ServerAliveResponse")]
        System.Threading.Tasks.Task<bool> ServerAliveAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetAllVariables", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetAllVariablesResponse")]
        GetAllVariablesResponse GetAllVariables(GetAllVariablesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetAllVariables", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetAllVariablesResponse")]
        System.Threading.Tasks.Task<GetAllVariablesResponse> GetAllVariablesAsync(GetAllVariablesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariables", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariablesResponse")]
        GetVariablesResponse GetVariables(GetVariablesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariables", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariablesResponse")]
        System.Threading.Tasks.Task<GetVariablesResponse> GetVariablesAsync(GetVariablesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariableStats", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariableStatsResponse")]
        GetVariableStatsResponse GetVariableStats(GetVariableStatsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariableStats", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariableStatsResponse")]
        System.Threading.Tasks.Task<GetVariableStatsResponse> GetVariableStatsAsync(GetVariableStatsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariableStatsAsync", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariableStatsAsyncResponse")]
        RALROVO.Db.Server.Shared.GetVariableStatsAsyncResult GetVariableStatsAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int offset, int count);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariableStatsAsync", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetVariableStatsAsyncResponse")]
        System.Threading.Tasks.Task<RALROVO.Db.Server.Shared.GetVariableStatsAsyncResult> GetVariableStatsAsyncAsync(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int offset, int count);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/DeleteData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/DeleteDataResponse")]
        DeleteDataResponse DeleteData(DeleteDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/DeleteData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/DeleteDataResponse")]
        System.Threading.Tasks.Task<DeleteDataResponse> DeleteDataAsync(DeleteDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/DeleteVariables", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/DeleteVariablesResponse")]
        DeleteVariablesResponse DeleteVariables(DeleteVariablesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/DeleteVariables", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/DeleteVariablesResponse")]
        System.Threading.Tasks.Task<DeleteVariablesResponse> DeleteVariablesAsync(DeleteVariablesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/ReplaceData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/ReplaceDataResponse")]
        ReplaceDataResponse ReplaceData(ReplaceDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/ReplaceData", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/ReplaceDataResponse")]
        System.Threading.Tasks.Task<ReplaceDataResponse> ReplaceDataAsync(ReplaceDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetServerVersion", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetServerVersionResponse")]
        int GetServerVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/GetServerVersion", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/GetServerVersionResponse")]
        System.Threading.Tasks.Task<int> GetServerVersionAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/ClearDatabase", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/ClearDatabaseResponse")]
        bool ClearDatabase();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/ClearDatabase", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/ClearDatabaseResponse")]
        System.Threading.Tasks.Task<bool> ClearDatabaseAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/ResetServer", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/ResetServerResponse")]
        bool ResetServer(int daysInOneTable, int minVariablesInTable, int maxRecordsPerTable);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/ResetServer", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/ResetServerResponse")]
        System.Threading.Tasks.Task<bool> ResetServerAsync(int daysInOneTable, int minVariablesInTable, int maxRecordsPerTable);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/WaitForQueues", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/WaitForQueuesResponse")]
        void WaitForQueues();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.vendor.example/esgdb/HistoryDbAccess/WaitForQueues", ReplyAction="http://dev.vendor.example/esgdb/HistoryDbAccess/WaitForQueuesResponse")]
        System.Threading.Tasks.Task WaitForQueuesAsync();
    }
}
