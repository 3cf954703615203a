namespace RALROVO.AlarmServer.ServerAccess.V2
{
    using System.ServiceModel;
    using RALROVO.Core.Access.Client;
    using RALROVO.Core.Collections.Tree;
    using RALROVO.Core.Persistence.Storage;
    using RALROVO.AlarmServer.Shared;
    using RALROVO.AlarmServer.Shared.Data;
    using RALROVO.AlarmServer.Shared.RemoteAccess;
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
    using System.ServiceModel.Channels;
    using System.Security.Authentication;
    using System;


    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://dev.alarms.example/server/alarms-events1.0", ConfigurationName= "RALROVO.AlarmServer.ServerAccess.V2.IAlarmServerAccess", SessionMode=SessionMode.NotAllowed)]
    public interface IAlarmServerAccess
    {
        [OperationContract]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void SetAlarmChange(ServerCredentials credentials, AlarmRecord alarmChangeRecord);
        
        [OperationContract]
        global::System.Threading.Tasks.Task SetAlarmChangeAsync(ServerCredentials credentials, AlarmRecord alarmChangeRecord);

        [OperationContract]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        OperationOnMultipleRecordsResult SetAlarmChanges(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<OperationOnMultipleRecordsResult> SetAlarmChangesAsync(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords);

        [OperationContract]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        OperationOnMultipleRecordsResult SaveHistory(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<OperationOnMultipleRecordsResult> SaveHistoryAsync(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords);

        [OperationContract]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SetAlarmChangeAs(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord);
        
        [OperationContract]
        global::System.Threading.Tasks.Task SetAlarmChangeAsAsync(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord);

        [OperationContract]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetChangedStatesResponse GetChangedStates(GetChangedStatesRequest request);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<GetChangedStatesResponse> GetChangedStatesAsync(GetChangedStatesRequest request);

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetChangedStatesSinceResponse GetChangedStatesSince(GetChangedStatesSinceRequest request);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<GetChangedStatesSinceResponse> GetChangedStatesSinceAsync(GetChangedStatesSinceRequest request);

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetCommandsSinceResponse GetCommandsSince(GetCommandsSinceRequest request);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<GetCommandsSinceResponse> GetCommandsSinceAsync(GetCommandsSinceRequest request);

        [OperationContract]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        GetHistoryOnPathResponse GetHistoryOnPath(GetHistoryOnPathRequest request);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<GetHistoryOnPathResponse> GetHistoryOnPathAsync(GetHistoryOnPathRequest request);

        [OperationContract]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetHistoryOfAlarmPointsResult GetHistoryOfAlarmPoints(ServerCredentials credentials, string[] ids, DateTime from, DateTime to, int offset, int count);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<GetHistoryOfAlarmPointsResult> GetHistoryOfAlarmPointsAsync(ServerCredentials credentials, string[] ids, DateTime from, DateTime to, int offset, int count);

        [OperationContract]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        GetHistoryOfAlarmPointResponse GetHistoryOfAlarmPoint(GetHistoryOfAlarmPointRequest request);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<GetHistoryOfAlarmPointResponse> GetHistoryOfAlarmPointAsync(GetHistoryOfAlarmPointRequest request);

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void SetMetadata(ServerCredentials credentials, PathDefinition where, MetadataItem[] metadata);
        
        [OperationContract]
        global::System.Threading.Tasks.Task SetMetadataAsync(ServerCredentials credentials, PathDefinition where, MetadataItem[] metadata);

        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void RemoveMetadata(ServerCredentials credentials, PathDefinition where, string[] keys);
        
        [OperationContract]
        global::System.Threading.Tasks.Task RemoveMetadataAsync(ServerCredentials credentials, PathDefinition where, string[] keys);

        [OperationContract]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetChangedMetadataResponse GetChangedMetadata(GetChangedMetadataRequest request);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<GetChangedMetadataResponse> GetChangedMetadataAsync(GetChangedMetadataRequest request);

        [OperationContract]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(UnauthorizedAccessException), Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        Metadata GetMetadataOfPersistentData(ServerCredentials credentials, DataId dataId);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<Metadata> GetMetadataOfPersistentDataAsync(ServerCredentials credentials, DataId dataId);

        [OperationContract]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        ServerInfo GetServerInfo(ServerCredentials credentials);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<ServerInfo> GetServerInfoAsync(ServerCredentials credentials);

        [OperationContract]
        [FaultContract(typeof(ArgumentException), Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(InvalidCredentialException), Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        ServerInfo GetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod);
        
        [OperationContract]
        global::System.Threading.Tasks.Task<ServerInfo> GetServerInfoAndReportActivityAsync(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod);

        [OperationContract]
        int GetServerVersion();
        
        [OperationContract]
        global::System.Threading.Tasks.Task<int> GetServerVersionAsync();
    }
}
