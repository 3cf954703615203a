namespace RALROVO.AlarmServer.ServerAccess.V2 {
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://dev.example/server/alarms-events1.0", ConfigurationName="RALROVO.AlarmServer.ServerAccess.V2.IAlarmServerAccess", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface IAlarmServerAccess {
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChange", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeResponse")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeArgumen" +
            "tNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeArgument" +
            "ExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeUnaut" +
            "horizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeInvalid" +
            "CredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void SetAlarmChange(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChange", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeResponse")]
        System.Threading.Tasks.Task SetAlarmChangeAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChanges", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesResponse")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesInvalid" +
            "CredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesArgument" +
            "ExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesArgumen" +
            "tNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult SetAlarmChanges(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChanges", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesResponse")]
        System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult> SetAlarmChangesAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistory", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryResponse")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryArgumentExceptio" +
            "nFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryArgumentNullE" +
            "xceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryInvalidCredenti" +
            "alExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult SaveHistory(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistory", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryResponse")]
        System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult> SaveHistoryAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAs", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsResponse")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsArgumentE" +
            "xceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsInvalidC" +
            "redentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsUnautho" +
            "rizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsArgumen" +
            "tNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SetAlarmChangeAs(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAs", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsResponse")]
        System.Threading.Tasks.Task SetAlarmChangeAsAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStates", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesResponse")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesInvalidCred" +
            "entialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesArgument" +
            "NullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesArgument" +
            "ExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetChangedStatesResponse GetChangedStates(GetChangedStatesRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStates", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesResponse")]
        System.Threading.Tasks.Task<GetChangedStatesResponse> GetChangedStatesAsync(GetChangedStatesRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSinceResponse")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSinceUna" +
            "uthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetChangedStatesSinceResponse GetChangedStatesSince(GetChangedStatesSinceRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSinceResponse")]
        System.Threading.Tasks.Task<GetChangedStatesSinceResponse> GetChangedStatesSinceAsync(GetChangedStatesSinceRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSince", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceResponse")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceUnaut" +
            "horizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetCommandsSinceResponse GetCommandsSince(GetCommandsSinceRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSince", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceResponse")]
        System.Threading.Tasks.Task<GetCommandsSinceResponse> GetCommandsSinceAsync(GetCommandsSinceRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPath", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathResponse")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathArgumentExce" +
            "ptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathUnauth" +
            "orizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathArgumen" +
            "tNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathInvalidCre" +
            "dentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        GetHistoryOnPathResponse GetHistoryOnPath(GetHistoryOnPathRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPath", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathResponse")]
        System.Threading.Tasks.Task<GetHistoryOnPathResponse> GetHistoryOnPathAsync(GetHistoryOnPathRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoin" +
            "tsResponse")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "ArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "InvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "UnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "ArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.AlarmServer.Shared.RemoteAccess.GetHistoryOfAlarmPointsResult GetHistoryOfAlarmPoints(RALROVO.Core.Access.Client.ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoin" +
            "tsResponse")]
        System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.RemoteAccess.GetHistoryOfAlarmPointsResult> GetHistoryOfAlarmPointsAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint" +
            "", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoin" +
            "tResponse")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint" +
            "ArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint" +
            "UnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint" +
            "ArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint" +
            "InvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        GetHistoryOfAlarmPointResponse GetHistoryOfAlarmPoint(GetHistoryOfAlarmPointRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint" +
            "", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoin" +
            "tResponse")]
        System.Threading.Tasks.Task<GetHistoryOfAlarmPointResponse> GetHistoryOfAlarmPointAsync(GetHistoryOfAlarmPointRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadata", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataResponse")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataUnautho" +
            "rizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataArgumentExcep" +
            "tionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataArgumentNul" +
            "lExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataInvalidCrede" +
            "ntialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void SetMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, RALROVO.AlarmServer.Shared.Data.MetadataItem[] metadata);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadata", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataResponse")]
        System.Threading.Tasks.Task SetMetadataAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, RALROVO.AlarmServer.Shared.Data.MetadataItem[] metadata);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadata", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataResponse")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataUnaut" +
            "horizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataArgumentE" +
            "xceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataArgumen" +
            "tNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataInvalidC" +
            "redentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void RemoveMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, string[] keys);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadata", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataResponse")]
        System.Threading.Tasks.Task RemoveMetadataAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, string[] keys);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadata", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataResponse")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataArgume" +
            "ntExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataInvalid" +
            "CredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataArgume" +
            "ntNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetChangedMetadataResponse GetChangedMetadata(GetChangedMetadataRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadata", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataResponse")]
        System.Threading.Tasks.Task<GetChangedMetadataResponse> GetChangedMetadataAsync(GetChangedMetadataRequest request);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistent" +
            "Data", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPer" +
            "sistentDataResponse")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistent" +
            "DataArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistent" +
            "DataArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistent" +
            "DataUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistent" +
            "DataInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.Core.Persistence.Storage.Metadata GetMetadataOfPersistentData(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Persistence.Storage.DataId dataId);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistent" +
            "Data", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPer" +
            "sistentDataResponse")]
        System.Threading.Tasks.Task<RALROVO.Core.Persistence.Storage.Metadata> GetMetadataOfPersistentDataAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Persistence.Storage.DataId dataId);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfo", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoResponse")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoInvalidCre" +
            "dentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.AlarmServer.Shared.Data.ServerInfo GetServerInfo(RALROVO.Core.Access.Client.ServerCredentials credentials);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfo", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoResponse")]
        System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.Data.ServerInfo> GetServerInfoAsync(RALROVO.Core.Access.Client.ServerCredentials credentials);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActiv" +
            "ity", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndRe" +
            "portActivityResponse")]
        [FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportA" +
            "ctivityArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportA" +
            "ctivityArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportA" +
            "ctivityInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.AlarmServer.Shared.Data.ServerInfo GetServerInfoAndReportActivity(RALROVO.Core.Access.Client.ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActiv" +
            "ity", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndRe" +
            "portActivityResponse")]
        System.Threading.Tasks.Task<RALROVO.AlarmServer.Shared.Data.ServerInfo> GetServerInfoAndReportActivityAsync(RALROVO.Core.Access.Client.ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod);
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersion", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersionResponse")]
        int GetServerVersion();
        
        [OperationContractAttribute(Action="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersion", ReplyAction="http://dev.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersionResponse")]
        System.Threading.Tasks.Task<int> GetServerVersionAsync();
    }
}
